/// <summary>One clan's row of a clan leaderboard.</summary>
public class MetaCartelLBSlot
{
    public MetaID InternalID;

    public MetaUTF8String Name;

    public int Icon;

    public int NumMembers;

    public long Value;
}
