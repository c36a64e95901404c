/*
 * Serializable set of UI references for one daily quest reward slot, so the owning component can
 * set the amount label, the completed tick and the reward graphic through these methods.
 */
using System;
using UnityEngine;
using TMPro;

[Serializable]
public class DailyQuestItemRewards
{
    [SerializeField] private ChestAttachPoint rewardImage;
    [SerializeField] private TextMeshProUGUI rewardAmount;
    [SerializeField] private GameObject completedTick;
    
    public Transform getRewardTransform()
    {
        return rewardImage.transform;
    }
    
    /// <summary>
    /// Sets the reward amount text
    /// </summary>
    /// <param name="value"></param>
    public void setRewardAmount(int value, bool active)
    {
        // With no label assigned nothing happens; otherwise the value is formatted through
        // LocalisationManager and the label is shown only when active is true.
        if (rewardAmount != null)
        {
            int reward = value;
            rewardAmount.SetText(LocalisationManager.Instance.FormatIntToString(reward));
            rewardAmount.gameObject.SetActive(active);
        }
    }

    public void setCompleted(bool value)
    {
        if (completedTick != null)
        {
            completedTick.SetActive(value);
        }
    }

    public void setRewardImage(string rewardChest, Sprite sprite = null)
    {
        if (rewardImage != null)
        {
            UnityEngine.UI.Image rewardChestImg = rewardImage.GetComponentInChildren<UnityEngine.UI.Image>();
            // The previous chest is cleared in both branches. A given sprite is shown on the child
            // Image; without one, that Image is disabled and the named chest is attached instead.
            rewardImage.ClearChestOnly();
            rewardChestImg.enabled = sprite != null;
            if (sprite == null)
            {
                rewardImage.AttachChest(rewardChest);
            }
            else
            {
                rewardChestImg.sprite = sprite;
            }
        }
    }
}
