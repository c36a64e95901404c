/*
 * Tests the home screen's chests and the store's chest by pressing the real UI controllers,
 * pumping frames until each expected screen or state appears, then checking cards, gold and gems
 * against the draw. Each test starts at home through the shared boot fixture. Drawn reads the
 * rewards that the gacha screen shows and pairs each with an amount the caller captured before the
 * pull. Held reads the same quantity back, so a test can check that the amount before plus the
 * amount drawn equals what is now held. Dismiss closes the gacha screen.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using Zeus.UI;
using StartupUI = global::UI.Screens.StartupUI;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>
    /// The home screen's chests, as the Player opens them: the chest of the first battle unlocks on its timer and opens
    /// into the profile, the free chest opens once and then waits, and a chest bought in the store for gems opens.
    /// </summary>
    [Collection("Game")]
    public class ChestTests
    {
        private readonly UIManager ui;

        public ChestTests(BootFixture boot)
        {
            ui = FrontendTests.AtHome(boot);
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        private static long Held(string friendlyID)
        {
            // gold is the commodity's value, a troop card's copies (at any of its levels) its VS
            string name = friendlyID.Substring(0, friendlyID.LastIndexOf('_') < 0 ? friendlyID.Length : friendlyID.LastIndexOf('_'));
            // For example, "creepGoblinSwarm_0" gives the name "creepGoblinSwarm", so the card at
            // any of its levels, such as "creepGoblinSwarm_2", is read. An ID with no underscore
            // keeps its whole length as the name, and when no card matches, 0 is returned.
            MetaCard card = Profile.Cards(friendlyID.StartsWith("commodity") ? "commodity" : "creep").FirstOrDefault(c => c.FID == friendlyID || c.FID.StartsWith(name + "_"));
            return card == null ? 0 : friendlyID.StartsWith("commodity") ? card.Value : (long)card.VS;
        }

        /// <summary>Runs frames until the gacha screen shows the chest's draw; gives each card's amount before the draw.</summary>
        private (string fid, long amount, long before)[] Drawn(System.Func<string, long> before)
        {
            // The wait needs both the screen name and a ChestViewerUI, so the rewards are read
            // only once the draw is present.
            Assert.True(BootTests.Pump(() => ui.currentScreen == "GachaScreenUI" && Object.FindObjectOfType<ChestViewerUI>() != null), "the gacha screen is shown");
            // Each reward has the form "fid:amount", and one with no colon counts as a single
            // item. The callers take their before values ahead of pressing the chest, because by
            // now the profile already holds the rewards.
            return Profile.VeryRawRewards.FriendlyIDs.Select(r => r.Split(':'))
                .Select(r => (r[0], r.Length > 1 ? long.Parse(r[1]) : 1, before(r[0]))).ToArray();
        }

        /// <summary>Closes the gacha screen as its ceremony's end does; runs frames until the screen before it is back.</summary>
        private void Dismiss(string backTo)
        {
            // Passing null ends the screen the same way its ceremony's end does.
            Object.FindObjectOfType<GachaScreenUI>().DismissGacha(null);
            Assert.True(FrontendTests.ShownAlone(ui, backTo), backTo + " is back");
        }

        [Fact]
        public void WonChestUnlocksOnItsTimerOpensIntoTheProfileAndLeavesItsSlotEmpty()
        {
            // Single fails unless exactly one slot holds this chest. Its index is kept so the slot
            // can be found again in the StartupUI after the gacha screen closes.
            RegularChestController slot = Object.FindObjectOfType<StartupUI>().RegularChests.Single(c => c.Chest != null && c.Chest.FID == "chestArena0Wood_0");
            int slotIndex = System.Array.IndexOf(Object.FindObjectOfType<StartupUI>().RegularChests, slot);
            MetaID chest = slot.Chest.IID;
            Assert.Equal(ChestController.ChestState.Locked, slot.State);

            slot.OnPressed();
            var popup = (ChestPopupController)PopupManager.Instance.CurrentPopup;
            popup.OnBeginUnlockPressed();
            Assert.True(BootTests.Pump(() => slot.State == ChestController.ChestState.Unlocking), "the chest is unlocking");
            Assert.Null(PopupManager.Instance.CurrentPopup);

            // Pulling before the unlock finishes is refused: the error names the chest, and the
            // chest card stays in the profile.
            bool? error = null;
            Profile.RequestPullRegularGacha(chest, false, false, e => error = e);
            Assert.True(BootTests.Pump(() => error.HasValue), "the early pull is answered");
            Assert.Equal("chestLocked=" + chest, MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
            Assert.NotNull(Profile.Card("chest", chest));

            // A limit of 15 is passed to Pump because the unlock waits on the chest's timer.
            Assert.True(BootTests.Pump(() => slot.State == ChestController.ChestState.Unlocked, 15), "the chest unlocks on its timer");
            // Keys are each troop's base name plus "_0", so "creepGoblinSwarm_3" is keyed as
            // "creepGoblinSwarm_0", matching the level-0 IDs the draw reports.
            var before = Profile.Cards("creep").ToDictionary(c => c.FID.Substring(0, c.FID.LastIndexOf('_')) + "_0", c => (long)c.VS);
            long gold = Profile.Gold();
            slot.OnPressed();
            var drawn = Drawn(fid => fid == "commodityGold" ? gold : before.TryGetValue(fid, out long held) ? held : 0);
            // The wooden chest yields three troop copies in all, across however many troops are
            // drawn.
            Assert.Equal(3, drawn.Where(d => d.fid.StartsWith("creep")).Sum(d => d.amount));
            Assert.All(drawn, d => Assert.Equal(d.before + d.amount, Held(d.fid)));
            Assert.Null(Profile.Card("chest", chest));

            Dismiss(UIManager.HomeScreenName);
            Assert.Equal(ChestController.ChestState.Empty, Object.FindObjectOfType<StartupUI>().RegularChests[slotIndex].State);
        }

        [Fact]
        public void FreeChestOpensOnceThenShowsItsTimer()
        {
            FreeChestController free = Object.FindObjectOfType<StartupUI>().FreeChest;
            Assert.Equal(ChestController.ChestState.Unlocked, free.State);
            long gold = Profile.Gold();
            free.OnPressed();
            // The before values are 0 because only the draw's length is checked here.
            Assert.True(Drawn(fid => 0).Length > 0);
            Assert.True(Profile.Gold() > gold, "the free chest's gold is added");

            Dismiss(UIManager.HomeScreenName);
            free = Object.FindObjectOfType<StartupUI>().FreeChest;
            Assert.Equal(ChestController.ChestState.Locked, free.State);
            // The timer shows 3h 59m right after opening, so the free chest waits about four
            // hours.
            Assert.Equal("3h 59m", free.Constraints.text);
            gold = Profile.Gold();
            free.OnPressed();
            // Pump is expected to time out within its limit of 1, meaning the screen never leaves
            // home.
            Assert.False(BootTests.Pump(() => ui.currentScreen != UIManager.HomeScreenName, 1), "the waiting free chest does not open");
            Assert.Equal(gold, Profile.Gold());
        }

        [Fact]
        public void StoreChestIsBoughtForGemsAndOpensAtOnce()
        {
            GameObject.Find("Navbar").transform.Find("Shop").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(BootTests.Pump(() => ui.currentScreen == "Store UI" && Object.FindObjectOfType<ItemRenderer>() != null), "the store is shown");
            // The chest is the one store item with a ChestValueText, and Single fails if there are
            // none or several.
            ItemRenderer chestItem = Object.FindObjectsOfType<ItemRenderer>().Single(i => i.ChestValueText != null);
            long gems = Profile.Gems();

            // The item is bought, its popup is confirmed and then closed before the draw is read.
            chestItem.ItemPurchased();
            var popup = (ChestPurchasePopup)PopupManager.Instance.CurrentPopup;
            popup.OnButtonPressed();
            popup.CloseButtonPressed();
            var drawn = Drawn(fid => 0);
            // The store chest costs 80 gems.
            Assert.Equal(gems - 80, Profile.Gems());
            Assert.Contains(drawn, d => d.fid == "creepSmartBomb_0" || d.fid == "creepGoblinSwarm_0");
            Dismiss("Store UI");

            // Popups left open by the store are closed before returning home through the navbar.
            PopupManager.Instance.CloseAllPopups();
            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(BootTests.Pump(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen()), "home again");
        }
    }
}
