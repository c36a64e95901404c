/*
 * Collects one match's statistics for analytics logging. Public fields start at -1 or "not_set",
 * so values that were never filled stay recognizable. SetGameManagerInfo must come before
 * SetGameover and CalcChipsGained, because it stores the player's faction, which both of them
 * read. CalcChipsGained also relies on SetGameOverResult and SetArenaData. The tower time lists
 * are appended to from outside this class and turned into counts in SetGameover.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Analytics;
using Zeus;
using Zeus.Messaging;
using Zeus.Simulation;
using Zeus.Simulation.Data;
using CardData = Zeus.Simulation.CardData;

public class MatchAccountData
{
    // waiting time stats
    public int matchmakingRetries = -1; // log
    public float matchmakingWait = -1f; // log

    // player cards stats
    public string hero = "not_set"; // log
    public int heroLevel = -1; // log
    public int heroAbilityUsed;
    public double aveCardLevel = -1; // log
    public double avgTowerLevel = -1; // log
    /// <summary>
    /// Null until SetGameManagerInfo runs; after that it holds one "name_level" entry per known
    /// card, so a card named Foo at level 3 gives "Foo_3".
    /// </summary>
    public List<string> usedCards; // log
    public int deckScore = -1; // log

    // opponent cards stats
    public string opponentHero = "not_set"; // log
    public int opponentHeroLevel = -1; // log
    public int opponentHeroAbilityUsed;
    public double opponentAveCardLevel = -1; // log
    public double opponentAvgTowerLevel = -1; // log
    public List<string> opponentCards; // log
    public int opponentDeckScore = -1; // log

    // match data
    public long chipsSpent = -1; // log
    public long chipsEarned = -1; // log
    public string opponentId = "not_set"; // log
    public int opponentRank = -1; // log
    public string currentArena = "not_set"; // log
    public long trophiesEarned = -1; // log
    public float timeTaken = -1f; // log
    public string outcome = "not_set"; // log
    public int towersDestroyed = -1; // log
    public List<float> towerDestroyedTimes = new List<float>(); // log
    public int towersLost = -1; // log
    public List<float> towerLostTimes = new List<float>(); // log
    public bool wasReconnect;
    public float[] fpsCls = new float[0]; // log
    public float fpsAvg; // log
    public float preloadOwn; // log
    public float preloadOther; // log
    public bool mainTowerLost; // log
    public bool mainTowerDestroyed; // log

    public void SetMatchmakingTries(int matchmakingRetries, float matchmakingWait)
    {
        this.matchmakingRetries = matchmakingRetries;
        this.matchmakingWait = matchmakingWait;
    }

    private Faction playersFaction;
    private GameOverResult result;

    /// <summary>
    /// Overtime takes priority over double elixir for the suffix. mainTowerDestroyed and
    /// mainTowerLost can only be true when castleDestroyed is set, and then the winning side
    /// decides which of the two it is.
    /// </summary>
    public void SetGameover(ClientState clientState, GameOverResult gameOverState, bool castleDestroyed, bool wasReconnect)
    {
        towersDestroyed = towerDestroyedTimes.Count;
        towersLost = towerLostTimes.Count;
        this.wasReconnect = wasReconnect;

        mainTowerDestroyed = castleDestroyed && gameOverState.DidFactionWin(playersFaction);
        mainTowerLost = castleDestroyed && gameOverState.DidFactionWin(playersFaction.Enemy());
        timeTaken = clientState.GetGameTimeElapsed();
        outcome = gameOverState.GetOutcomeString(playersFaction);
        if (clientState.IsOvertime())
            outcome = outcome + "_overtime";
        else if (clientState.IsDoubleElixir())
            outcome = outcome + "_double";
    }

    /// <summary>
    /// Reads the counter's averages as they stand, so call it after the match's last frame has been
    /// counted.
    /// </summary>
    public void SetFPS(AnalyticsFPSCounter fpsCounter)
    {
        fpsAvg = fpsCounter.getFPS();
        fpsCls = fpsCounter.getFPSClasses();
    }

    /// <summary>
    /// Chooses each side's deck, hero id and hero level by faction. Each hero id must exist in
    /// AllHeroes, because Name is read from the FirstOrDefault result. Each deck must be non-empty,
    /// because Average throws on an empty sequence.
    /// </summary>
    public void SetGameManagerInfo(GameLaunchFlowController.GameManagerInfo info, IDesignDataLite designDataContainer, Faction playersFaction)
    {
        this.playersFaction = playersFaction;

        CardReference[] playerCards = playersFaction == Faction.Player1 ? info.player1Deck : info.player2Deck;
        CardReference[] opponentCards = playersFaction == Faction.Player1 ? info.player2Deck : info.player1Deck;

        // player
        var playerHeroId = playersFaction == Faction.Player1 ? info.player1HeroId : info.player2HeroId;
        hero = designDataContainer.AllHeroes.FirstOrDefault(h => h.Id == playerHeroId).Name;
        heroLevel = playersFaction == Faction.Player1 ? info.player1HeroLevel : info.player2HeroLevel;
        aveCardLevel = playerCards.Average(x => x.Level);

        float towerLevelTotal = 0;
        var tempplayerUsedCards = new List<string>();
        // Cards with no CardData entry are left out of the names and the tower total, but they
        // still count in the level average.
        foreach (var p in playerCards)
        {
            CardData cardData = designDataContainer.GetDatabaseEntry<CardData>(p.Id);
            if (cardData!=null)
            {
                tempplayerUsedCards.Add(cardData.Name + "_" + p.Level);
                if (cardData.CardType == CardData.Type.Tower)
                    towerLevelTotal += p.Level;
            }
        }

        usedCards = tempplayerUsedCards;
        // Two towers at levels 3 and 5 give 8 / 2 = 4.
        avgTowerLevel = towerLevelTotal / 2.0f; // always 2 towers in a deck

        // opponent
        var opponentHeroId = playersFaction == Faction.Player1 ? info.player2HeroId : info.player1HeroId;
        opponentHero = designDataContainer.AllHeroes.FirstOrDefault(h => h.Id == opponentHeroId).Name;
        opponentHeroLevel = playersFaction == Faction.Player1 ? info.player2HeroLevel : info.player1HeroLevel;
        opponentAveCardLevel = opponentCards.Average(x => x.Level);

        towerLevelTotal = 0;
        var tempOpponentUsedCards = new List<string>();
        foreach (var p in opponentCards)
        {
            var cardData = designDataContainer.GetDatabaseEntry<CardData>(p.Id);
            if (cardData!=null)
            {
                tempOpponentUsedCards.Add(cardData.Name + "_" + p.Level);
                if (cardData.CardType == CardData.Type.Tower)
                    towerLevelTotal += p.Level;
            }
        }

        opponentAvgTowerLevel = towerLevelTotal / 2.0f; // always 2 towers in a deck
        this.opponentCards = tempOpponentUsedCards;
    }

    public void SetArenaData(GameLaunchFlowController.OpponentDetails opponent, ArenaDefinition arenaDefinition)
    {
        opponentId = opponent.AnalyticsID;
        opponentRank = opponent.Rank;
        opponentDeckScore = opponent.DeckScore;

        // Without an arena definition, the arena name and chip values keep their "not_set" and -1
        // markers.
        if (arenaDefinition != null)
        {
            currentArena = arenaDefinition.name;
            chipsSpent = arenaDefinition.chipWager;
            chipsEarned = arenaDefinition.chipReward;
        }
    }

    public void SetPreloadTimes(float ownDeckMillis, float allMillis)
    {
        this.preloadOwn = ownDeckMillis;
        this.preloadOther = allMillis;
    }

    public void SetGameOverResult(GameOverResult result)
    {
        this.result = result;
    }

    /// <summary>
    /// A loss returns 0, a draw returns the wager and any other result returns the reward. With a
    /// wager of 100 and a reward of 200, Player1 gets 0 on Faction2Wins, 100 on Draw and 200 on
    /// Faction1Wins. If SetArenaData never set the chip values, the result is -1.
    /// </summary>
    public long CalcChipsGained()
    {
        if (result == GameOverResult.Faction1Wins && playersFaction == Faction.Player2)
            return 0;
        if (result == GameOverResult.Faction2Wins && playersFaction == Faction.Player1)
            return 0;
        return result == GameOverResult.Draw ? chipsSpent : chipsEarned;
    }

    public void SetDeckScoreData(int deckScore)
    {
        this.deckScore = deckScore;
    }
}
