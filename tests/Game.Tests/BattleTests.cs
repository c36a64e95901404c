using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using WyrmTale;
using Xunit;
using Zeus;
using Zeus.Simulation;
using Zeus.UI;
using DeckCardController = global::UI.DeckCardController;
using DeckSelectionUI = global::UI.Screens.DeckSelectionUI;
using Faction = Zeus.Messaging.Faction;
using StartupUI = global::UI.Screens.StartupUI;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>
    /// A battle against the game server stand-in over TCP, as the matchmaking screen starts it (the game server of the server settings):
    /// to the game over and the backend's result, or given up while joining, or cut off.
    /// </summary>
    [Collection("Game")]
    public class BattleTests
    {
        private readonly BootFixture boot;
        private readonly UIManager ui;

        public BattleTests(BootFixture boot)
        {
            this.boot = boot;
            ui = FrontendTests.AtHome(boot);
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        /// <summary>
        /// Null whenever no GameManager is loaded, as before a match or after it ends.
        /// </summary>
        private static GameManager Game => Object.FindObjectOfType<GameManager>();

        /// <summary>The launcher scene comes in and joins the game server of the server settings.</summary>
        private static GameLaunchFlowController Join()
        {
            // Additive, so the home scene stays loaded under the launcher.
            SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);
            GameLaunchFlowController launcher = null;
            // The assignment inside the predicate keeps the launcher once found.
            Assert.True(BootTests.Pump(() => (launcher = Object.FindObjectOfType<GameLaunchFlowController>()) != null), "the launcher is loaded");
            launcher.JoinMatchmaking(1);
            return launcher;
        }

        private static bool Started()
        {
            // A match counts as started only once its flow reaches Synchronised, not when the
            // GameManager exists.
            return TutorialTests.RealTime(() => Game != null && Game.CurrentFlowState == GameManager.FlowState.Synchronised, 30);
        }

        private bool BackHome()
        {
            // Home counts only with no loading screen and both the Gameplay and GameLauncher
            // scenes unloaded.
            return TutorialTests.RealTime(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen()
                && !SceneManager.GetSceneByName("Gameplay").isLoaded && !SceneManager.GetSceneByName("GameLauncher").isLoaded, 30);
        }

        /// <summary>The backend's stored profile holds that many battle chips, and the client's profile too.</summary>
        private long HoldChips(long chips)
        {
            LadderTests.Answered();
            // The backend's stored profile is edited in its file, then the client asks for the
            // profile again to pick it up.
            string file = Path.Combine(boot.Root, "backend", Profile.GetUID() + ".json");
            JsonNode stored = JsonNode.Parse(File.ReadAllText(file));
            // Single throws unless the stored profile holds the battle chip commodity exactly
            // once.
            stored["Profile"]["Cards"]["commodity"].AsArray().Single(card => (string)card["FID"] == "commodityBattleChip")["Value"] = chips;
            File.WriteAllText(file, stored.ToJsonString());
            Profile.RequestProfile();
            Assert.True(BootTests.Pump(() => Profile.Commodity("commodityBattleChip") == chips), "the chips are held");
            return chips;
        }

        /// <summary>
        /// On the deck screen the second tower is dragged onto the first, and the library's hero onto the deck's; gives
        /// the tower card now first and the hero card now in the deck.
        /// </summary>
        private (string tower, string hero) SwapTheTowersAndTheHero()
        {
            ui.OpenFromNavbar("DeckSelectionUI");
            Assert.True(FrontendTests.ShownAlone(ui, "DeckSelectionUI"), "the deck screen is shown");
            DeckCardController[] towers = Object.FindObjectOfType<DeckSelectionUI>().deckTowerContent.GetComponentsInChildren<DeckCardController>();
            // The array was taken before the drag, so towers[1] is still the dragged card when its
            // FID is returned below.
            Drag(towers[1], towers[0]);
            DeckCardController[] heroes = Object.FindObjectsOfType<DeckCardController>().Where(card => card.cardReference != null && card.cardReference.CardType == "hero").ToArray();
            DeckCardController hero = heroes.First(card => card.cardReference.FID != Profile.GetActiveHeroCard().FID);
            // Single throws unless the active hero's card appears exactly once among all deck
            // cards on the screen.
            Drag(hero, heroes.Single(card => card.cardReference.FID == Profile.GetActiveHeroCard().FID));
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(FrontendTests.ShownAlone(ui, UIManager.HomeScreenName), "home again");
            return (towers[1].cardReference.FID, hero.cardReference.FID);
        }

        private static void Drag(DeckCardController card, DeckCardController onto)
        {
            // The dragged card rides on pointerDrag, and begin, drop and end come in that order.
            var drag = new PointerEventData(EventSystem.current) { pointerDrag = card.gameObject };
            card.OnBeginDrag(drag);
            onto.OnDrop(drag);
            card.OnEndDrag(drag);
        }

        [Fact]
        public void MatchOnTheGameServerEndsAndTheBackendPaysItsResult()
        {
            ArenaDefinition arena = ArenaController.Instance.GetArenaById(1);
            // At least the wager, without lowering a larger balance: holding 40 with a wager of
            // 100 gives 100, holding 300 keeps 300.
            long chips = HoldChips(System.Math.Max(Profile.Commodity("commodityBattleChip"), arena.chipWager));
            long trophies = Profile.Trophies();
            string heroBefore = Profile.GetActiveHeroCard().FID;
            (string frontTower, string hero) = SwapTheTowersAndTheHero();
            Assert.Equal(frontTower, Profile.GetCards("tower")[0].FID);
            Assert.Equal(hero, Profile.GetActiveHeroCard().FID);
            // the day's quests afresh (the quest panel's debug option)
            Assert.True(QuestManager.Instance.refreshQuests(), "the quests are asked for");
            // Every quest at zero, so any progress seen later comes from this match.
            Assert.True(BootTests.Pump(() => QuestManager.Instance.getQuests() != null && QuestManager.Instance.getQuests().All(q => q.Progress == 0)),
                "the quests are new");
            Join();
            Assert.True(Started(), "the match started");

            ClientState state = Game.State;
            // The deck the player left: the swapped hero (a hero of its own in the design data) is the one the server
            // plays, and the swapped tower stands on the front plot.
            System.Func<string, int> heroOf = fid => Data.DataStore.Instance.GameData.GetDatabaseEntry<CardData>(
                MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>(fid).id).CardId;
            // heroOf goes from a card's FID to its definition id and then to the design data's
            // CardId, the id MyHero holds.
            Assert.Equal(heroOf(hero), state.MyHero);
            Assert.NotEqual(heroOf(heroBefore), state.MyHero);
            int frontTowerCard = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>(frontTower).id;
            // Only the player's towers on front tower plots count, and their distinct names must
            // be exactly the swapped tower's.
            Assert.Equal(new[] { Data.DataStore.Instance.GameData.GetDatabaseEntry<CardData>(frontTowerCard).Name },
                state.Towers.Where(tower => tower.Faction == state.PlayersFaction
                    && state.Plots.Single(plot => plot.Id == tower.IdOfPlot).Data.ObstacleType.ToString().StartsWith("TowerPlotFront"))
                    .Select(tower => tower.GetCombatantData().Name).Distinct());
            bool botPlayed = false;
            var dealt = new System.Collections.Generic.HashSet<CardReference>();
            int frame = 0;
            Assert.True(TutorialTests.RealTime(() =>
            {
                // A card is played every 30th frame; the frames between let the match run.
                if (++frame % 30 == 0)
                {
                    TutorialTests.PlayThePointedCard(ownCards: true);
                }
                // Every card that was in the hand at any frame, for the check after the game.
                dealt.UnionWith(state.MyHand);
                // Any troop of another faction means the server's bot played.
                botPlayed |= state.Troops.Values.Any(troop => troop.Faction != state.PlayersFaction);
                return Game.CurrentFlowState == GameManager.FlowState.GameOver;
            }, 200), "the game is over");
            Assert.True(botPlayed, "the server's bot played its cards");
            // The hand is dealt from the profile's troops at their levels (and the hero's own card).
            var troops = Profile.Cards("creep").Select(card => MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>(card.FID))
                .Select(card => (card.id, card.level)).ToList();
            // Cards that deploy the hero are left out; every other card dealt must be a profile
            // troop at its level.
            Assert.All(dealt.Where(card => !card.data.DeploysHero), card => Assert.Contains((card.Id, card.Level), troops));

            // The reward poll after GameFinished brings the result: the arena joined took its wager, and pays its prize
            // for a win or the wager back for a draw, as the match's account counts them.
            MatchAccountData account = Game.GetMatchAccountData();
            Assert.Equal(arena.chipWager, account.chipsSpent);
            // E.g. 500 chips held and a wager of 100: a win with a prize of 200 gives 600, a draw
            // gives the 100 back (500), a loss 400.
            long expected = chips - account.chipsSpent + account.CalcChipsGained();
            Assert.True(TutorialTests.RealTime(() => Profile.Commodity("commodityBattleChip") == expected, 20), "the backend paid the result");
            // 30 trophies only when the chips gained equal the arena's reward.
            Assert.Equal(account.CalcChipsGained() == arena.chipReward ? trophies + 30 : trophies, Profile.Trophies());
            // and the quests it moved on (three of four drawn: the games played or the troops deployed among them)
            Assert.True(QuestManager.Instance.getQuests().Any(q => q.Progress > 0), "a quest moved on");

            Object.FindObjectOfType<GameOverUIController>().ContinueButtonPressed();
            Assert.True(BackHome(), "Continue returns home");

            // A game played reaches the first games achievement: collected from the achievements popup, validated by
            // the backend (validateAchievement), its gems paid.
            long gems = Profile.Gems();
            GlobalMenuController.Instance.OpenAchievment();
            var popup = (AchievementPopupController)PopupManager.Instance.CurrentPopup;
            // The popup's second achievement entry is the one collected here.
            popup.GetComponentsInChildren<AchievementEntityController>()[1].RegisterAchievment();
            Assert.True(BootTests.Pump(() => Profile.GetFriendlyCards("achievementGames_1").Any()), "the achievement is validated");
            Assert.Equal(gems + 5, Profile.Gems());
            PopupManager.Instance.CloseAllPopups();
        }

        /// <summary>
        /// The new player's deck, as the launcher sends it to the game server, keeps the hand and the next card full
        /// (the server draws before the played card goes back) while the hero is on the field and holds its card.
        /// </summary>
        [Fact]
        public void ANewPlayersDeckFillsTheHandWhileItsHeroIsOnTheField()
        {
            // The first DeckTroops troop cards as definition ids, the deck the launcher would
            // send.
            int[] deck = Profile.GetCards("creep").Take(DeckSelectionUI.DeckTroops)
                .Select(card => MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<GameCardDefinition>(card.FID).id).ToArray();
            var match = new Match(Design.Load(json =>
            {
                JSON game = Design.Entry(json, "games", 0);
                // Currency starts at its maximum of 100.
                game["startingCardCurrency"] = 100;
                game["maxCardCurrency"] = 100;
            }), deck);
            match.Start();
            FactionData player = match.GetGameState().GetFaction(Faction.Player1);
            int handSize = player.Hand.Count;

            // the hero's card as soon as it is in the hand, then each other card in turn
            int playedWithTheHeroOut = 0;
            // At most three rounds of the deck; the loop ends once a full deck's worth of cards
            // was played with the hero out.
            for (int play = 0; play < 3 * deck.Length && playedWithTheHeroOut < deck.Length; play++)
            {
                // Read before the play, so the play that sends the hero out does not count.
                bool heroOut = player.IsHeroDeployed;
                // The hero's card goes first whenever it is in the hand.
                CardReference card = player.Hand.FirstOrDefault(c => c.data.DeploysHero) ?? player.Hand[0];
                match.PlayCard(Faction.Player1, card.Id, new GridVector(150, 240));
                // Three ticks give the server time to draw before the hand is counted.
                for (int tick = 0; tick < 3; tick++)
                {
                    match.RunSimulation(AZeusGame.RunBehaviour.Sleep);
                }
                Assert.Equal(handSize, player.Hand.Count);
                Assert.NotNull(player.NextCard);
                playedWithTheHeroOut += heroOut ? 1 : 0;
            }
            Assert.Equal(deck.Length, playedWithTheHeroOut);
        }

        [Fact]
        public void TheArenaScreenShowsTheJoinOfTheArenaItSelectsAndRefusesAnArenaWhoseWagerThePlayerIsShortOf()
        {
            ArenaDefinition arena = ArenaController.Instance.GetArenaById(1);
            // holding the wager, the arena screen centres the arena and shows its Join alone
            HoldChips(arena.chipWager);
            // With exactly the wager held, Join must be offered.
            ui.ShowNewScreen("ArenaSelectUI", null);
            Assert.True(FrontendTests.ShownAlone(ui, "ArenaSelectUI"), "the arena screen is shown");
            // Only the arena's own item shows its Join button.
            Assert.Equal(new[] { arena.index }, Object.FindObjectsOfType<ArenaItemController>().Where(a => a.transform.Find("JoinButton").gameObject.activeSelf).Select(a => a.ArenaIndex));
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(FrontendTests.ShownAlone(ui, UIManager.HomeScreenName), "home again");

            // short of the wager, the arena screen refuses the arena
            HoldChips(arena.chipWager - 1);
            // One chip short of the wager, the same arena is refused.
            ui.ShowNewScreen("ArenaSelectUI", null);
            Assert.True(FrontendTests.ShownAlone(ui, "ArenaSelectUI"), "the arena screen is shown");
            ArenaItemController item = Object.FindObjectsOfType<ArenaItemController>().Single(a => a.ArenaIndex == arena.index);
            Assert.True(item.transform.Find("NotEnoughChipsPanel").gameObject.activeSelf, "not enough chips");
            Assert.False(item.transform.Find("JoinButton").GetComponent<UnityEngine.UI.Button>().interactable, "its join is refused");
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(FrontendTests.ShownAlone(ui, UIManager.HomeScreenName), "home again");
        }

        [Fact]
        public void CancelWhileJoiningReturnsHomeWithNoMatch()
        {
            long chips = HoldChips(ArenaController.Instance.GetArenaById(1).chipWager);
            // Cancelled at once, before any match starts.
            Join().CancelMatchmaking();
            Assert.True(BackHome(), "cancel returns home");
            Assert.Null(Game);
            // The chips are unchanged, so no wager was taken.
            Assert.Equal(chips, Profile.Commodity("commodityBattleChip"));
        }

        [Fact]
        public void GameServerLostInTheBattleTakesThePlayerHome()
        {
            HoldChips(System.Math.Max(Profile.Commodity("commodityBattleChip"), ArenaController.Instance.GetArenaById(1).chipWager));
            Join();
            Assert.True(Started(), "the match started");
            // Kept in a local so the checks below follow this GameManager after Game would find
            // none.
            GameManager game = Game;
            boot.GameServer.Stop();
            try
            {
                // A destroyed GameManager compares equal to null, by Unity's object equality.
                Assert.True(TutorialTests.RealTime(() => game == null || game.CurrentFlowState == GameManager.FlowState.Disconnected, 10), "the battle knows the server is gone");
                Assert.True(BackHome(), "the player is taken home");
            }
            finally
            {
                boot.GameServer.Start();
            }
        }
    }
}
