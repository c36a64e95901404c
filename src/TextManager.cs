/// <summary>
/// The engine layer's text lookup (mesh UI text blocks, card titles): a text by key from the game's texts
/// (LocalisationManager). A key that has no text reads as the key itself.
/// </summary>
public sealed class TextManager : MonoSingletonAuto<TextManager>
{
    public static string Msg(string key, params object[] args)
    {
        return MonoSingletonAuto<LocalisationManager>.Instance.LookupString(key, args);
    }
}
