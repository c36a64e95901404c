/// <summary>
/// One member of a clan as the backend sends it: the member's ids (the clan membership's own id, the player's
/// profile and analytics ids), name and avatar, rank, when the player joined, and the troops donated.
/// </summary>
public class MetaCartelMember
{
    /// <summary>The membership's id, what rank changes name.</summary>
    public MetaID InternalID;

    public MetaID ProfileID;

    public MetaID AnalID;

    public MetaUTF8String Name;

    public string AvatarName;

    public MetaCartelRank Rank = MetaCartelRank.Member;

    public ServerTime Joined;

    public long Trophies;

    public int TroopDonations;
}
