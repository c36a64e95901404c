/*
 * Shows the first quest from QuestManager each time the object is enabled. This covers the bar
 * ratio, the counts text, how many are left, the claimed state, the chest sprite and its
 * animation, and the particles. These values are refreshed only in OnEnable and are not updated
 * while the object stays active. Update, by contrast, rewrites the refresh countdown label every
 * frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestEntry: MonoBehaviour
{
    [SerializeField]
    ChestAttachPoint attachPoint;
    [SerializeField]
    Slider progressBar;
    [SerializeField]
    TMP_Text progressText;
    [SerializeField]
    TMP_Text headerTimeLable;
    [SerializeField]
    TMP_Text completeQuestsLabel;
    [SerializeField]
    TMP_Text timerLabel;
    [SerializeField]
    GameObject completedText;
    [SerializeField]
    string RefreshKey = string.Empty;
    [SerializeField]
    string completeQuestsKey = string.Empty;
    [SerializeField]
    Sprite AvailableSprite;
    [SerializeField]
    Sprite UnavailableSprite;
    [SerializeField]
    GameObject particles;

    void OnEnable()
    {
        Quest quest = MonoSingletonAuto<QuestManager>.Instance.getQuest(0);
        if(quest != null)
        {
            // The progress ratio is computed as floats, so 3 of 5 gives 0.6. A TargetAmount of 0
            // yields infinity or NaN rather than an exception.
            progressBar.value = (float)quest.Progress / (float)quest.TargetAmount;
            progressText.SetText(LocalisationManager.Instance.FormatIntToString(quest.Progress) + "/" + LocalisationManager.Instance.FormatIntToString(quest.TargetAmount));
            // The remaining count is passed as the key's argument, so 3 of 5 gives 2.
            completeQuestsLabel.text = LocalisationManager.Instance.LookupString(completeQuestsKey, quest.TargetAmount - quest.Progress);
            progressBar.gameObject.SetActive(!quest.Claimed);
            // The "complete quests" label shows only while the quest is unclaimed and its target
            // is not yet reached.
            completeQuestsLabel.gameObject.SetActive(!quest.Claimed && quest.Progress < quest.TargetAmount);
            completedText.SetActive(quest.Claimed);
            if (attachPoint != null)
            {
                Image chestImage = attachPoint.GetComponentInChildren<Image>();
                if(chestImage != null)
                {
                    chestImage.sprite = quest.Claimed ? UnavailableSprite : AvailableSprite;
                }
                Animator animator = attachPoint.GetComponentInChildren<Animator>();
                // Animator parameters are set only when an Animator is found and has been
                // initialised.
                if(animator != null && animator.isInitialized)
                {
                    // readyToOpen is true once progress reaches the target and the reward is still
                    // unclaimed.
                    animator.SetBool("readyToOpen", !quest.Claimed && (quest.Progress >= quest.TargetAmount));
                }
            }
            if(particles != null)
            {
                particles.SetActive(!quest.Claimed);
            }
        }
    }

    void Update()
    {
        if(timerLabel != null)
        {
            // Each frame, the remaining refresh time is formatted as a single time unit and
            // inserted into the RefreshKey string.
            timerLabel.text = LocalisationManager.Instance.LookupString(RefreshKey, LocalisationManager.Instance.MakeTimeSingular(MonoSingletonAuto<QuestManager>.Instance.getRemaningRefreshTime()));
        }
    }
}
