/// <summary>
/// One friend of the player as the backend sends it in the friends list: the friend's ids, name, avatar, clan,
/// trophies, whether the friend is in the game, on Facebook or only invited, whether online now, and when a gift
/// from the player can next be collected.
/// </summary>
public class FriendsEntry
{
    public string adminID;

    public MetaID profileID;

    public MetaUTF8String name;

    public string avatar;

    public string clanName;

    public long trophies;

    public FriendType friendType;

    public bool online;

    /// <summary>When the friend may next be sent a gift; null when now.</summary>
    public ServerTime claimDate;

    /// <summary>A Facebook friend not yet in the game, who may be sent a gift invite.</summary>
    public bool CanBeGiftInvited
    {
        get { return friendType == FriendType.FACEBOOK && string.IsNullOrEmpty(adminID); }
    }
}
