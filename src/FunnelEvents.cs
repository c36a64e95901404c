/// <summary>
/// The steps of the new player funnel (the tutorial), in the order a player meets them. The value is the funnel
/// index: Analytics.SendFunnelEvent only sends a step whose index is above the best one already sent, so the order
/// must follow the tutorial and new steps are added where they happen. None (0) is never sent: it is the value of a
/// step field a tutorial step leaves unset.
/// </summary>
public enum FunnelEvents
{
    None = 0,

    // Game 1: the first battle, played in the client
    Game1Started,
    HighcrestIntroShown,
    FirstCardPlayPrompted,
    FirstCardPlayed,
    DeployWarCannonShown,
    DeployedWarCannon,
    Game1Won,

    // Game 2: elixir
    Game2BattlePrompted,
    Game2BattlePressed,
    Game2Started,
    ElixirTutorialStart,
    ElixirTutorialEnd,
    FirstTroopDeployed,
    Game2Won,
    Chest2Presented,

    // The first chest (the one won in game 2) and the core loop popup
    Chest1PopupShown,
    Chest1UnlockPrompted,
    Chest1Opened,
    Gacha1Finished,
    CoreLoopShown,

    // Upgrading a card in the deck screen
    UpgradeInDeckPrompted,
    InDeckScreenForUpgrade,
    TapCardToUpgradePrompted,
    TappedCardToUpgrade,
    PressUpgradePrompted,
    UpgradeButtonPressed,
    UpgradeUIClosed,
    InfoPopupClosed,

    // Game 3: the hero and its ability
    Game3BattlePrompted,
    Game3BattlePressed,
    Game3BattleStarted,
    AbilityExplained,
    UseAbilityPrompted,
    AbilityUsed,
    HeroDeployPrompt,
    HeroDeployed,
    HeroBackupPrompted,
    HeroBackupPlaced,
    Game3Won,
    Chest3Presented,

    // Swapping the hero in the deck screen
    SwapHeroInDeckPrompted,
    InDeckScreenForHeroSwap,
    SwapHeroPrompted,
    SwappedHero,

    // Game 4: the magic tower, the goblin swarm and the berserker
    Game4BattlePrompted,
    Game4BattlePressed,
    Game4BattleStarted,
    MagicTowerExplained,
    GoblinSwarmPrompted,
    GoblinSwarmDeployed,
    BerserkerPrompted,
    BerserkerPlaced,
    Game4Won,

    // Upgrading and swapping a tower in the deck screen
    ManageTowersInDeckPrompted,
    InDeckScreenForTowerManagement,
    TapTowerToUpgradePromted,
    TappedTowerToUpgrade,
    TowerUpgradePrompted,
    TowerUpgradeButtonPressed,
    TowerUpgradeUIClosed,
    TowerSwapPrompted,
    TowerSwapped,

    // Game 5: the ogre, the archers and troop placement
    Game5BattlePrompted,
    Game5BattlePressed,
    Game5BattleStarted,
    OgreExplanation,
    OgreDeployPrompt,
    OgreDeployed,
    OgreStrategyExplained,
    ArcherDeployPrompt,
    ArcherDeployed,
    TroopPlacementExplained,
    GoblinBomberDeployPrompt,
    GoblinBomberDeployed,
    Game5Won,

    // The frontend after game 5: the battle button and the arenas
    FirstBattlePressed,
    WagerExplanation
}
