// Token: 0x020009E6 RID: 2534
public enum IngameNotifType
{
    // Token: 0x040039F1 RID: 14833
    CardsReceived,
    // Token: 0x040039F2 RID: 14834
    QuestsUpdated,
    ChatMessage = CardsReceived
}
