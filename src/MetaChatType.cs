/// <summary>
/// Ten chat kinds numbered zero to nine; DEPRECATED_CartelChat still occupies value one.
/// </summary>
public enum MetaChatType
{
    Free1,
    DEPRECATED_CartelChat,
    Free2,
    Free3,
    AdminChat,
    CartelJoinRequest,
    CartelRequestCards,
    NewGlobal,
    NewCartel,
    PrivateChat
}
