using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Unity.Notifications.Android;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;
using StartupUI = global::UI.Screens.StartupUI;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>
    /// The services beside the jobs: the analytics funnel of a start (Amplitude stand-in), the rewarded ad that the
    /// Unity Ads stand-in never has, the local notification of a chest that starts unlocking (the device's stand-in)
    /// and the deep links the device hands the game.
    /// </summary>
    [Collection("Game")]
    public class ServicesTests
    {
        private const string Silver = "chestArena0Silver_0";

        private readonly UIManager ui;
        private readonly string storedPlayers;

        public ServicesTests(BootFixture boot)
        {
            ui = FrontendTests.AtHome(boot);
            storedPlayers = Path.Combine(boot.Root, "backend");
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        private static string[] FunnelSteps()
        {
            // Only tutorial_progress events are read, as their step names in the order sent.
            return Amplitude.Instance.Events.Where(e => e.Name == "tutorial_progress").Select(e => (string)e.Properties["step_name"]).ToArray();
        }

        /// <summary>
        /// A start sends the funnel's steps in order, once each: a step passed is not sent again, and a funnel event
        /// goes only through the funnel.
        /// </summary>
        [Fact]
        public void AStartSendsTheTutorialsFunnelStepsInTheirOrderOnceEach()
        {
            string[] steps = FunnelSteps();
            Assert.Equal("00001_Game1Started", steps.First());
            Assert.Contains("00007_Game1Won", steps);
            // Ordinal order matches the funnel's order through the zero-padded number in front of
            // each step. Equality with the sorted, distinct list proves the steps are both in
            // order and sent once.
            Assert.Equal(steps.OrderBy(s => s, StringComparer.Ordinal).Distinct(), steps);
            Assert.Equal(Profile.GetAnalID().ToString(), Amplitude.Instance.UserId);

            // A step already passed adds no event.
            Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game1Started));
            Assert.Equal(steps.Length, FunnelSteps().Length);
            // Send, as opposed to SendFunnelEvent, refuses a funnel event with ArgumentException.
            Assert.Throws<ArgumentException>(() => Analytics.Instance.Send(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game5Won)));
        }

        /// <summary>A pause stores the session's end to the second: the session account's times and length come from it.</summary>
        [Fact]
        public void APauseStoresTheSessionsEndToTheSecond()
        {
            Analytics.Instance.OnApplicationPause(true);
            // Seconds since the Unix epoch, taken between the pause and the resume.
            double now = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            Analytics.Instance.OnApplicationPause(false);
            // PlayerPrefs holds an int, so the stored end is in whole seconds. The window allows
            // for it being taken just before now.
            Assert.InRange(PlayerPrefs.GetInt("Analytics::SessionEnd"), now - 2, now + 1);
        }

        /// <summary>Sends a request and runs frames until it is answered.</summary>
        private static void Answered(Action<ServerDataManager.ServerResponseDel> send)
        {
            bool? error = null;
            // error stays null until the callback runs, and then holds whether the request failed.
            send(e => error = e);
            Assert.True(BootTests.Pump(() => error.HasValue), "the request is answered");
        }

        /// <summary>
        /// Runs a test with a locked silver chest (3 hours to unlock) in the backend's stored profile, the player past
        /// the tutorial and notifications allowed (registerNotifications' flag); then the profile is as before.
        /// </summary>
        private void WithSilverChest(Action<MetaCard> test)
        {
            PopupManager.Instance.CloseAllPopups();
            string file = Path.Combine(storedPlayers, Profile.GetUID() + ".json");
            JsonNode stored = JsonNode.Parse(File.ReadAllText(file));
            // A copy is made before the edits, so the profile can be put back.
            JsonNode before = stored["Profile"].DeepClone();
            stored["Profile"]["TutorialStage"] = 10000;
            stored["Profile"]["PushNotifs"] = 1;
            JsonObject cards = stored["Profile"]["Cards"].AsObject();
            // A player with no chests has no "chest" array yet.
            if (cards["chest"] == null)
            {
                cards["chest"] = new JsonArray();
            }
            cards["chest"].AsArray().Add(new JsonObject { ["IID"] = "cSilver", ["FID"] = Silver, ["Value"] = 1 });
            File.WriteAllText(file, stored.ToJsonString());
            // The game reloads the profile, so it sees the edited file.
            Answered(Profile.RequestProfile);
            try
            {
                test(Profile.CardByFriendlyID("chest", Silver));
            }
            finally
            {
                PopupManager.Instance.CloseAllPopups();
                // Read again, since the test may have changed the file. Only Profile is reverted,
                // and the rest of the file is kept as it now is.
                stored = JsonNode.Parse(File.ReadAllText(file));
                stored["Profile"] = before;
                File.WriteAllText(file, stored.ToJsonString());
                Answered(Profile.RequestProfile);
            }
        }

        [Fact]
        public void ARewardedAdToUnlockAChestFindsNoneTheCodeSaysSoAndNothingIsGranted()
        {
            WithSilverChest(chest =>
            {
                long gems = Profile.Gems();
                Assert.False(AdvertManager.Instance.CanTakeAction(AdvertType.TimeOffChest));
                var popup = ChestPopupController.LaunchForBeginningUnlock(chest);
                PopupManager.LaunchPopup(popup);
                popup.OnAdBeginUnlockPressed();
                // A show was still requested for the fastUnlockChest placement.
                Assert.Equal("fastUnlockChest", Advertisement.ShowRequests.Last());

                popup.CloseButtonPressed();
                Assert.True(BootTests.Pump(() => PopupManager.Instance.CurrentPopup is GenericPopup), "the code's no-ad popup is shown");
                Assert.Contains(PopupManager.Instance.CurrentPopup.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), t => t.text == "No Advert");
                ((GenericPopup)PopupManager.Instance.CurrentPopup).OnPrimaryButtonPressed();
                Answered(Profile.RequestProfile);
                // No unlock was started and no gems were taken.
                Assert.Null(Profile.CardByFriendlyID("chest", Silver).LevelUpTime);
                Assert.Equal(gems, Profile.Gems());
            });
        }

        [Fact]
        public void AChestThatStartsUnlockingIsNotifiedAtItsUnlockTimeInTheDayElseAtNineThatMorning()
        {
            WithSilverChest(chest =>
            {
                UnityEngine.Object.FindObjectOfType<StartupUI>().UnlockRegularGacha(chest.IID, false);
                ((ChestPopupController)PopupManager.Instance.CurrentPopup).OnBeginUnlockPressed();
                Assert.True(BootTests.Pump(() => Profile.Card("chest", chest.IID).LevelUpTime != null), "the chest is unlocking");
                DateTime unlock = Profile.Card("chest", chest.IID).LevelUpTime.Time();

                // as when the game goes to the background: the device's notifications are scheduled anew
                EPSNotificationManager.Instance.EnableScheduling(true);
                AndroidNotification notified = AndroidNotificationCenter.Scheduled.Single(n => n.Text == "Your Silver Chest is ready to open.");
                // An unlock between 09:00 and 21:59 fires after the remaining server time,
                // measured from the device clock. Otherwise it fires at 09:00: an unlock at 23:00
                // fires at 09:00 the next day, and one at 03:00 fires at 09:00 that day.
                DateTime expected = unlock.Hour >= 9 && unlock.Hour < 22 ? DateTime.Now + (unlock - Profile.GetServerTime()) : unlock.Date.AddDays(unlock.Hour >= 22 ? 1 : 0).AddHours(9);
                // An expected time already past is compared with now, within 5 s either way.
                Assert.InRange((notified.FireTime - (expected < DateTime.Now ? DateTime.Now : expected)).TotalSeconds, -5, 5);
            });
        }

        [Fact]
        public void AStoreLinkOpensTheStoreAndALinkNamingNothingKnownIsIgnored()
        {
            DeepLinkManager.Instance.HandleDeeplink(new Uri("ccb://nowhere/x"));
            Assert.False(BootTests.Pump(() => ui.currentScreen != UIManager.HomeScreenName, 1), "the home screen stays");

            DeepLinkManager.Instance.HandleDeeplink(new Uri("ccb://store/gems"));
            Assert.True(FrontendTests.ShownAlone(ui, "Store UI"), "the store is shown");
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(FrontendTests.ShownAlone(ui, UIManager.HomeScreenName), "home again");
        }
    }
}
