namespace Zeus.UI
{
    /// <summary>
    /// What the frontend is busy with; the home screen's battle controls are usable only while Idle (the default).
    /// </summary>
    public enum State
    {
        Idle,
        Connecting,
        Matchmaking,
        InGame,
    }
}
