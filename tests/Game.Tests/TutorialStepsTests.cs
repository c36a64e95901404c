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

        [Fact]
        public void ARestartedPlayerGoesOnFromTheStoredStageAndEachStepStoresTheNext()
        {
            TutorialStep[] steps = Player.TutorialAssets.LoadSteps(Path.Combine(boot.DataDir, "Tutorial.json"));
            int stage = System.Array.FindIndex(steps, s => s is TutorialStepPopup);
            string file = Path.Combine(boot.Root, "backend", Profile.GetUID() + ".json");
            JsonNode stored = JsonNode.Parse(File.ReadAllText(file));
            JsonNode before = stored["Profile"].DeepClone();
            stored["Profile"]["TutorialStage"] = stage;
            File.WriteAllText(file, stored.ToJsonString());
            Profile.RequestProfile();
            Assert.True(BootTests.Pump(() => Profile.GetProfile().TutorialStage == stage), "the profile holds the stored stage");

            // The restart: a new TutorialController (as the Frontend scene makes it) starts at that step.
            var restarted = new GameObject("RestartedTutorial");
            restarted.SetActive(false);
            var controller = restarted.AddComponent<TutorialController>();
            controller.Steps = steps;
            controller.tutorialUIObject = TutorialController.Instance.tutorialUIObject;
            TutorialController.StateFlags flags = TutorialController.Instance.GetFlags();
            try
            {
                restarted.SetActive(true);
                Assert.Equal(stage, controller.CurrentStep);
                Assert.Equal(steps[stage].StepName, controller.CurrentStepName);
                Assert.Equal(steps.Take(stage).Count(s => s.CountedStep), controller.InformedStep);
                Assert.False(TutorialController.TutorialNotComplete(new Profile { TutorialStage = 10000 }), "the stage stored at the end is past the tutorial");

                // The step (the name entry popup) ends as the player names themselves; the backend stores the next stage.
                Assert.True(BootTests.Pump(() => Object.FindObjectOfType<NameEntryPopup>() != null), "the step's popup shows");
                NameEntryPopup popup = Object.FindObjectOfType<NameEntryPopup>();
                popup.OnNameFieldChanged("Zeusling");
                popup.OnAcceptButtonClick();
                Assert.True(BootTests.Pump(() => controller.CurrentStep == stage + 1 && Profile.GetProfile().TutorialStage == stage + 1), "the next stage is stored");
                Assert.Equal(steps[stage + 1].StepName, controller.CurrentStepName);
            }
            finally
            {
                Object.Destroy(restarted);
                PopupManager.Instance.CloseAllPopups();
                TutorialController.Instance.SetFlags(flags);
                stored = JsonNode.Parse(File.ReadAllText(file));
                stored["Profile"] = before;
                File.WriteAllText(file, stored.ToJsonString());
                Profile.RequestProfile();
                BootTests.Pump(() => Profile.GetProfile().TutorialStage == (int)before["TutorialStage"]);
            }
        }
    }
}
