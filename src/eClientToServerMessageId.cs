using Zeus.Simulation;

/// <summary>
/// Ids of the client-to-server messages that the ServerConnection sends by name (the same wire ids as
/// <see cref="EventCode"/>, read by the game's message switch, e.g. ZeusTutorialGame.HandleFramedMessage).
/// </summary>
public enum eClientToServerMessageId
{
    PauseGameRequest = EventCode.PauseGameplay,
    ResumeGameRequest = EventCode.ResumeGameplay,
    PreloadComplete = EventCode.PreLoadComplete,
    TutorialElixirMultiplier = EventCode.TutorialElixirMultipler,
}
