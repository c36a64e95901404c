using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zeus.UI;
using UIManager = Zeus.UI.UIManager;

namespace Game.Tests
{
    /// <summary>The events screen's daily quests, as the Player opens them: a finished quest is claimed, another replaced.</summary>
    [Collection("Game")]
    public class QuestTests
    {
        private readonly UIManager ui;

        public QuestTests(BootFixture boot)
        {
            ui = FrontendTests.AtHome(boot);
        }

        private static ProfileManager Profile => MonoSingletonAuto<ProfileManager>.Instance;

        private static DailyQuestItem Item(string uid)
        {
            return Object.FindObjectsOfType<DailyQuestItem>().Single(item => item.currentQuest != null && item.currentQuest.UID == uid);
        }

        private static void Press(Component owner, string button)
        {
            owner.transform.Find(button).GetComponent<Button>().onClick.Invoke();
        }

        [Fact]
        public void FinishedQuestIsClaimedForItsRewardAndAnotherIsReplacedForGems()
        {
            // the day's quests afresh, the deploy quest finished (the quest panel's debug options)
            QuestManager.Instance.refreshQuests();
            Assert.True(BootTests.Pump(() => QuestManager.Instance.findQuest("questDeployTroops") != null), "the quests are fetched");
            QuestManager.Instance.forceUpdateQuest("questDeployTroops", 20, false, false, 1);
            Assert.True(BootTests.Pump(() => QuestManager.Instance.findQuest("questDeployTroops").Progress == 20), "the quest is finished");
            ui.OpenFromNavbar("SocialTabs/EventsUI");
            Assert.True(FrontendTests.ShownAlone(ui, "SocialTabs/EventsUI"), "the events screen is shown");
            Object.FindObjectOfType<EventsUI>().OnTabSelected(EventsUI.QUESTS_TAB_IX);
            long gems = Profile.Gems();

            Press(Item("questDeployTroops"), "claimButton");
            Assert.True(BootTests.Pump(() => QuestManager.Instance.findQuest("questDeployTroops").Claimed), "the quest is claimed");
            Assert.Equal(gems + 5, Profile.Gems());

            // Another is replaced for the swap's gems.
            DailyQuestItem towers = Item("questDestroyTowers");
            Press(towers, "refreshButton");
            Press((QuestRefreshPopup)PopupManager.Instance.CurrentPopup, "acceptButton");
            Assert.True(BootTests.Pump(() => QuestManager.Instance.findQuest("questDestroyTowers") == null), "the quest is replaced");
            Assert.Equal(gems + 5 - QuestManager.Instance.getQuestSwapCost(), Profile.Gems());
            towers.ExitAnimationFinished();
            Assert.Equal("questPlayGames", towers.currentQuest.UID);

            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(BootTests.Pump(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen()), "home again");
        }
    }
}
