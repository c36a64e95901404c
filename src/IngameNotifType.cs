/// <summary>
/// ChatMessage aliases CardsReceived, so both share value zero and compare equal.
/// </summary>
public enum IngameNotifType
{
    CardsReceived,
    QuestsUpdated,
    ChatMessage = CardsReceived
}
