public enum FriendType
{
    /// <summary>
    /// FRIEND aliases this value, so a switch can't have cases for both.
    /// </summary>
    INGAME,
    FACEBOOK,
    INVITE_SENT,

    // the friend screens' name for an in-game friend
    FRIEND = INGAME
}
