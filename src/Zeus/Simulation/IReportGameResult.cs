namespace Zeus.Simulation
{
    /// <summary>
    /// An interface applied to milestones to allow them to inform the FactionManager that
    /// the game is over.
    /// </summary>
    public interface IReportGameResult
    {
        /// <summary>
        /// Notify that the game is over with the specified result.
        /// </summary>
        /// <param name="player1Towers"></param>
        /// <param name="player2Towers"></param>
        /// <param name="fatal"> Additional text used to verify (only outside of release builds) </param>
        void NotifyGameOver(int player1Towers, int player2Towers, string fatal = null);
    }
}
