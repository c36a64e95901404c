// Stand-in for I2 Localization (namespace I2.Loc): the game's files import the namespace but call nothing in it (the
// game's own LocalisationManager does the lookups), so the namespace only needs to exist.
namespace I2.Loc
{
    public static class LocalizationManager
    {
    }
}
