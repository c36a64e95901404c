namespace Data
{
    /// <summary>
    /// Developer choices of the battle connection (the debug menu's server list): go through the matchmaking
    /// server, or straight to the realtime game server at RealtimeServerAddress ("host:port").
    /// </summary>
    public class DebugSettings
    {
        public bool UseMatchmakingServer { get; set; }

        public string RealtimeServerAddress { get; set; } = string.Empty;
    }
}
