using Zeus.Messaging;

/// <summary>
/// Why a player left a game, as the GameFinished message carries it: NONE is a normal finish
/// (<see cref="DisconnectReason.GameFinishedNormal"/>, the wire's 0).
/// </summary>
public static class PlayerDisconnectReason
{
    public const DisconnectReason NONE = DisconnectReason.GameFinishedNormal;
}
