namespace Zeus.Simulation
{
    /// <summary>
    /// The state of a game as reported when it ends.
    /// </summary>
    public enum GameOverState
    {
        /// <summary>
        /// The first three values are 0, 1 and 2, the same as in GameOverResult; ForcedByServer and
        /// StillRunning have no counterpart there.
        /// </summary>
        Faction1Wins,
        Faction2Wins,
        Draw,
        ForcedByServer,
        StillRunning
    }
}
