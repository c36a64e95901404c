/// <summary>
/// One friend of the player as the backend sends it in the friends list: the friend's ids, name, avatar, clan,
/// trophies, whether the friend is in the game, on Facebook or only invited, whether online now and when last in
/// the game, and when a gift from the player can next be sent.
/// </summary>
public class FriendsEntry
{
    public string adminID;

    public MetaID profileID;

    public MetaUTF8String name;

    public string avatar;

    public string clanName;

    public int trophies;

    public FriendType friendType;

    public bool online;

    /// <summary>When the friend was last in the game; null when never.</summary>
    public ServerTime lastActive;

    /// <summary>When the friend may next be sent a gift; null when now.</summary>
    public ServerTime claimDate;

    /// <summary>A friend in the game (with an admin id) whom the player may send a gift now.</summary>
    public bool CanBeGiftInvited()
    {
        return !string.IsNullOrEmpty(adminID) && (claimDate == null || claimDate.IsInThePast());
    }

    /// <summary>Whether the friend has been in the game since the current season began (any time when none is known).</summary>
    public bool ActiveThisSeason()
    {
        if (lastActive == null)
        {
            return false;
        }
        var season = SeasonsManager.Instance.seasonInfo;
        return season == null || season.SeasonStartDate == null || lastActive.Time() >= season.SeasonStartDate.Time();
    }
}
