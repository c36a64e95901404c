/*
 * Exercises the store screen, opened from the navbar's Shop button, by pressing its items and
 * popup buttons as the UI would. Each test reads the balances first, pumps frames until the
 * backend's answer shows, and checks gold, gems, owned cards or the black market's state against
 * them. Each test ends by closing popups and reopening the home screen.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;
using Zeus.UI;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>
    /// The store, as the Player opens it: gold bought for gems (and refused when the gems are short), the black market's
    /// card bought and the market refreshed, and a real-money pack that the app store leaves unpaid.
    /// </summary>
    [Collection("Game")]
    public class StoreTests
    {
        private readonly UIManager ui;

        public StoreTests(BootFixture boot)
        {
            ui = FrontendTests.AtHome(boot);
            // The Shop button's own click handler opens the store, and ShownAlone requires it to
            // be the only screen shown.
            GameObject.Find("Navbar").transform.Find("Shop").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(FrontendTests.ShownAlone(ui, "Store UI"), "the store is shown");
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        /// <summary>
        /// Finds an item by category and position under StoreRoot, so Item("coins", 1) is the
        /// second coin item.
        /// </summary>
        private static ItemRenderer Item(string category, int index)
        {
            return Object.FindObjectOfType<StoreUI>().transform.Find("StoreRoot/" + category + "/ItemRoot").GetChild(index).GetComponent<ItemRenderer>();
        }

        private void Home()
        {
            // Popups are closed before the navbar's home is opened.
            PopupManager.Instance.CloseAllPopups();
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(BootTests.Pump(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen()), "home again");
        }

        [Fact]
        public void GoldIsBoughtForGemsWithItsCeremonyAndRefusedWhenTheGemsAreShort()
        {
            long gold = Profile.Gold();
            long gems = Profile.Gems();

            Item("coins", 0).ItemPurchased();
            ((ItemPurchasePopup)PopupManager.Instance.CurrentPopup).OnPrimaryButtonPressed();
            Assert.True(BootTests.Pump(() => PopupManager.Instance.CurrentPopup is CurrencyPurchaseCeremony), "the ceremony is shown");
            // The first coin item adds 1000 gold for 60 gems, already settled when the ceremony
            // shows.
            Assert.Equal(gold + 1000, Profile.Gold());
            Assert.Equal(gems - 60, Profile.Gems());
            // its animation's events: the coins stream into the top bar's total
            var ceremony = (CurrencyPurchaseCeremony)PopupManager.Instance.CurrentPopup;
            // The ceremony's animation events are called directly, starting the coin stream and
            // then ending the ceremony.
            ceremony.StartCurrencyStream();
            Assert.True(BootTests.Pump(() => GlobalMenuController.Instance.GoldValue.text == LocalisationManager.Instance.FormatIntToString(gold + 1000)),
                "the top bar shows the new gold");
            ceremony.OnCeremonyFinished();

            // 10,000 gold cost 500 gems: the game's own popup, and nothing is sent
            Item("coins", 1).ItemPurchased();
            ((ItemPurchasePopup)PopupManager.Instance.CurrentPopup).OnPrimaryButtonPressed();
            Assert.IsType<GenericPopup>(PopupManager.Instance.CurrentPopup);
            // Both balances still equal those after the first purchase.
            Assert.Equal(gems - 60, Profile.Gems());
            Assert.Equal(gold + 1000, Profile.Gold());
            Home();
        }

        [Fact]
        public void BlackMarketCardIsBoughtStampsTheBonusAndARefreshRestocksTheMarketForGems()
        {
            BlackMarketData market = BlackMarketManager.Instance.BlackMarketData;
            BlackMarketOffer offer = market.Offers.Single(o => o.SlotId == 2);
            // A sold-out slot 2 is refreshed first, and the test waits until its purchase count is
            // back to 0.
            if (offer.PurchasedCount >= offer.PurchaseLimit)
            {
                Object.FindObjectOfType<BlackMarketRenderer>().RefreshButtonPressed();
                ((RefreshMarketPopup)PopupManager.Instance.CurrentPopup).RefreshButtonPressed();
                Assert.True(BootTests.Pump(() => BlackMarketManager.Instance.BlackMarketData.Offers.Single(o => o.SlotId == 2).PurchasedCount == 0), "restocked");
            }
            offer = BlackMarketManager.Instance.BlackMarketData.Offers.Single(o => o.SlotId == 2);
            // Copies held of the offered card, or 0 when none is owned.
            long copies = Profile.GetFriendlyCards(offer.CardFID).Select(c => (long)c.VS).FirstOrDefault();
            long gems = Profile.Gems();
            int stamps = BlackMarketManager.Instance.BlackMarketData.BonusItem.ProgressCurrent;

            // The black market's card item at sibling index 1 is bought.
            Object.FindObjectsOfType<BlackMarketItem>().Single(i => i.name.StartsWith("BlackMarketItemCard") && i.transform.GetSiblingIndex() == 1).Buy();
            ((BlackMarketCardPurchasePopup)PopupManager.Instance.CurrentPopup).OnPrimaryButtonPressed();
            Assert.True(BootTests.Pump(() => Profile.Gems() == gems - offer.Cost), "the card is paid for");
            Assert.Equal(copies + offer.Qty, Profile.GetFriendlyCards(offer.CardFID).Select(c => (long)c.VS).First());
            Assert.Equal(1, BlackMarketManager.Instance.BlackMarketData.Offers.Single(o => o.SlotId == 2).PurchasedCount);
            // Bonus progress rises by one and stops at 3, so 2 becomes 3 and 3 stays 3.
            Assert.Equal(System.Math.Min(stamps + 1, 3), BlackMarketManager.Instance.BlackMarketData.BonusItem.ProgressCurrent);

            // The refresh costs the Tweaks' gems and restocks every slot.
            Object.FindObjectOfType<BlackMarketRenderer>().RefreshButtonPressed();
            ((RefreshMarketPopup)PopupManager.Instance.CurrentPopup).RefreshButtonPressed();
            // The expected gems take off both the card's cost and the refresh cost.
            Assert.True(BootTests.Pump(() => Profile.Gems() == gems - offer.Cost - MetaConstsManager.metaConsts.blackMarketRefreshCost()), "the refresh is paid for");
            Assert.True(BootTests.Pump(() => BlackMarketManager.Instance.BlackMarketData.Offers.All(o => o.PurchasedCount == 0)), "every slot is restocked");
            Home();
        }

        [Fact]
        public void RealMoneyPackIsLeftUnpaidByTheAppStoreAndGrantsNothing()
        {
            long gems = Profile.Gems();
            // The count of purchase requests StandInStore has received; pressing the pack must add
            // exactly one while the gems stay unchanged.
            int requests = StandInStore.PurchaseRequests.Count;

            Item("gems", 0).ItemPurchased();
            Assert.True(BootTests.Pump(() => PopupManager.Instance.CurrentPopup is GenericPopup), "the game shows the failure");
            Assert.Equal(requests + 1, StandInStore.PurchaseRequests.Count);
            Assert.Equal(gems, Profile.Gems());
            Home();
        }
    }
}
