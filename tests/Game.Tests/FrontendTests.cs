using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zeus.UI;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>
    /// The frontend after the tutorial's first battle, as the Player shows it: screens opened from the navbar and from
    /// other screens, back through the history, and popups one at a time.
    /// </summary>
    [Collection("Game")]
    public class FrontendTests
    {
        /// <summary>
        /// Each test starts at home, so nothing left by an earlier test in the collection carries
        /// over.
        /// </summary>
        private readonly UIManager ui;

        public FrontendTests(BootFixture boot)
        {
            ui = AtHome(boot);
        }

        /// <summary>Has the tutorial's first battle played (once) and runs frames until the home screen is shown; gives UIManager.</summary>
        internal static UIManager AtHome(BootFixture boot)
        {
            Assert.True(boot.Booted, "the game booted");
            TutorialTests.PlayOnce();
            var ui = Object.FindObjectOfType<UIManager>();
            // (a test that failed elsewhere may have left another screen)
            if (!BootTests.Pump(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen(), 5))
            {
                PopupManager.Instance.CloseAllPopups();
                ui.OpenFromNavbar(UIManager.HomeScreenName);
            }
            Assert.True(BootTests.Pump(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen()), "the home screen is shown");
            return ui;
        }

        /// <summary>Runs frames until the named screen is shown (and has started, a frame on) and the one before it gone; false when it is not.</summary>
        internal static bool ShownAlone(UIManager ui, string screen)
        {
            int frames = 0;
            // frames counts only the polls where the rest holds, so the first such poll fails and
            // the screen gets at least one more frame to start. A single ScreenBase in the
            // children means the previous screen was destroyed.
            return BootTests.Pump(() => ui.currentScreen == screen && !ui.isLoadingScreen() && ui.GetComponentsInChildren<ScreenBase>().Length == 1 && frames++ > 0);
        }

        /// <summary>Runs frames until the named screen is shown and the one before it gone; gives the screen.</summary>
        private ScreenBase Shown(string screen)
        {
            Assert.True(ShownAlone(ui, screen), screen + " is shown alone");
            return ui.GetComponentInChildren<ScreenBase>();
        }

        [Fact]
        public void NavbarOpensAScreenAnotherOpensOverItAndBackGoesThroughTheHistoryToHome()
        {
            GameObject.Find("Navbar").transform.Find("Shop").GetComponent<Button>().onClick.Invoke();
            Assert.IsType<StoreUI>(Shown("Store UI"));

            // DynamicInvoke throws unless the arguments match the handler's parameters in number
            // and type.
            ui.state.FetchHandler(UIState.EventKeys.NavigateToScreen).DynamicInvoke("DeckSelectionUI", null);
            Assert.IsType<global::UI.Screens.DeckSelectionUI>(Shown("DeckSelectionUI"));

            ui.ShowPreviousScreen();
            Assert.IsType<StoreUI>(Shown("Store UI"));

            // The cast passes null as the one argument. A bare null would be taken as the params
            // array itself, that is, no arguments at all.
            ui.state.FetchHandler(UIState.EventKeys.NavigateBack).DynamicInvoke((UIManager.OnScreenLoaded)null);
            // The Store was opened from the navbar over home, so going back from it ends at home.
            Assert.IsType<global::UI.Screens.StartupUI>(Shown(UIManager.HomeScreenName));
        }

        [Fact]
        public void SecondPopupWaitsForTheFirstToClose()
        {
            GenericPopup first = GenericPopup.LaunchOneButtonPopup("First", "The first popup", "Ok");
            GenericPopup second = GenericPopup.LaunchOneButtonPopup("Second", "The second popup", "Ok");
            PopupManager.LaunchPopup(first);
            PopupManager.LaunchPopup(second);
            Assert.Same(first, PopupManager.Instance.CurrentPopup);
            // The second launch is queued with its object inactive while the first is current.
            Assert.False(second.gameObject.activeSelf, "the second popup waits");

            bool closed = false;
            first.OnPopupClosing += () => closed = true;
            first.OnPrimaryButtonPressed();
            // Unity's == makes a destroyed object equal null. The asserts below check the outcome,
            // not the pump's result.
            BootTests.Pump(() => first == null);
            Assert.True(closed, "the first popup told it closed");
            Assert.Same(second, PopupManager.Instance.CurrentPopup);
            Assert.True(second.gameObject.activeInHierarchy, "the second popup is shown");

            // The popups are cleared so the next test starts with none.
            PopupManager.Instance.CloseAllPopups();
            Assert.Null(PopupManager.Instance.CurrentPopup);
        }
    }
}
