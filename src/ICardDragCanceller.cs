/// <summary>
/// Decides, for a given card id, whether a drag should be cancelled.
/// </summary>
public interface ICardDragCanceller
{
    bool ShouldCancel(int cardId);
}
