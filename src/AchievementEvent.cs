/// <summary>
/// Something the player did that can progress achievements: Init() sets its EventId, then
/// AchievementManager.TriggerEvent evaluates the achievements that AchievementTriggers.JSON lists for that id.
/// </summary>
public abstract class AchievementEvent
{
    public string EventId { get; protected set; }

    public abstract void Init();
}
