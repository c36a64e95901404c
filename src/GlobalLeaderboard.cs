/// <summary>
/// The global (player) leaderboard as the backend last sent it: the top players, the players around this one,
/// and this player's place (0 when not ranked).
/// </summary>
public class GlobalLeaderboard
{
    public LeaderboardEntry[] TopN = new LeaderboardEntry[0];

    public LeaderboardEntry[] AroundUs = new LeaderboardEntry[0];

    public int OurPosition;
}
