/// <summary>
/// Achievement event: cards were collected from a chest.
/// </summary>
public class CardCollectedEvent : AchievementEvent
{
    public const string ID = "CardCollected";

    public override void Init()
    {
        EventId = ID;
    }
}
