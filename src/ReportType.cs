/// <summary>
/// What a player report (ReportMessagePopup) is about; the number indexes the popup's support tags
/// ("chat_abuse", "username_abuse", "clanname_abuse").
/// </summary>
public enum ReportType
{
    ChatAbuse = 0,
    UserNameAbuse = 1,
    ClanNameAbuse = 2,

    // the names of the same kinds in the context menu: a chat message, or the player
    Chat = ChatAbuse,
    NonChat = UserNameAbuse
}
