/*
 * Exercises the account settings reached from the top bar's options: sound and language, renaming,
 * linking a second device by code, the terms popup and the forced-update popup. Every test drives
 * the real popup controllers and then calls BootTests.Pump, which runs frames until the popup
 * change or backend answer it waits for has happened. All tests share the one booted game of the
 * "Game" collection, so each one puts back in a finally block whatever it changed. Settings writes
 * the backend's settings.json for a single test, and Device posts raw command envelopes over HTTP
 * so the backend sees a second client.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The account and its settings from the top bar's options: sound and language, the name, a device linked by
    /// code, the terms, and the backend's refusal of a client too old for it.
    /// </summary>
    [Collection("Game")]
    public class AccountTests
    {
        /// <summary>
        /// The fixture booted once for the whole collection; its Root locates the backend's state
        /// folder and its Backend gives the URL Device posts to.
        /// </summary>
        private readonly BootFixture boot;
        /// <summary>
        /// One client is shared by every Device call in every test, rather than one created per
        /// request.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// xUnit builds a new instance for each test, so each test starts on the home screen with
        /// no popup open, whatever the previous test left.
        /// </summary>
        public AccountTests(BootFixture boot)
        {
            this.boot = boot;
            FrontendTests.AtHome(boot);
            PopupManager.Instance.CloseAllPopups();
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        /// <summary>
        /// Pumps frames (up to Pump's default of 20 real seconds) until the current popup is a T,
        /// then casts it; a timeout fails the test with the type's name.
        /// </summary>
        private static T Shown<T>() where T : AbstractPopupController
        {
            Assert.True(BootTests.Pump(() => PopupManager.Instance.CurrentPopup is T), typeof(T).Name + " is shown");
            return (T)PopupManager.Instance.CurrentPopup;
        }

        /// <summary>
        /// The true argument includes inactive children, so a label is found even while hidden;
        /// First throws when no child carries that name.
        /// </summary>
        private static string Text(Component popup, string label)
        {
            return popup.GetComponentsInChildren<TextMeshProUGUI>(true).First(t => t.name == label).text;
        }

        /// <summary>
        /// Taps the settings button by invoking its onClick listeners directly, as a click would.
        /// </summary>
        private static OptionsUIPopupController OpenOptions()
        {
            Object.FindObjectOfType<GlobalMenuController>().settingBtn.onClick.Invoke();
            return Shown<OptionsUIPopupController>();
        }

        /// <summary>The backend's settings for this test (its state folder's settings.json), gone after it.</summary>
        private void Settings(string json)
        {
            // The fixture creates the Backend with Root/backend as its state folder, so the
            // backend reads the file from there.
            string file = Path.Combine(boot.Root, "backend", "settings.json");
            // Null removes the file so later tests see the backend's defaults; File.Delete does
            // not throw when the file is already gone.
            if (json == null)
            {
                File.Delete(file);
                return;
            }
            File.WriteAllText(file, json);
        }

        /// <summary>A command of another device, as its client sends it; gives the reply.</summary>
        private JsonNode Device(string uid, long nonce, string cmd, params string[] strs)
        {
            // The envelope has the shape a client sends: UID, Nonce, Cmd and the string arguments
            // under Msg.Strs, e.g. Device("", 0, "login", "1.0.0", "linked-device") logs in with
            // no UID yet.
            var envelope = new JsonObject
            {
                ["UID"] = uid, ["Nonce"] = nonce, ["Cmd"] = cmd,
                ["Msg"] = new JsonObject { ["Strs"] = new JsonArray(strs.Select(s => (JsonNode)s).ToArray()) }
            };
            var body = new StringContent(envelope.ToJsonString(), Encoding.UTF8, "application/json");
            // Blocks on .Result for the reply and parses the body, so callers can read fields such
            // as UID or Error directly.
            return JsonNode.Parse(http.PostAsync(boot.Backend.Url + "cmd", body).Result.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void OptionsTurnTheSoundOffAndSwitchTheLanguage()
        {
            OptionsUIPopupController options = OpenOptions();
            try
            {
                // One press mutes the SFX volume to 0 and relabels the button; the second press in
                // the finally block turns it back on.
                options.SoundButtonPressed();
                Assert.Equal(0f, Fabric.EventManager.Instance.Volumes["SFX"]);
                Assert.Equal("Sound: Off", Text(options, "SoundLabel"));

                options.LanguageButtonPressed();
                Shown<LanguagesPopup>().LanguageButtonPressed((int)LocalisationManager.SupportedLanguage.French);
                Assert.Equal("Son : désactivé", Text(options, "SoundLabel"));
                Assert.Equal("Options", Text(options, "Title"));
                Assert.Equal("Coffre gratuit", LocalisationManager.Instance.LookupString("home.chest.free"));
                // a language the texts file does not hold changes nothing
                Assert.False(LocalisationManager.Instance.SetLanguage(LocalisationManager.SupportedLanguage.German));
                Assert.Equal(LocalisationManager.SupportedLanguage.French, LocalisationManager.Instance.CurrentLanguage);
            }
            finally
            {
                // Restores English and presses the sound button a second time so the shared game
                // is as the next test expects it.
                LocalisationManager.Instance.SetLanguage(LocalisationManager.SupportedLanguage.English);
                options.SoundButtonPressed();
                PopupManager.Instance.CloseAllPopups();
            }
            // Runs only when the try block passed, and checks that the second press brought the
            // volume back to full.
            Assert.Equal(1f, Fabric.EventManager.Instance.Volumes["SFX"]);
        }

        [Fact]
        public void RenameRefusesAnEmptyNameAndOneTheBackendRefusesThenTakesANewName()
        {
            OpenOptions().NameButtonPressed();
            NameEntryPopup entry = Shown<NameEntryPopup>();
            string before = Profile.GetName();

            // An empty name is refused on the client: after half a second of frames the entry
            // popup is still the current one.
            entry.OnNameFieldChanged(string.Empty);
            entry.OnAcceptButtonClick();
            // A condition that is never true makes Pump a fixed wait, here half a second of real
            // time.
            BootTests.Pump(() => false, 0.5);
            Assert.Same(entry, PopupManager.Instance.CurrentPopup);

            // A name of only spaces gets past the client and reaches the backend, which answers
            // with the "invalidName" error string; the name is left unchanged.
            entry.OnNameFieldChanged("   ");
            entry.OnAcceptButtonClick();
            Assert.True(BootTests.Pump(() => MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString() == "invalidName"), "the backend refuses the name");
            Assert.Same(entry, PopupManager.Instance.CurrentPopup);
            Assert.Equal(before, Profile.GetName());

            entry.OnNameFieldChanged("Renamed");
            entry.OnAcceptButtonClick();
            // entry == null relies on Unity's equality operator, which is true for a destroyed
            // object, so it detects that the popup has closed.
            Assert.True(BootTests.Pump(() => Profile.GetName() == "Renamed" && entry == null), "the name is taken and the popup closed");
            PopupManager.Instance.CloseAllPopups();
        }

        [Fact]
        public void ACodeLinksAnotherDeviceToThePlayerAndAWrongCodeIsRefused()
        {
            OpenOptions().LinkDeviceButtonPressed();
            Shown<LinkDeviceInfoPopup>().GetCodeButtonPressed();
            LinkDeviceCodeGeneratorPopup generator = Shown<LinkDeviceCodeGeneratorPopup>();
            // Waits until the profile holds a transfer code and the generator popup's label shows
            // that same code.
            Assert.True(BootTests.Pump(() => Profile.TransferCode != null && Text(generator, "LinkCodeText") == Profile.TransferCode.Code), "the code is shown");

            // the other device takes the code and, at its next start, is this player
            JsonNode other = Device(string.Empty, 0, "login", "1.0.0", "linked-device");
            // The transfer uses the new device's UID and the next nonce, 1; a reply without an
            // Error field means the code was accepted.
            Assert.Null(Device((string)other["UID"], 1, "transferProfile", Profile.TransferCode.Code, "", "none", "linked-device")["Error"]);
            // The same fresh login from that device now returns this player's UID, so the two
            // devices share one player.
            Assert.Equal(Profile.GetUID(), (string)Device(string.Empty, 0, "login", "1.0.0", "linked-device")["UID"]);

            // this device's entry of a wrong code shows that it is wrong
            var entry = LinkDeviceCodeEntryPopup.Create();
            PopupManager.LaunchPopup(entry, false);
            // The code is typed straight into the input field, then submitted as the popup's
            // button would.
            entry.GetComponentInChildren<TMP_InputField>(true).text = "WRONG1";
            entry.SubmitCode();
            // The call without true finds only active labels, so this checks that the message
            // label is both visible and set to the wrong-code text.
            Assert.True(BootTests.Pump(() => Text(entry, "Text") == "This code is wrong or too old." && entry.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.name == "Text")), "the wrong code is shown");
            // A wrong code is only reported in the popup; ServerDataManager records no error for
            // it.
            Assert.Equal(ServerDataManager.ServerErrorType.None, MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType());
            PopupManager.Instance.CloseAllPopups();
        }

        [Fact]
        public void TheTermsStayUntilConfirmedOnce()
        {
            // With a terms version in the backend's settings, the next login shows the terms
            // popup.
            Settings("{\"TermsVersion\": 1}");
            try
            {
                Profile.RequestLogin();
                GDPRPopupController terms = Shown<GDPRPopupController>();
                Assert.Equal("Welcome!", Text(terms, "Header"));
                // Clicking the dim overlay behind the popup does not close the terms; only
                // Continue does.
                PopupManager.Instance.Overlay.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.Same(terms, PopupManager.Instance.CurrentPopup);

                terms.OnContinueButtonPressed();
                Assert.True(BootTests.Pump(() => terms == null), "the terms are confirmed");
                bool answered = false;
                // A second login after confirming shows no terms popup, even after an extra half
                // second of frames, so confirming once is remembered.
                Profile.RequestLogin(error => answered = true);
                Assert.True(BootTests.Pump(() => answered), "logged in again");
                BootTests.Pump(() => false, 0.5);
                Assert.Null(PopupManager.Instance.CurrentPopup);
            }
            finally
            {
                // Deleting the settings file returns the backend to its defaults for later tests,
                // even when an assertion fails.
                Settings(null);
                PopupManager.Instance.CloseAllPopups();
            }
        }

        [Fact]
        public void AClientTooOldForTheBackendIsToldToUpdate()
        {
            // A minimum client version above the client's own makes a second BootManager, started
            // on a new object, end in the update popup.
            Settings("{\"MinClientVersion\": \"9.0.0\"}");
            var starter = new GameObject("BootManager").AddComponent<Boot.BootManager>();
            try
            {
                UpdateRequiredPopupController update = Shown<UpdateRequiredPopupController>();
                Assert.Equal("Update required", Text(update, "title"));
                update.OnPrimaryButtonPressed();
                // The primary button opens the store page; Application.LastURL holds the URL last
                // opened.
                Assert.StartsWith("https://play.google.com/store/apps/details", Application.LastURL);
            }
            finally
            {
                Settings(null);
                // Destroys the extra BootManager so it does not keep running during later tests.
                Object.Destroy(starter.gameObject);
                PopupManager.Instance.CloseAllPopups();
            }
        }
    }
}
