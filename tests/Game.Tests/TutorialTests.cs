using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Tutorial;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Zeus;
using Zeus.Gameplay;
using Zeus.Messaging;

namespace Game.Tests
{
    /// <summary>
    /// A new player's tutorial, as the Player runs it after the boot: the frontend's TutorialController takes the
    /// player through its steps into the first battle, which UIManager launches with
    /// GameLaunchFlowController.JoinTutorialGame (TutorialServerConnection, ZeusTutorialGame and its bot in the
    /// client). The player taps through the texts and plays the cards the tutorial points at onto the lane until the
    /// game is over.
    /// The battle runs once for all the tests; what it showed is kept.
    /// </summary>
    [Collection("Game")]
    public class TutorialTests
    {
        private static Battle battle;
        private static bool played;

        private sealed class Battle
        {
            public TutorialController.StateFlags FlagsInBattle;
            public int StepInBattle;
            public int StageInBattle;
            public int PlayedTroop = -1;
            public bool PlayedTroopKnown;
            public bool PlayedTroopHadView;
            public readonly HashSet<int> TroopsSeen = new HashSet<int>();
            public readonly HashSet<int> TroopsGone = new HashSet<int>();
            /// <summary>
            /// Starts true and is only ever cleared, so it holds when no troop has gone; the first
            /// test requires TroopsGone to be non-empty.
            /// </summary>
            public bool GoneTroopViewRemoved = true;
            public bool EnemyTroopSpawned;
            public int Towers;
            public int TowerViews;
            public bool GameOver;
            public bool GameOverShown;
            public int StepAfter;
            public TutorialController.StateFlags FlagsAfter;
            public int StageAfter;
            public bool BattleScenesGone;
            public string ScreenAfter;
            public string GoldShown;
        }

        public TutorialTests(BootFixture boot)
        {
            Assert.True(boot.Booted, "the game booted");
            PlayOnce();
        }

        /// <summary>Plays the tutorial's first battle through to the home screen, once for all the tests that need it.</summary>
        internal static void PlayOnce()
        {
            // Static, because xUnit builds a new instance for each test but the battle must be
            // played only once.
            if (!played)
            {
                // Set before Play, so an assertion thrown by Play is not rerun for every test;
                // battle then stays null.
                played = true;
                battle = Play();
            }
        }

        private static GameManager Game => Object.FindObjectOfType<GameManager>();

        /// <summary>Runs frames at the Player's pace (30 a second of real time, as the battle's simulation ticks) until done.</summary>
        internal static bool RealTime(System.Func<bool> done, double seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            // done is checked before any frame, so an already true condition returns true without
            // stepping, even when seconds is zero.
            for (int frame = 1; !done(); frame++)
            {
                // A timeout returns false rather than failing; each caller decides whether that
                // matters.
                if (clock.Elapsed.TotalSeconds > seconds)
                {
                    return false;
                }
                PlayerLoop.Step(1f / 30f);
                // Seconds by which the stepped frames run ahead of the clock, e.g. frame 60 is due
                // at 2.0 s, so at 1.9 s elapsed it sleeps 0.1 s; when behind, frames run back to
                // back to catch up.
                double ahead = frame / 30.0 - clock.Elapsed.TotalSeconds;
                if (ahead > 0)
                {
                    System.Threading.Thread.Sleep(System.TimeSpan.FromSeconds(ahead));
                }
            }
            return true;
        }

        private static Battle Play()
        {
            var seen = new Battle();
            Assert.True(RealTime(() => Game != null && Game.CurrentFlowState == GameManager.FlowState.Synchronised, 60), "the tutorial's battle started");
            seen.FlagsInBattle = TutorialController.Instance.GetFlags();
            seen.StepInBattle = TutorialController.Instance.CurrentStep;
            seen.StageInBattle = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().TutorialStage;
            var flagsSet = new List<KeyValuePair<int, TutorialController.StateFlags>>();
            // The step is read when the flags change, so each entry pairs flags with the step that
            // set them.
            TutorialController.Instance.OnFlagsChangeSignal += flags => flagsSet.Add(new KeyValuePair<int, TutorialController.StateFlags>(TutorialController.Instance.CurrentStep, flags));
            // Looked up once the battle is synchronised; the lambdas below keep this instance.
            GameManager game = Game;
            ClientState state = game.State;
            var views = game.GetComponent<ViewManager>();
            seen.Towers = state.Towers.Count;
            seen.TowerViews = views.TowerViews.Count;

            int frame = 0;
            bool pointed = false;
            RealTime(() =>
            {
                frame++;
                // At 30 frames a second this taps twice a second and tries a card once a second.
                if (frame % 15 == 0)
                {
                    Input.Tap(new Vector2(Screen.width / 2f, Screen.height / 2f));
                }
                if (frame % 30 == 0)
                {
                    // the player's own cards once the step has pointed at its first
                    pointed |= Object.FindObjectsOfType<TutorialPointer>().Any(p => p.DraggedCard != null);
                    PlayThePointedCard(pointed);
                }
                foreach (KeyValuePair<int, Zeus.Simulation.SimTroopLite> troop in state.Troops)
                {
                    // Add is false for a known id, so each troop is looked at once, on the frame
                    // it first appears.
                    if (seen.TroopsSeen.Add(troop.Key))
                    {
                        bool mine = troop.Value.Faction == state.PlayersFaction;
                        // Only the first troop of the player's faction is recorded; -1 means none
                        // yet.
                        if (mine && seen.PlayedTroop < 0)
                        {
                            seen.PlayedTroop = troop.Key;
                            seen.PlayedTroopKnown = true;
                            seen.PlayedTroopHadView = views.GetView<SimTroopView>(troop.Key) != null;
                        }
                        seen.EnemyTroopSpawned |= !mine;
                    }
                }
                foreach (int id in seen.TroopsSeen.Where(id => !state.Troops.ContainsKey(id) && !seen.TroopsGone.Contains(id)).ToList())
                {
                    seen.TroopsGone.Add(id);
                    // The view is checked on the frame its troop first leaves the state.
                    seen.GoneTroopViewRemoved &= views.GetView<SimTroopView>(id) == null;
                }
                return game.CurrentFlowState == GameManager.FlowState.GameOver;
            }, 240);
            seen.GameOver = game.CurrentFlowState == GameManager.FlowState.GameOver;

            // The game over screen: once the rewards are fetched its animation brings the chest in (an animation event, a
            // few seconds on), then the player taps Continue.
            GameOverUIController gameOver = Object.FindObjectOfType<GameOverUIController>();
            seen.GameOverShown = gameOver != null && gameOver.gameObject.activeInHierarchy;
            // true includes inactive children, so the chest view counts as soon as it exists.
            RealTime(() => gameOver.GetComponentInChildren<Zeus.Views.ChestView>(true) != null, 60);
            // A condition that never holds turns RealTime into a plain wait of this many seconds.
            RealTime(() => false, 3);
            gameOver.DropChest();
            RealTime(() => false, 2);
            gameOver.ContinueButtonPressed();
            // The next step sets its flags as it starts; the backend stores the stage reached (first seen, frame by frame).
            RealTime(() =>
            {
                seen.StageAfter = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().TutorialStage;
                // Both must hold: the stored stage has passed the battle's step, and a flags
                // change was recorded at a later step.
                return seen.StageAfter > seen.StepInBattle && flagsSet.Any(set => set.Key > seen.StepInBattle);
            }, 60);
            // With no such change, the default pair gives step 0 and no flags, which the ordering
            // test then rejects.
            KeyValuePair<int, TutorialController.StateFlags> next = flagsSet.FirstOrDefault(set => set.Key > seen.StepInBattle);
            seen.StepAfter = next.Key;
            seen.FlagsAfter = next.Value;

            // The battle's scenes go and the frontend comes in, from the home screen.
            var ui = Object.FindObjectOfType<Zeus.UI.UIManager>();
            RealTime(() => ui.currentScreen == Zeus.UI.UIManager.HomeScreenName && !ui.isLoadingScreen(), 30);
            seen.ScreenAfter = ui.currentScreen;
            seen.BattleScenesGone = !SceneManager.GetSceneByName("Gameplay").isLoaded && !SceneManager.GetSceneByName("GameLauncher").isLoaded;
            seen.GoldShown = Object.FindObjectOfType<GlobalMenuController>().GoldValue.text;
            return seen;
        }

        /// <summary>
        /// What a player's taps do when the tutorial points at a card of the hand (its pointer drags a copy of it): that
        /// card, then the middle of the lane (the step snaps it where it wants it). When it points at none, with ownCards and
        /// no guard over the hand, the player plays the first troop of the hand they can afford, on their side.
        /// </summary>
        internal static void PlayThePointedCard(bool ownCards)
        {
            TutorialPointer pointer = Object.FindObjectsOfType<TutorialPointer>().FirstOrDefault(p => p.DraggedCard != null);
            Zeus.UI.GameplayUI hud = Object.FindObjectOfType<Zeus.UI.GameplayUI>();
            // (the tutorial's guards over the hand: blank objects, hidden until a step shows them)
            bool guarded = hud == null || !ownCards || new[] { "cardButtonGuard", "bottom3CardGuard", "bottom1CardGuard", "top3CardGuard" }
                .Any(guard => ((GameObject)typeof(Zeus.UI.GameplayUI).GetField(guard, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hud)).activeSelf);
            // A pointed card is played even while the guards show; otherwise the first affordable
            // troop card, if any.
            UnitSelectionButton card = pointer != null ? pointer.DraggedCard.GetComponentInParent<UnitSelectionButton>()
                : guarded ? null : Object.FindObjectsOfType<UnitSelectionButton>().FirstOrDefault(c => c.Card != null && c.Card.CardType == Zeus.Simulation.CardData.Type.Troop && Game.State.CanAffordCard(c.Card.Cost));
            Lane lane = Object.FindObjectOfType<Lane>();
            // A card that cannot yet be afforded is left for a later call, a second on.
            if (card == null || lane == null || !Game.State.CanAffordCard(card.Card.Cost))
            {
                return;
            }
            card.OnClick();
            // A card of the player's own choosing goes on the player's side of the lane.
            var tap = new PointerEventData(EventSystem.current) { position = new Vector2(Screen.width * (pointer != null ? 0.5f : 0.3f), Screen.height / 2f) };
            lane.OnPointerDown(tap);
            lane.OnPointerClick(tap);
        }

        [Fact]
        public void APlayedCardBecomesATroopTheClientKnowsAndTheGameEnds()
        {
            Assert.True(battle.PlayedTroopKnown, "the played card's troop is in the client's state");
            Assert.True(battle.EnemyTroopSpawned, "the bot played its cards");
            Assert.NotEmpty(battle.TroopsGone);
            Assert.True(battle.GameOver, "the game is over");
            Assert.True(battle.GameOverShown, "the game over screen shows the result");
        }

        [Fact]
        public void ViewManagerSpawnsAViewForEachTroopAndTowerAndRemovesTheDead()
        {
            Assert.True(battle.PlayedTroopHadView, "the troop has a view");
            // The battle's towers, counted when it started.
            Assert.Equal(8, battle.Towers);
            Assert.Equal(battle.Towers, battle.TowerViews);
            Assert.True(battle.GoneTroopViewRemoved, "a dead troop's view is gone");
        }

        [Fact]
        public void TheTutorialRunsItsStepsInOrderWithTheirFlags()
        {
            Assert.Equal(1, battle.StepInBattle);
            Assert.Equal(TutorialController.StateFlags.PreventFrontendLoad | TutorialController.StateFlags.HideGameUI
                | TutorialController.StateFlags.HideTimer | TutorialController.StateFlags.HideHand
                | TutorialController.StateFlags.HideHeroAbility | TutorialController.StateFlags.NoTimeLimit
                | TutorialController.StateFlags.BotBattle1, battle.FlagsInBattle);
            Assert.Equal(1, battle.StageInBattle);
            // After Continue: the next step, stored by the backend.
            Assert.Equal(2, battle.StepAfter);
            Assert.Equal(2, battle.StageAfter);
            Assert.True((battle.FlagsAfter & TutorialController.StateFlags.BotBattle2) != 0, "the next step's flags are set");
        }

        [Fact]
        public void ContinueLeavesTheBattleForTheHomeScreenWithTheTopBar()
        {
            Assert.True(battle.BattleScenesGone, "the battle's scenes are unloaded");
            Assert.Equal("NewStartupUI", battle.ScreenAfter);
            // The gold shown is compared with the profile's gold, formatted the same way.
            Assert.Equal(LocalisationManager.Instance.FormatIntToString(MonoSingletonAuto<ProfileManager>.Instance.FetchCurrencyStats().Gold), battle.GoldShown);
        }
    }
}
