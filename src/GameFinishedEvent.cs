/// <summary>
/// Achievement event: a battle finished (or its rewards were handled).
/// </summary>
public class GameFinishedEvent : AchievementEvent
{
    public const string ID = "GameFinished";

    public override void Init()
    {
        EventId = ID;
    }
}
