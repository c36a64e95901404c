/*
 * Exercises the events screen's daily quests in the running game. It refreshes the day's quests
 * and forces one gold- or gem-paying quest to its target. It then opens the quests tab, claims
 * that quest through its on-screen item and checks the profile gained the reward. Next it swaps
 * another listed quest through its refresh button and confirmation popup, checking that the swap
 * cost was taken and that the new quest was not held before. Quest items are found by quest UID
 * and their buttons by child name, and the test ends back on the home screen.
 */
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
            // Items without a quest are skipped, and Single throws unless exactly one item shows
            // this UID.
            return Object.FindObjectsOfType<DailyQuestItem>().Single(item => item.currentQuest != null && item.currentQuest.UID == uid);
        }

        private static void Press(Component owner, string button)
        {
            owner.transform.Find(button).GetComponent<Button>().onClick.Invoke();
        }

        [Fact]
        public void FinishedQuestIsClaimedForItsRewardAndAnotherIsReplacedForGems()
        {
            // the day's quests afresh (three of data/Backend.json's four, drawn; the first is the quest chest's), one of
            // the others paying gold or gems finished (the quest panel's debug options)
            QuestManager.Instance.refreshQuests();
            LadderTests.Answered();
            Quest[] listed = QuestManager.Instance.getQuests().Skip(1).ToArray();
            Quest finished = listed.First(q => q.Reward.StartsWith("commodity"));
            QuestManager.Instance.forceUpdateQuest(finished.UID, finished.TargetAmount, false, false, 1);
            Assert.True(BootTests.Pump(() => QuestManager.Instance.findQuest(finished.UID).Progress == finished.TargetAmount), "the quest is finished");
            ui.OpenFromNavbar("SocialTabs/EventsUI");
            Assert.True(FrontendTests.ShownAlone(ui, "SocialTabs/EventsUI"), "the events screen is shown");
            Object.FindObjectOfType<EventsUI>().OnTabSelected(EventsUI.QUESTS_TAB_IX);
            long gems = Profile.Gems(), gold = Profile.Gold();

            Press(Item(finished.UID), "claimButton");
            Assert.True(BootTests.Pump(() => QuestManager.Instance.findQuest(finished.UID).Claimed), "the quest is claimed");
            // A reward reads as kind and amount joined by a colon: "commodityGem:20" must raise
            // gems by 20 and leave gold alone, while any other commodity reward must raise gold
            // instead.
            int reward = int.Parse(finished.Reward.Split(':')[1]);
            Assert.Equal(finished.Reward.StartsWith("commodityGem") ? (gems + reward, gold) : (gems, gold + reward), (Profile.Gems(), Profile.Gold()));
            // Gems are read again here so the swap cost is measured from the balance after the
            // claim.
            gems = Profile.Gems();

            // Another is replaced for the swap's gems by the one not drawn.
            string[] held = QuestManager.Instance.getQuests().Select(q => q.UID).ToArray();
            DailyQuestItem other = Item(listed.First(q => q != finished).UID);
            // The UID is captured before the press because the item's current quest changes once
            // it is replaced.
            string replaced = other.currentQuest.UID;
            Press(other, "refreshButton");
            Press((QuestRefreshPopup)PopupManager.Instance.CurrentPopup, "acceptButton");
            Assert.True(BootTests.Pump(() => QuestManager.Instance.findQuest(replaced) == null), "the quest is replaced");
            Assert.Equal(gems - QuestManager.Instance.getQuestSwapCost(), Profile.Gems());
            // Ends the exit animation at once; the check after it expects the item to show the
            // replacement quest.
            other.ExitAnimationFinished();
            Assert.DoesNotContain(other.currentQuest.UID, held);

            ui.OpenFromNavbar(UIManager.HomeScreenName);
            Assert.True(BootTests.Pump(() => ui.currentScreen == UIManager.HomeScreenName && !ui.isLoadingScreen()), "home again");
        }
    }
}
