/*
 * Shows a quest's reward on a button and jumps to the events screen when pressed. SetData chooses
 * the reward amount's visibility and the reward icon from the quest's RewardType string. OnPressed
 * opens the events screen and selects one of its tabs once the screen exists.
 */
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;

public class QuestCompleteButton: MonoBehaviour
{
    [SerializeField]
    DailyQuestItemRewards questRandomReward;
    [SerializeField]
    private Sprite coinSprite;
    [SerializeField]
    private Sprite gemSprite;
    [SerializeField]
    private Sprite shieldChest;
    [SerializeField]
    private SpriteAtlasMap cardSprites;
    [SerializeField]
    private GameObject coinBackground;

    public void OnPressed()
    {
        var uiManager = FindObjectOfType<UIManager>();
        // The callback runs after the screen has been shown, so EventsUI can be found at that
        // point; it selects tab index 3.
        uiManager.ShowNewScreen("SocialTabs/EventsUI", (screenBase) =>
        {
            var eventsUI = FindObjectOfType<EventsUI>();
            eventsUI.OnTabSelected(3);
        });
    }

    public void SetData(Quest quest)
    {
        if (questRandomReward != null)
        {
            int rewardAmount = quest.getRewardAmount();
            // The amount is flagged visible only when it is positive and unclaimed: 50 unclaimed
            // passes true, while 0, or a claimed quest, passes false.
            questRandomReward.setRewardAmount(rewardAmount, rewardAmount > 0 && !quest.Claimed);
            coinBackground.SetActive(quest.RewardType == "gold");
            // Only "chest" passes the RewardImage name with no sprite; the other branches pass an
            // empty name and a sprite. Any other type is treated as a card and looked up in the
            // atlas by RewardImage, and nothing is set when cardSprites is unassigned.
            if (quest.RewardType == "chest")
            {
                questRandomReward.setRewardImage(quest.RewardImage, null);
            }
            else if (quest.RewardType == "shieldChest")
            {
                questRandomReward.setRewardImage(string.Empty, shieldChest);
            }
            else if (quest.RewardType == "gem" || quest.RewardType == "gold")
            {
                questRandomReward.setRewardImage(string.Empty, (quest.RewardType == "gem") ? gemSprite : coinSprite);
            }
            else if (cardSprites != null)
            {
                questRandomReward.setRewardImage(string.Empty, cardSprites.GetSpriteByName(quest.RewardImage));
            }
        }
    }
}
