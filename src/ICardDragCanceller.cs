// Token: 0x020007CB RID: 1995
public interface ICardDragCanceller
{
    // Token: 0x06001F11 RID: 7953
    bool ShouldCancel(int cardId);
}
