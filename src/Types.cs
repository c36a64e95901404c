/*
 * Byte constants for the tutorial's requests. Each is taken from an EventCode value of
 * Zeus.Simulation, so both sides use the same ids.
 */
using Zeus.Simulation;

/// <summary>
/// Wire ids of the messages the client sends without a payload (the tutorial's requests to the local game,
/// read by ZeusTutorialGame.HandleFramedMessage).
/// </summary>
public static class Types
{
    /// <summary>
    /// Being const, each value is copied into the code that reads it when that code compiles. If an
    /// EventCode value changes, that code needs rebuilding to pick it up.
    /// </summary>
    public static class Event
    {
        public const byte TutorialSetup3DeckOrder = EventCode.TutorialSetupGame3DeckOrder;
        public const byte TutorialSetup4DeckOrder = EventCode.TutorialSetupGame4DeckOrder;
        public const byte TutorialSetup5DeckOrder = EventCode.TutorialSetupGame5DeckOrder;
        public const byte TutorialQASpawnGoblins = EventCode.TutorialSpawnGoblins;
        public const byte TutorialQAKillOwnTroops = EventCode.TutorialKillOwnTroops;
        public const byte TutorialQASpawnGoblins2 = EventCode.TutorialSpawnGoblins2;
        public const byte TutorialQAFillHeroCharge = EventCode.TutorialFullyChargeHeroPower;
        public const byte TutorialQAStartTimer = EventCode.TutorialStartTimer;
        public const byte TutorialQABotUsesHeroPower = EventCode.TutorialBotUsesHeroPower;
        public const byte TutorialQAShowTauntGoblins = EventCode.TutorialShowTauntGoblins;
        public const byte TutorialKillRemainingTaunters = EventCode.TutorialKillRemainingTaunters;
        public const byte TutorialQAShowTauntGoblins2 = EventCode.TutorialShowTauntGoblins2;
    }
}
