/// <summary>
/// Achievement event: a friend was invited.
/// </summary>
public class FriendInvitedEvent : AchievementEvent
{
    public const string ID = "FriendInvited";

    public override void Init()
    {
        EventId = ID;
    }
}
