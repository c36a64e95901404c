/// <summary>
/// Achievement event: a gift was sent to a friend.
/// </summary>
public class GiftSentEvent : AchievementEvent
{
    public const string ID = "GiftSent";

    public override void Init()
    {
        EventId = ID;
    }
}
