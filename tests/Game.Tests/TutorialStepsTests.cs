using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Tutorial;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The whole tutorial's steps (data/Tutorial.json, as the Player's "Frontend" scene gives them to the
    /// TutorialController): a player who stopped after a middle step starts again at the stage the backend stored, and
    /// the step's end stores the next stage.
    /// </summary>
    [Collection("Game")]
    public class TutorialStepsTests
    {
        private readonly BootFixture boot;

        public TutorialStepsTests(BootFixture boot)
        {
            this.boot = boot;
            TutorialTests.PlayOnce();
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        /// <summary>
        /// A player who stopped before the given step starts again there: the backend's stored stage is set, and a new
        /// TutorialController (as the Frontend scene makes it) runs the steps from it while the player plays.
        /// </summary>
        private void PlayFrom(int stage, System.Action<TutorialController, TutorialStep[]> play)
        {
            TutorialStep[] steps = Player.TutorialAssets.LoadSteps(Path.Combine(boot.DataDir, "Tutorial.json"));
            // The backend keeps each profile as a JSON file named by its UID under backend.
            // Writing the stage there and then requesting the profile is how a stored stage is
            // set.
            string file = Path.Combine(boot.Root, "backend", Profile.GetUID() + ".json");
            JsonNode stored = JsonNode.Parse(File.ReadAllText(file));
            // The whole Profile object is cloned before the edit, so the finally block restores it
            // exactly, name and gold included, for the later tests sharing this profile.
            JsonNode before = stored["Profile"].DeepClone();
            stored["Profile"]["TutorialStage"] = stage;
            File.WriteAllText(file, stored.ToJsonString());
            Profile.RequestProfile();
            // RequestProfile answers over later frames; the controller must not start until the
            // profile holds the new stage.
            Assert.True(BootTests.Pump(() => Profile.GetProfile().TutorialStage == stage), "the profile holds the stored stage");

            var restarted = new GameObject("RestartedTutorial");
            // The object stays inactive while the controller is added, so Awake and OnEnable wait
            // until Steps and tutorialUIObject are set; SetActive(true) below starts it with both
            // in place.
            restarted.SetActive(false);
            var controller = restarted.AddComponent<TutorialController>();
            controller.Steps = steps;
            // The restarted controller reuses the existing controller's UI object, so its popups
            // and pointers show in the same UI.
            controller.tutorialUIObject = TutorialController.Instance.tutorialUIObject;
            TutorialController.StateFlags flags = TutorialController.Instance.GetFlags();
            // the battles tell TutorialController.Instance their messages: the restarted one while it runs
            System.Reflection.FieldInfo instance = typeof(TutorialController).GetField("_Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            object original = instance.GetValue(null);
            // The finally block puts back the static instance, the flags and the stored profile
            // even when an assertion inside play throws. Without it, later tests would run against
            // the destroyed controller or a changed stage.
            try
            {
                instance.SetValue(null, controller);
                restarted.SetActive(true);
                play(controller, steps);
            }
            finally
            {
                instance.SetValue(null, original);
                Object.Destroy(restarted);
                PopupManager.Instance.CloseAllPopups();
                TutorialController.Instance.SetFlags(flags);
                stored = JsonNode.Parse(File.ReadAllText(file));
                stored["Profile"] = before;
                File.WriteAllText(file, stored.ToJsonString());
                Profile.RequestProfile();
                // The result is ignored, because the restore must go on to the home screen even if
                // the stage never comes back.
                BootTests.Pump(() => Profile.GetProfile().TutorialStage == (int)before["TutorialStage"]);
                FrontendTests.AtHome(boot);
            }
        }

        /// <summary>Runs frames until the step after the given one runs and the backend has stored its stage.</summary>
        private static bool Stored(TutorialController controller, int stage)
        {
            // Both must hold: the controller has moved to the stage and the backend has stored it.
            return TutorialTests.RealTime(() => controller.CurrentStep == stage && Profile.GetProfile().TutorialStage == stage, 30);
        }

        [Fact]
        public void ARestartedPlayerGoesOnFromTheStoredStageAndEachStepStoresTheNext()
        {
            // The first popup step in the data is taken as the name entry step; the test fails if
            // the first popup step is a different one.
            int stage = System.Array.FindIndex(Player.TutorialAssets.LoadSteps(Path.Combine(boot.DataDir, "Tutorial.json")), s => s is TutorialStepPopup);
            PlayFrom(stage, (controller, steps) =>
            {
                Assert.Equal(stage, controller.CurrentStep);
                Assert.Equal(steps[stage].StepName, controller.CurrentStepName);
                // Only counted steps before the stage are informed: with 5 steps before it and 3
                // of them counted, InformedStep is 3.
                Assert.Equal(steps.Take(stage).Count(s => s.CountedStep), controller.InformedStep);
                // 10000 is the stage stored at the tutorial's end; the last section waits for the
                // same value.
                Assert.False(TutorialController.TutorialNotComplete(new Profile { TutorialStage = 10000 }), "the stage stored at the end is past the tutorial");

                // The step (the name entry popup) ends as the player takes the name it proposes, untyped; the backend
                // stores the next stage.
                NameEntryPopup popup = null;
                Assert.True(BootTests.Pump(() => (popup = Object.FindObjectOfType<NameEntryPopup>()) != null && popup.input.text.Length > 0), "the step's popup shows, proposing a name");
                string proposed = popup.input.text;
                popup.OnAcceptButtonClick();
                Assert.True(Stored(controller, stage + 1), "the next stage is stored");
                Assert.Equal(proposed, Profile.GetName());
                Assert.Equal(steps[stage + 1].StepName, controller.CurrentStepName);
            });
        }

        /// <summary>
        /// The battles between the frontend's steps (TutorialStepGameplay3, the hero power's, and 5; 4 is played as 5),
        /// each joined from the home screen's Battle and played as the Player's taps play it: the card the pointer
        /// drags, the hero power when the step waits for it; won, it stores the next stage.
        /// </summary>
        [Theory]
        [InlineData(typeof(TutorialStepGameplay3))]
        [InlineData(typeof(TutorialStepGameplay5))]
        public void ABattleOfTheTutorialStoresTheNextStageOnceWon(System.Type battle)
        {
            var taps = new Player.Taps(boot.GameServer);
            TutorialStep[] all = Player.TutorialAssets.LoadSteps(Path.Combine(boot.DataDir, "Tutorial.json"));
            PlayFrom(System.Array.FindIndex(all, s => s.GetType() == battle), (controller, steps) =>
            {
                int step = controller.CurrentStep;
                // A wait command returns a time for RealTime; the never-true condition just runs
                // frames for that long.
                TutorialTests.RealTime(() => false, taps.Run("wait 4"));
                taps.Run("click UIManager/NewStartupUI/MainMenu/MainButton");
                // the Battle button's wiring, the battle's assets already loaded: the step, which polls for the launcher's
                // scene, takes the game's start
                taps.Run("call UIManager/NewStartupUI StartupUI.JoinGameButtonPressed");
                Assert.True(PlayedToItsEnd(taps, steps[step]), "the battle ends");
                Assert.True(Stored(controller, step + 1), "the won battle stores the next stage");
                if (battle == typeof(TutorialStepGameplay5))
                {
                    // the arenas' step, begun at the game over, takes the Battle of the home screen shown after it
                    Assert.True(FrontendTests.ShownAlone(Object.FindObjectOfType<Zeus.UI.UIManager>(), Zeus.UI.UIManager.HomeScreenName), "home again");
                    TutorialTests.RealTime(() => false, taps.Run("wait 2"));
                    taps.Run("click UIManager/NewStartupUI/MainMenu/MainButton");
                    Assert.True(Stored(controller, step + 2), "the arenas' step stores the next stage");
                }
            });
        }

        private static string Waiting(TutorialStep step)
        {
            // The step must be a GameplayTutorialStep, or GetValue throws.
            return (string)typeof(GameplayTutorialStep).GetField("waitForMessage", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(step);
        }

        /// <summary>
        /// Plays the battle that has begun as the Player's taps play it, to its game over screen; then the chest comes in
        /// (the wagered battle's gold pot paying out first) and the player taps Continue.
        /// </summary>
        private static bool PlayedToItsEnd(Player.Taps taps, TutorialStep step)
        {
            Zeus.GameManager game = null;
            Assert.True(TutorialTests.RealTime(() => (game = Object.FindObjectOfType<Zeus.GameManager>()) != null && game.CurrentFlowState == Zeus.GameManager.FlowState.Synchronised, 30), "the battle starts");
            int frame = 0;
            // The wagered battle counts as already pointed, so the player's own cards are played
            // from its first frame.
            bool pointed = step is TutorialStepGameplayStub;   // (the wagered battle points at none)
            TutorialTests.RealTime(() =>
            {
                frame++;
                // A tap every 15 frames clears whatever is shown. Every 30 frames there is one
                // play: the hero power if the step waits for HeroPowerPlayed, otherwise the
                // pointer's dragged card, otherwise the player's own cards.
                if (frame % 15 == 0)
                {
                    taps.Run("tap");
                }
                if (frame % 30 == 0 && Waiting(step) == "HeroPowerPlayed")
                {
                    taps.Run("call GameplayUI/HeroPower/HeroCard UnitSelectionButton.OnClick");
                    taps.Run("drag GameplayUI/HeroPower/HeroCard Lane 540 900");
                }
                else if (frame % 30 == 0 && Object.FindObjectsOfType<TutorialPointer>().FirstOrDefault(p => p.DraggedCard != null) is TutorialPointer pointer)
                {
                    pointed = true;
                    // the card the pointer drags, played in the middle of the lane
                    pointer.DraggedCard.GetComponentInParent<UnitSelectionButton>().OnClick();
                    taps.Run("click Lane 540 900");
                }
                else if (frame % 30 == 0)
                {
                    // the player's own cards once the step has pointed at its first
                    TutorialTests.PlayThePointedCard(pointed);
                }
                return game.CurrentFlowState == Zeus.GameManager.FlowState.GameOver;
            }, 180);
            // The result is read before the game over taps, so a battle that ran out of time
            // reports false while Continue still runs to leave the screen.
            bool over = game.CurrentFlowState == Zeus.GameManager.FlowState.GameOver;
            TutorialTests.RealTime(() => false, 4);
            if (step is TutorialStepGameplayStub)
            {
                // Only the wagered battle has a gold pot, and it pays out before the chest drops.
                taps.Run("call GameOverUI/infrontGameLayer GameOverController.StartGoldPotAnimation");
                TutorialTests.RealTime(() => false, 1);
            }
            taps.Run("call GameOverUI GameOverUIController.DropChest");
            TutorialTests.RealTime(() => false, 2);
            taps.Run("call GameOverUI GameOverUIController.ContinueButtonPressed");
            return over;
        }

        /// <summary>
        /// The frontend's steps between the battles, each ended as the README's typed commands end it (the Player's
        /// taps): the hero swap, the tower upgrade and swap, the arenas and the wager up to the matchmaking, and the
        /// wagered battle with its gold pot and reward, and the completion ceremony, after which the tutorial's end is
        /// stored.
        /// </summary>
        [Fact]
        public void TheFrontendStepsEachStoreTheNextStageUpToTheTutorialsEnd()
        {
            var taps = new Player.Taps(boot.GameServer);
            // the README's typed commands, a wait running frames for its seconds
            void run(params string[] lines)
            {
                foreach (string line in lines)
                {
                    TutorialTests.RealTime(() => false, taps.Run(line));
                }
            }
            TutorialStep[] all = Player.TutorialAssets.LoadSteps(Path.Combine(boot.DataDir, "Tutorial.json"));
            string deck = "UIManager/DeckSelectionUI/";
            string battle = "click UIManager/NewStartupUI/MainMenu/MainButton", join = "call UIManager/NewStartupUI StartupUI.JoinGameButtonPressed";

            // Each section sets its own starting stage, so it does not depend on how the section
            // before it left the profile.
            PlayFrom(System.Array.FindIndex(all, s => s is TutorialStepChangeHero), (controller, steps) =>
            {
                int swap = controller.CurrentStep;
                run("wait 2", "click Navbar/Deck", "wait 3",
                    "drag " + deck + "Library/LibraryScroll/libraryContent/cardTemplate(Clone)[0] " + deck + "deckContent/cardTemplate(Clone)[0]", "wait 1",
                    "click Navbar/Home");
                Assert.True(Stored(controller, swap + 1), "the hero swap stores the next stage");
            });

            PlayFrom(System.Array.FindIndex(all, s => s is TutorialStepUpgradeTower), (controller, steps) =>
            {
                int upgrade = controller.CurrentStep;
                run("wait 2", "click Navbar/Deck", "wait 3", "click " + deck + "deckTowerContent/cardTemplate(Clone)[0]", "wait 1",
                    "call PopupManager/Deck_CardPopup(Clone) Deck_CardStatsPopup.OnUpgradeButton");
                Assert.True(TutorialTests.RealTime(() => Object.FindObjectOfType<CardUpgradeUI>() != null, 10), "the upgrade ceremony is shown");
                run("wait 3", "call UIManager/CardUpgradeUI CardUpgradeUI.Close");
                Assert.True(Stored(controller, upgrade + 1), "the tower upgrade stores the next stage");
                Assert.Contains(Profile.Cards("tower"), card => card.FID == "towerBow_1");
                run("wait 2", "drag " + deck + "deckTowerContent/cardTemplate(Clone)[1] " + deck + "deckTowerContent/cardTemplate(Clone)[0]", "wait 1",
                    "tap", "wait 1", "click Navbar/Home");
                Assert.True(Stored(controller, upgrade + 2), "the tower swap stores the next stage");
            });

            PlayFrom(System.Array.FindIndex(all, s => s is TutorialStepExplainArenas), (controller, steps) =>
            {
                int arenas = controller.CurrentStep;
                run("wait 2", battle, join);
                Assert.True(Stored(controller, arenas + 1), "the battle button ends the arenas' step");
                run("wait 2", "call UIManager/ArenaSelectUI ArenaSelectUI.NavigateBack", "wait 3", battle, join, "wait 4", "tap", "wait 2", "tap", "wait 2",
                    "call UIManager/ArenaSelectUI/ContentScrollRect/Content/ArenaItemTemplate(Clone)[1] ArenaItemController.JoinButtonPressed");
                Assert.True(Stored(controller, arenas + 2), "the matchmaking ends the wager's step");

                // The wagered battle (TutorialStepGameplayStub) is against the step's bot: the gold pot fills as the
                // matchmaking screen leaves, the battle is won, the game over screen pays the pot out; the tutorial's
                // reward reaches the profile.
                long gold = Profile.Commodity("commodityGold");
                run("wait 3", "call UIManager/MatchmakingUI GameOverController.StartGoldPotAnimation", "wait 1",
                    "call UIManager/MatchmakingUI MatchmakingUIController.ReadyToExit");
                Assert.True(PlayedToItsEnd(taps, steps[arenas + 2]), "the wagered battle ends");
                // The reward is 200 gold on the amount read before the battle, so 1,000 becomes
                // 1,200.
                Assert.True(TutorialTests.RealTime(() => Profile.GetProfile().TutorialStage > arenas + 2 && Profile.Commodity("commodityGold") == gold + 200, 30),
                    "the won wagered battle stores the next stage, with the tutorial's reward");
            });

            PlayFrom(System.Array.FindIndex(all, s => s is TutorialStepProgress), (controller, steps) =>
            {
                // Nothing is tapped here; starting at TutorialStepProgress is enough to reach the
                // end stage and its popup.
                Assert.True(TutorialTests.RealTime(() => Profile.GetProfile().TutorialStage == 10000, 30), "the tutorial's end is stored");
                Assert.NotNull(Object.FindObjectOfType<TutorialCompletePopup>());
            });
        }
    }
}
