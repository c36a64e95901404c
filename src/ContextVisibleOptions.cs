using System;

/// <summary>
/// Which extra options a player's context menu (ContextMenuPopup) shows besides the profile and report buttons:
/// flags, tested with ContextMenuPopup.isFlagSet and set with ContextMenuPopup.setFlag.
/// </summary>
[Flags]
public enum ContextVisibleOptions
{
    None = 0,
    Default = 1,
    Clan = 2,
    Friend = 4,
    RequestGold = 8
}
