// Stand-in for the MiniJSON copy bundled with the Facebook SDK (Facebook.MiniJSON). TutorialStepUpgradeCard and
// TutorialStepUpgradeTower have `using Facebook.MiniJSON;` but call nothing from it; this internal marker only makes
// the namespace exist so that the first-commit usings compile. (The game's JSON calls go to the MiniJSON stand-in.)
namespace Facebook.MiniJSON
{
    internal static class NamespaceMarker
    {
    }
}
