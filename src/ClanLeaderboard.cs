/// <summary>
/// The clan leaderboard as the backend last sent it: the top clans, the clans around the player's own, and the
/// own clan's place (0 when the player is in no clan or it is not ranked).
/// </summary>
public class ClanLeaderboard
{
    public ClanLeaderboardEntry[] TopN = new ClanLeaderboardEntry[0];

    public ClanLeaderboardEntry[] AroundUs = new ClanLeaderboardEntry[0];

    public int OurClanPosition;
}
