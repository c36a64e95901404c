using Zeus.Simulation;

public abstract partial class ServerMessageHandler
{
    /// <summary>
    /// Ids of the server-to-client messages that the client's connections look for by name
    /// (the same wire ids as <see cref="EventCode"/> and the switch of handleFramedMessage).
    /// </summary>
    public enum ServerMessageType
    {
        TowerDestroyed = EventCode.TowerDeath,
        GameFinished = EventCode.GameFinished,
    }
}
