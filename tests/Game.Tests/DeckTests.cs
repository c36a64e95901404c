using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Zeus.UI;
using DeckCardController = global::UI.DeckCardController;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>The deck screen, as the Player opens it: a card's stats popup upgrades the card through the backend.</summary>
    [Collection("Game")]
    public class DeckTests
    {
        private readonly UIManager ui;

        public DeckTests(BootFixture boot)
        {
            ui = FrontendTests.AtHome(boot);
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        [Fact]
        public void UpgradeTakesTheCardsGoldAndCopiesAndRaisesItsLevel()
        {
            GameObject.Find("Navbar").transform.Find("Deck").GetComponent<Button>().onClick.Invoke();
            Assert.True(FrontendTests.ShownAlone(ui, "DeckSelectionUI"), "the deck screen is shown");
            // Single requires exactly one level-0 swordsman on the deck screen.
            DeckCardController swordsman = Object.FindObjectsOfType<DeckCardController>().Single(c => c.cardReference != null && c.cardReference.FID == "creepOrcBerserker_0");
            MetaCard card = Profile.FindCard(swordsman.cardReference.IID);
            long gold = Profile.Gold();
            // the navbar's Deck badge counts the cards ready to upgrade: the swordsman, until its last level (once the
            // new cards, whose badge it gives way to, are seen)
            Profile.NewCards.Clear();
            NavbarController navbar = Object.FindObjectOfType<NavbarController>();
            // The badge's count is read from its text, and a hidden badge counts as 0.
            System.Func<int> badge = () => navbar.DeckUpgradeIcon.activeSelf ? int.Parse(navbar.DeckUpgradeIcon.GetComponentInChildren<TMPro.TextMeshProUGUI>().text) : 0;
            navbar.UpdateBackendControlledData();
            int ready = badge();
            long copies = (long)card.VS;

            swordsman.OnPointerClick(new PointerEventData(EventSystem.current));
            // the popup's button does nothing while a request is on its way
            Assert.True(BootTests.Pump(() => MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() == 0), "no request on its way");
            ((Deck_CardStatsPopup)PopupManager.Instance.CurrentPopup).OnUpgradeButton();
            Assert.True(FrontendTests.ShownAlone(ui, "CardUpgradeUI"), "the upgrade ceremony is shown");
            card = Profile.FindCard(card.IID);
            Assert.Equal("creepOrcBerserker_1", card.FID);
            // Going from level 0 to 1 costs 5 gold and 2 copies.
            Assert.Equal(gold - 5, Profile.Gold());
            Assert.Equal(copies - 2, (long)card.VS);

            // A card at its last level is refused, and nothing changes.
            bool? answered = null;
            // The flag is nullable, so the pump can tell "no answer yet" apart from an answer of
            // false.
            Profile.RequestLevelUp(card.IID, 1, false, error => answered = error);
            Assert.True(BootTests.Pump(() => answered.HasValue), "the backend answered");
            Assert.Equal("maxLevel=creepOrcBerserker_1", MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
            Assert.Equal(gold - 5, Profile.Gold());

            Object.FindObjectOfType<CardUpgradeUI>().Close();
            Assert.True(FrontendTests.ShownAlone(ui, "DeckSelectionUI"), "back on the deck screen");
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(FrontendTests.ShownAlone(ui, UIManager.HomeScreenName), "home again");
            navbar.UpdateBackendControlledData();
            // At its last level the swordsman is no longer ready, so the badge drops by one.
            Assert.Equal(ready - 1, badge());
        }
    }
}
