/// <summary>One clan's row of the clan leaderboard: its place, id, name, badge, member count and trophies.</summary>
public class ClanLeaderboardEntry
{
    public int Rank;

    public long ClanID;

    public MetaUTF8String ClanEncodedName;

    public long ClanIcon;

    public int ClanMembersCount;

    public long ClanHonor;
}
