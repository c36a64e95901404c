/*
 * Drives one daily quest row in a Unity UI. initialise stores a Quest and calls refresh, which
 * either animates the bar and particle marker from the last drawn progress in a coroutine or goes
 * straight to refreshData, which writes text, fill, animator bools and reward visuals. The claim
 * buttons route to QuestManager, or to local progress updates for fake quests. During a swap,
 * overideUpdatedData makes refresh a no-op until ExitAnimationFinished clears it and redraws.
 * previousProgress is state shared by refresh, showProgress and refreshData.
 */
#pragma warning disable 0169, 0649

using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyQuestItem : MonoBehaviour
{
    [SerializeField] private Button button;
    [SerializeField] private Button claimButton;
    [SerializeField] private TextMeshProUGUI questTitle;
    [SerializeField] private TextMeshProUGUI subTitle;
    [SerializeField] private ProgressBar progressBar;
    [SerializeField] private ParticleSystem progressParticles;
    [SerializeField] private Button refreshButton;

    [SerializeField] private Animator animator;
    [SerializeField] private string normalTrigger = "Normal";
    [SerializeField] private string completedTrigger = "Completed";
    [SerializeField] private string claimedTrigger = "Claimed";

    [SerializeField] private Sprite coinSprite;
    [SerializeField] private Sprite gemSprite;
    [SerializeField] private Sprite questChestEmpty;
    [SerializeField] private SpriteAtlasMap cardSprites;
    [SerializeField] private ParticleSystem collectParticle;

    [SerializeField] private DailyQuestItemRewards questRandomReward;
    [SerializeField] private DailyQuestItemRewards questPointReward;

    private Quest quest;
    /// <summary>
    /// Last progress value drawn; refresh animates only when quest.Progress has risen above it.
    /// </summary>
    private float previousProgress = -1f;
    [SerializeField] private float progressTime = 0.5f;
    private QuestRefreshPopup questRefreshPopup;
    private bool swapQuest;
    private bool isQuestChest;
    private bool isShieldChest;

    /// <summary>
    /// While true, refresh returns early, so the old quest stays on screen during a swap until
    /// ExitAnimationFinished redraws.
    /// </summary>
    private bool overideUpdatedData;

    private void Awake()
    {
        if (button != null)
        {
            // Both the row button and claimButton lead to the same claim handler.
            button.onClick.AddListener(onClaimPressed);
        }

        if (claimButton != null)
        {
            claimButton.onClick.AddListener(onClaimPressed);
        }

        if (refreshButton != null)
        {
            refreshButton.onClick.AddListener(onRefresh);
        }

        if (progressParticles != null)
        {
            progressParticles.gameObject.SetActive(false);
        }
    }

    private void Reset()
    {
        // Runs the same auto-fill when the component is first added or reset in the editor.
        OnValidate();
    }

    private void OnValidate()
    {
        // Only empty references are filled from this GameObject, so inspector assignments are
        // kept.
        if (button == null)
        {
            button = GetComponent<Button>();
        }

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
    }

    private void OnDestroy()
    {
        if (button != null)
        {
            button.onClick.RemoveAllListeners();
        }
    }

    public DailyQuestItemRewards getRandomReward()
    {
        return questRandomReward;
    }

    public DailyQuestItemRewards getQuestReward()
    {
        return questPointReward;
    }

    public void initialise(Quest quest, bool shieldChest = false, bool questChest = false)
    {
        this.quest = quest;
        // Setting this to the current progress means the first refresh draws directly instead of
        // animating up from zero.
        previousProgress = quest.Progress;
        isShieldChest = shieldChest;
        isQuestChest = questChest;
        refresh();
    }

    public ProgressBar getProgressBar()
    {
        return this.progressBar;
    }

    public void refresh()
    {
        // Nothing is drawn for an inactive row, a row with no quest, or a row mid-swap.
        if (quest == null || !gameObject.activeSelf || overideUpdatedData)
        {
            return;
        }

        if (isShieldChest)
        {
            QuestManager.Instance.updateShieldQuestData();
        }

        // For example, Progress 3 and TargetAmount 5 give 0.6.
        float percentage = (float) quest.Progress / (float) quest.TargetAmount;

        if (progressParticles != null && previousProgress < quest.Progress)
        {
            // Any running fill animation is stopped so two coroutines don't drive the bar at once.
            StopAllCoroutines();
            StartCoroutine(showProgress(percentage));
        }
        else
        {
            refreshData(percentage);
        }
    }

    private IEnumerator showProgress(float percentage)
    {
        if (progressBar != null)
        {
            if (progressParticles != null)
            {
                float t = 0f;

                // previousProgress is a float, so this is float division: 2 of 5 gives 0.4, and
                // the bar then lerps from 0.4 to 0.6 over progressTime.
                float prevPercentage = previousProgress / quest.TargetAmount;

                progressParticles.gameObject.SetActive(true);

                RectTransform particleRect = progressParticles.GetComponent<RectTransform>();

                while (t < progressTime)
                {
                    float progress = Mathf.Lerp(prevPercentage, percentage, t / progressTime);
                    // The marker's x position follows the fill: width times progress from the left
                    // anchor.
                    particleRect.anchoredPosition = Vector2.right * (particleRect.rect.width * progress);
                    progressBar.SetFill(progress);
                    t += Time.deltaTime;
                    yield return null;
                }
                // Waits one more frame before the particles are hidden.
                yield return null;
            }

            progressParticles.gameObject.SetActive(false);
        }

        // refreshData then updates previousProgress, so a later refresh with no new progress does
        // not animate again.
        refreshData(percentage);
    }

    private void refreshData(float percentage)
    {
        bool complete = percentage >= 1f;
        previousProgress = quest.Progress;

        if (refreshButton != null)
        {
            refreshButton.interactable = quest.isSwappable();
        }

        if (progressBar != null)
        {
            progressBar.SetFill(percentage);
            progressBar.valueText.SetText(LocalisationManager.Instance.FormatIntToString(quest.Progress, false) + "/" + LocalisationManager.Instance.FormatIntToString(quest.TargetAmount, false));
        }

        if (questTitle != null)
        {
            questTitle.text = quest.Title;
        }

        if (subTitle != null)
        {
            subTitle.text = quest.SubTitle;
        }

        //Update button states with triggers
        if (animator != null)
        {
            // Exactly one of the three bools is true: Claimed, else Completed when the fill
            // reached 1, else Normal.
            animator.SetBool(claimedTrigger, quest.Claimed);
            animator.SetBool(completedTrigger, !quest.Claimed &&  complete);
            animator.SetBool(normalTrigger, !quest.Claimed && !complete);
        }

        if (questRandomReward != null)
        {
            int rewardAmount = quest.getRewardAmount();
            // The amount is marked active only when it is positive and not yet claimed.
            questRandomReward.setRewardAmount(rewardAmount, rewardAmount > 0 && !quest.Claimed);

            //Update reward image
            if (isQuestChest && quest.Claimed)
            {
                questRandomReward.setRewardImage(string.Empty, questChestEmpty);
            }
            else if (quest.RewardType == "chest")
            {
                questRandomReward.setRewardImage(quest.RewardImage, null);
            }
            else if (quest.RewardType == "gem" || quest.RewardType == "gold")
            {
                questRandomReward.setRewardImage(string.Empty, quest.RewardType == "gem" ? gemSprite : coinSprite);
            }
            else if (cardSprites != null)
            {
                questRandomReward.setRewardImage(string.Empty, cardSprites.GetSpriteByName(quest.RewardImage));
            }

            questRandomReward.setCompleted(quest.Claimed);

            //Animate chest when complete is true
            Animator internalRewardAnimator = questRandomReward.getRewardTransform().GetComponent<Animator>();

            if (internalRewardAnimator != null)
            {
                // The reward animator is switched off once claimed; until then readyToOpen follows
                // completion.
                internalRewardAnimator.enabled = !quest.Claimed;
                internalRewardAnimator.SetBool("readyToOpen", complete);
            }
        }

        if (questPointReward != null)
        {
            questPointReward.setCompleted(quest.Claimed);
            // The point reward always shows an amount of 1, active until the quest is claimed.
            questPointReward.setRewardAmount(1, !quest.Claimed);
        }
    }

    public void moveToBottom()
    {
        int siblingIndex = transform.GetSiblingIndex();
        // Exit is triggered only when the row is not already the parent's last child.
        if (transform.parent.childCount - 1 != siblingIndex)
        {
           animator.SetTrigger("Exit");
        }
    }

    /// <summary>
    /// Moves the row last unless a swap is running, plays Enter, and redraws any refresh that was
    /// held back by overideUpdatedData.
    /// </summary>
    public void ExitAnimationFinished()
    {
        if (!swapQuest)
        {
            transform.SetAsLastSibling();
        }

        swapQuest = false;
        animator.SetTrigger("Enter");

        if (overideUpdatedData)
        {
            overideUpdatedData = false;
            refresh();
        }
    }

    public Quest currentQuest
    {
        get
        {
            return quest;
        }
    }

    private void onRefresh()
    {
        // Only one refresh popup per row at a time; onPopupResult clears the reference.
        if (questRefreshPopup == null)
        {
            questRefreshPopup = QuestRefreshPopup.Create(onPopupResult);
            PopupManager.LaunchPopup(questRefreshPopup, false);
        }
    }

    public void OnClaimSuccess()
    {
        if (collectParticle != null)
        {
            collectParticle.gameObject.SetActive(true);
            // Stopping and clearing before Play restarts the burst from the start even if it was
            // still playing.
            collectParticle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            collectParticle.Play(true);
        }
        Fabric.EventManager.Instance.PostEvent("ui_quests_questComplete");
    }

    private void onClaimPressed()
    {
        if (!quest.Claimed)
        {
            // Fake quests are completed and claimed locally instead of through QuestManager.
            if (quest.fakeQuest)
            {
                claimProgress();
                return;
            }

            if (isShieldChest)
            {
                QuestManager.Instance.claimShieldChest(quest);
            }
            else
            {
                QuestManager.Instance.claimQuest(quest);
            }
        }
    }

    private void onPopupResult(bool swap, bool paid)
    {
        // Remembered so ExitAnimationFinished leaves a swapped row in place rather than moving it
        // to the bottom.
        swapQuest = swap;
        if (swap)
        {
            if (quest.fakeQuest)
            {
                resetProgress();
            }
            else
            {
                // Set before the request so refresh calls made while waiting are ignored, and set
                // again in the callback.
                overideUpdatedData = true;
                // Keeps the UID from before the request for the currency-spent event.
                string previousUID = quest.UID;
                QuestManager.Instance.refreshQuest(quest.UID, () =>
                {
                    animator.SetTrigger("Exit");
                    Fabric.EventManager.Instance.PostEvent("ui_quests_newQuestBanner");

                    if(GlobalMenuController.Instance != null)
                    {
                        GlobalMenuController.Instance.UpdateBackendControlledData();
                    }
                    overideUpdatedData = true;
                    // The replacement is always reported; the extra currency event is sent only
                    // when the swap was paid.
                    Analytics.Instance.Send(AnalyticsEvents.QuestEvent.DailyQuestReplaced(paid, quest), null);

                    if (paid)
                    {
                        Analytics.Instance.Send(AnalyticsEvents.Standard.CurrencySpent(
                            previousUID,
                            0,
                            QuestManager.Instance.getQuestSwapCost(),
                            0,
                            "daily_quest_replaced"
                            ), null);
                    }
                });
            }
        }

        // Cleared for every result, so the refresh button can open a new popup.
        questRefreshPopup = null;
    }

    public void incrementProgress()
    {
        // Stops at the target, so repeated calls never push progress past it.
        if (quest.Progress < quest.TargetAmount)
        {
            quest.updateProgress(quest.Progress + 1, isShieldChest, quest.getSlotIndex(), false);
        }
    }

    public void decrementProgress()
    {
        // Stops at zero, so progress never goes negative.
        if (quest.Progress > 0)
        {
            quest.updateProgress(quest.Progress - 1, isShieldChest, quest.getSlotIndex(), false);
        }
    }

    public void completeProgress()
    {
        // Skips the update when progress already equals the target.
        if (quest.Progress != quest.TargetAmount)
        {
            quest.updateProgress(quest.TargetAmount, isShieldChest, quest.getSlotIndex(), false);
        }
    }

    public void resetProgress()
    {
        quest.updateProgress(0, isShieldChest, quest.getSlotIndex(), false);
    }

    /// <summary>
    /// Completes and claims the quest as if the player had manually completed the quest and claimed the reward.
    /// </summary>
    public void claimProgress()
    {
        if (!quest.Claimed)
        {
            // Unlike the other helpers, this passes true as the last argument and does nothing
            // once the quest is claimed.
            quest.updateProgress(quest.TargetAmount, isShieldChest, quest.getSlotIndex(), true);
        }
    }
}
