/*
 * Shows one achievement chain of up to three stages as a row of medals, with the details of the
 * first visible stage that is not yet complete, and runs the collect flow for that stage. Setup
 * fills the medals and passes the current stage to SetValuesFromAchievement, which calls SetReward
 * to parse the reward. Pressing collect (RegisterAchievment) records the currency balance, asks
 * the server to validate the unlock, and then plays a medal animation. FinishAward must follow it:
 * it returns the moved medal, runs the currency fly-in and calls Setup again to show the next
 * stage. stepID, oldparent, rewardTotal, rewardType and cachedCurrTotal carry state between these
 * steps.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using TMPro;
using Zeus.Views;

public class AchievementEntityController : MonoBehaviour
{
    private enum RewardType
    {
        CurrencySoft,
        CurrencyHard,
        Other
    }

    [SerializeField]
    TextMeshProUGUI AchievementName;
    [SerializeField]
    TextMeshProUGUI AchievementDescription;
    [SerializeField]
    TextMeshProUGUI RewardNumber;
    [SerializeField]
    Image RewardImage;
    [SerializeField]
    Image ProgressBar;
    [SerializeField]
    GameObject[] MedalIcons;
    [SerializeField]
    Sprite[] MedalImages;
    [SerializeField]
    GameObject CollectButton;
    [SerializeField]
    TextMeshProUGUI ProgressNumber;
    [SerializeField]
    TextMeshProUGUI CollectText;
    [SerializeField]
    GameObject RewardPanel;
    [SerializeField]
    private Sprite GoldImage;
    [SerializeField]
    private Sprite GemImage;
    [SerializeField]
    AnimatedCoin AnimatedCoin;
    [SerializeField]
    AnimatedCoin AnimatedGem;
    [SerializeField]
    GameObject CollectedLabel;

    /// <summary>
    /// Amount parsed from the reward card. It keeps its previous value (100 at start) if the card's
    /// amount does not parse, and a value under 4 shortens the ceremony to half a second.
    /// </summary>
    private int rewardTotal = 100;
    private RewardType rewardType = RewardType.CurrencySoft;
    /// <summary>
    /// Gold or gem balance read just before the server unlock. It is the starting value of the
    /// currency stream and is sent with the analytics event.
    /// </summary>
    private long cachedCurrTotal;
    /// <summary>
    /// Index within chain.Stages of the stage being shown; it is set only when Setup finds a
    /// visible incomplete stage.
    /// </summary>
    private int stepID;
    /// <summary>
    /// Number of medal slots in the row. Chains with fewer stages are right-aligned in it, shifted
    /// by ACHIEVEMENTS_PER_STAGE minus Stages.Length.
    /// </summary>
    private const int ACHIEVEMENTS_PER_STAGE = 3;

    private Animator animator;
    AchievementObject currentAchievement;
    AchievementChain chain;

    private AchievementPopupController parentPopup;
    private Transform oldparent;

    /// <summary>
    /// Resets state for a chain, and runs again after each collect to refresh the row.
    /// category.Stages must hold at least one ID, because the all-complete branch reads its last
    /// entry.
    /// </summary>
    public void Setup(AchievementChain category, AchievementPopupController parent = null)
    {
        oldparent = null;
        parentPopup = parent;

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        // The animator stays off until a collect succeeds, so the medal triggers only play then.
        animator.enabled = false;

        chain = category;
        currentAchievement = null;

        // populate medals, there are always 3.
        for (int x = 0; x < ACHIEVEMENTS_PER_STAGE; ++x)
        {
            if (x < category.Stages.Length)
            {
                var ach = AchievementManager.Instance.GetAchievementObjectForID(category.Stages[x]);

                if (ach.Complete)
                {
                    // A completed stage activates the first child of its medal. With 2 stages,
                    // stage 0 maps to MedalIcons[1] and stage 1 to MedalIcons[2].
                    MedalIcons[x + (ACHIEVEMENTS_PER_STAGE - category.Stages.Length)].transform.GetChild(0).gameObject.SetActive(true);
                }
                else if (ach.Visible && currentAchievement == null)
                {
                    // Only the first visible incomplete stage in order becomes current; the null
                    // check skips any later ones.
                    currentAchievement = ach;
                    stepID = x;
                }
            }
            else if (x < MedalIcons.Length)
            {
                // Slots past the chain's length hide icons from the left. With 2 stages, x = 2
                // hides MedalIcons[0].
                MedalIcons[(ACHIEVEMENTS_PER_STAGE - 1) - x].SetActive(false);
            }
        }

        // setup curent achievement details
        if (currentAchievement != null)
        {
            SetValuesFromAchievement();
        }
        else
        {
            // Reached when every stage is complete or none is visible: the last stage's text is
            // shown, and the collected label replaces the progress bar, reward and collect button.
            currentAchievement = AchievementManager.Instance.GetAchievementObjectForID(category.Stages[category.Stages.Length - 1]);
            AchievementName.text = LocalisationManager.Instance.LookupString(currentAchievement.Template.TitleLocalisationKey);
            AchievementDescription.text = LocalisationManager.Instance.LookupString(currentAchievement.Template.DescLocalisationKey);
            RewardPanel.SetActive(false);
            ProgressBar.transform.parent.gameObject.SetActive(false);
            CollectButton.SetActive(false);
            CollectedLabel.SetActive(true);
        }
    }

    /// <summary>
    /// Refreshes the stage's progress, then fills the text, bar and reward. For example, 3 of 5
    /// shows "3/5" and a 0.6 fill.
    /// </summary>
    private void SetValuesFromAchievement()
    {
        currentAchievement.UpdateProgress();

        AchievementName.text = LocalisationManager.Instance.LookupString(currentAchievement.Template.TitleLocalisationKey);
        AchievementDescription.text = LocalisationManager.Instance.LookupString(currentAchievement.Template.DescLocalisationKey);
        ProgressNumber.text = string.Format("{0}/{1}", currentAchievement.CurrentProgress, currentAchievement.Template.MaxStages);
        ProgressBar.fillAmount = (float)currentAchievement.CurrentProgress / currentAchievement.Template.MaxStages;

        // SetReward must run before the collect text below, which reads rewardType and
        // rewardTotal.
        SetReward();
        // Once progress reaches MaxStages, the bar and reward panel give way to the collect
        // button. Its label carries the currency sprite tag and the formatted amount.
        bool collectable = currentAchievement.CurrentProgress >= currentAchievement.Template.MaxStages;
        ProgressBar.transform.parent.gameObject.SetActive(!collectable);
        CollectButton.SetActive(collectable);
        RewardPanel.SetActive(!collectable);

        if (collectable && CollectText != null)
        {
            string rewardPrefix = rewardType == RewardType.CurrencyHard ? "<sprite name=IconCurrencyHard>" : "<sprite name=IconCurrencySoft>";
            CollectText.text = rewardPrefix + " " + LocalisationManager.Instance.FormatIntToString(rewardTotal);
            CollectButton.GetComponent<Animator>().SetTrigger("Ready");
        }
    }

    private void SetMedalSprites()
    {
        int i = ACHIEVEMENTS_PER_STAGE;

        // populate medals, there are always 3.
        for (int x = chain.Stages.Length - 1; x >= 0; --x)
        {
            MedalIcons[x].transform.GetChild(0).GetComponent<Image>().sprite = MedalImages[i - 1];
            --i;
        }
    }

    /// <summary>
    /// Parses a RewardCard of the form "commodityGold:250" or "commodityGem:5". Any other shape or
    /// prefix leaves the reward text, image and type unchanged.
    /// </summary>
    private void SetReward()
    {
        string reward = currentAchievement.Template.RewardCard;
        string[] s = reward.Split(':');

        if (s.Length == 2)
        {
            if (s[0] == "commodityGold" || s[0] == "commodityGem")
            {
                int i;
                bool valid = int.TryParse(s[1], out i);

                if (valid)
                {
                    rewardTotal = i;
                    RewardNumber.text = LocalisationManager.Instance.FormatIntToString(i);
                }
                else
                {
                    // An amount that is not an int is shown as written, and rewardTotal keeps its
                    // earlier value.
                    RewardNumber.text = s[1];
                }

                RewardImage.sprite = s[0] == "commodityGold" ? GoldImage : GemImage;
                rewardType = s[0] == "commodityGold" ? RewardType.CurrencySoft : RewardType.CurrencyHard;
            }
        }
    }

    /// <summary>
    /// Collect handler. It blocks the collect button, the popup's close button and scrolling while
    /// the server validates the unlock.
    /// </summary>
    public void RegisterAchievment()
    {
        CollectButton.GetComponent<Button>().interactable = false;
        if (parentPopup != null)
        {
            parentPopup.CloseButton.interactable = false;
            parentPopup.SetScroll(false);
        }

        // The balance is captured before the award so the currency stream can count up from it.
        if (rewardType == RewardType.CurrencySoft)
        {
            cachedCurrTotal = MonoSingletonAuto<ProfileManager>.Instance.Gold();
        }
        else if (rewardType == RewardType.CurrencyHard)
        {
            cachedCurrTotal = MonoSingletonAuto<ProfileManager>.Instance.Gems();
        }

        AchievementManager.Instance.UnlockServerAchievement(currentAchievement.Template,
            () =>
            {
                // Uses the same right-aligned offset as Setup: stepID 0 in a 2-stage chain gives 1
                // and plays Silver.
                int total = this.stepID + (ACHIEVEMENTS_PER_STAGE - chain.Stages.Length);
                animator.enabled = true;

                switch (total)
                {
                    case 0:
                        // The medal is reparented under the popup for its animation. oldparent is
                        // read from MedalIcons[0] in each case, and FinishAward puts the medal
                        // back under it.
                        oldparent = MedalIcons[0].transform.parent;
                        MedalIcons[0].transform.parent = parentPopup != null ? parentPopup.transform : oldparent;
                        animator.SetTrigger("Bronze");
                        break;
                    case 1:
                        oldparent = MedalIcons[0].transform.parent;
                        MedalIcons[1].transform.parent = parentPopup != null ? parentPopup.transform : oldparent;
                        animator.SetTrigger("Silver");
                        break;
                    case 2:
                        oldparent = MedalIcons[0].transform.parent;
                        MedalIcons[2].transform.parent = parentPopup != null ? parentPopup.transform : oldparent;
                        animator.SetTrigger("Gold");
                        break;
                    default:
                        break;
                }

                MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.AchievementEvent.AchievementEarned(currentAchievement.Id, cachedCurrTotal));
            }, delegate
            {
                if (parentPopup != null)
                {
                    parentPopup.CloseButton.interactable = true;
                }
            });
    }

    /// <summary>
    /// Second half of the collect flow. It needs RegisterAchievment's success callback to have set
    /// oldparent and started the animator.
    /// </summary>
    [PublicAPI]
    public void FinishAward()
    {
        int total = stepID + (ACHIEVEMENTS_PER_STAGE - chain.Stages.Length);

        switch (total)
        {
            case 0:
                MedalIcons[0].transform.parent = oldparent;
                break;
            case 1:
                MedalIcons[1].transform.parent = oldparent;
                break;
            case 2:
                MedalIcons[2].transform.parent = oldparent;
                break;
            default:
                break;
        }

        // Setup and the input restore run only when the currency stream reports it has finished,
        // so the row switches to the next stage after the animation.
        RewardCeremony(() =>
        {
            Setup(chain, parentPopup);
            CollectButton.GetComponent<Button>().interactable = true;
            if (parentPopup != null)
            {
                parentPopup.CloseButton.interactable = true;
                parentPopup.SetScroll(true);
            }
        });
    }

    /// <summary>
    /// Streams coins or gems from the collect text to the menu's currency counter. It starts at
    /// cachedCurrTotal and adds rewardTotal over one second, or over half a second when rewardTotal
    /// is under 4.
    /// </summary>
    private void RewardCeremony(Action onAnimationCompleteDel = null)
    {
        float duration = 1.0f;

        if (rewardTotal < 4)
        {
            duration = 0.5f;
        }

        switch (rewardType)
        {
            case RewardType.CurrencySoft:

                var currencyStream = CurrencyStream.CreateStandardCurrencyStream(
                    AnimatedCoin,
                    CollectText.transform,
                    MonoSingleton<GlobalMenuController>.Instance.CoinTargetTransform,
                    cachedCurrTotal,
                    MonoSingleton<GlobalMenuController>.Instance.GoldValue);

                currencyStream.OnAnimationFinished += onAnimationCompleteDel;
                currencyStream.StartAnimation(rewardTotal, duration);
                break;

            case RewardType.CurrencyHard:
                var currencyStreamGems = CurrencyStream.CreateStandardCurrencyStream(
                    AnimatedGem,
                    CollectText.transform,
                    MonoSingleton<GlobalMenuController>.Instance.GemTargetTransform,
                    cachedCurrTotal,
                    MonoSingleton<GlobalMenuController>.Instance.GemValue);

                currencyStreamGems.OnAnimationFinished += onAnimationCompleteDel;
                currencyStreamGems.StartAnimation(rewardTotal, duration);
                break;
            // Other rewards create no stream, so the callback is not attached here.
            case RewardType.Other:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
