/*
 * Animates a season progress bar from an old to a new high score, one tier band at a time. Launch
 * loads the prefab and records both scores and tier indexes, where tier -1 means no tier reached
 * yet, and sets the bar to the old score's share of its current band. FillCardBar starts a
 * coroutine that counts the label up band by band at a single chip rate. Each time a tier is
 * crossed it fires the Animator's reveal trigger and swaps in the chest of the tier just reached.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;

[RequireComponent(typeof(Animator))]
public class SeasonProgressPopupController : AbstractPopupController
{
    const string prefabPath = "UIScreensTemp/Popup/SeasonProgressPopup";

    [SerializeField]
    ChestAttachPoint Chest;
    [SerializeField]
    TextMeshProUGUI ChestLabel;
    [SerializeField]
    TextMeshProUGUI FillLabel;
    [SerializeField]
    Image FillBar;
    [SerializeField]
    ProgressBarSpark BarSpark;

    long oldHighscore;
    long newHighscore;
    int oldTier;
    int newTier;
    ChestCardDefinition chestDef;
    Animator animator;

    public static void TriggerPopup()
    {
        if (Application.isPlaying)
        {
            var defA = SeasonsManager.Instance.definition.tiers[0];
            var defB = SeasonsManager.Instance.definition.tiers[2];
            // Launches with fixed scores and tiers.
            PopupManager.LaunchPopup(Launch(2100, 2625, 3, 4));
        }
    }

    public static SeasonProgressPopupController Launch(long oldHighscore, long newHighscore, int oldTier, int newTier)
    {
        var popup = Instantiate(Resources.Load<SeasonProgressPopupController>(prefabPath));

        popup.Instantiate(oldHighscore, newHighscore, oldTier, newTier);

        return popup;
    }

    void Instantiate(long oldHighscore, long newHighscore, int oldTier, int newTier)
    {
        this.oldHighscore = oldHighscore;
        this.newHighscore = newHighscore;
        this.oldTier = oldTier;
        this.newTier = newTier;

        // Tier -1 has no chest yet, so the attach point and label are emptied; any other index
        // shows that tier's reward chest.
        if (oldTier != -1)
        {
            var tier = SeasonsManager.Instance.definition.tiers[oldTier];
            var chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(tier.reward);
            Chest.AttachChest(chestDef);
            ChestLabel.text = LocalisationManager.Instance.LookupString(chestDef.localisedName);
        }
        else
        {
            Chest.Clear();
            ChestLabel.text = string.Empty;
        }

        animator = GetComponent<Animator>();

        // Below tier 0 the band runs from zero to the first threshold: an old score of 400 with
        // tiers[0].reqChips 1000 fills 0.4. Only -1 gives a valid index for tiers[oldTier + 1].
        if (oldTier < 0)
        {
            var nextTier = SeasonsManager.Instance.definition.tiers[oldTier + 1];
            float percentage = (float)oldHighscore / (float)nextTier.reqChips;
            FillBar.fillAmount = percentage;
            FillLabel.text = LocalisationManager.Instance.FormatIntToString(oldHighscore);
        }
        else
        {
            var currTier = SeasonsManager.Instance.definition.tiers[oldTier];
            var nextTier = SeasonsManager.Instance.definition.tiers[oldTier + 1];

            // Fill is the position within the band: with thresholds 2000 and 3000 and an old score
            // of 2100, fill is 100 / 1000 = 0.1. oldTier + 1 must still be a tier index.
            float percentage = (float)(oldHighscore - currTier.reqChips) / (float)(nextTier.reqChips - currTier.reqChips);
            FillBar.fillAmount = percentage;
            FillLabel.text = LocalisationManager.Instance.FormatIntToString(oldHighscore);
        }
    }

    public void FillCardBar()
    {
        StartCoroutine(FillCardBarRoutine());
    }

    IEnumerator FillCardBarRoutine()
    {
        float duration = 2f;

        SeasonsManager.SeasonDefinitions.Tier currTierDef = null;
        SeasonsManager.SeasonDefinitions.Tier nextTierDef = null;
        int currIndex = oldTier;

        if (oldTier < 0)
        {
            nextTierDef = SeasonsManager.Instance.definition.tiers[oldTier + 1];
            float percentage = (float)oldHighscore / (float)nextTierDef.reqChips;
        }
        else
        {
            currTierDef = SeasonsManager.Instance.definition.tiers[oldTier];
            nextTierDef = SeasonsManager.Instance.definition.tiers[oldTier + 1];
        }

        // One rate for the whole animation: the chips counted over all bands add up to
        // newHighscore - oldHighscore, so counting takes about 2 seconds in total plus a frame per
        // band.
        float chipsPerSecond = (newHighscore - oldHighscore) / duration;
        long chipValue = oldHighscore;
        // One pass per band, ending after the band above newTier is finished or once the highest
        // tier has been passed.
        while (currIndex != newTier + 1 && nextTierDef != null)
        {
            float startTime = Time.time;

            // Each pass counts only up to the next threshold, or to the new score if that comes
            // first.
            float currMax = Mathf.Min(newHighscore, nextTierDef.reqChips);

            long lowerFillAmount = 0L;
            long higherFillAmount = 0L;
            if (currTierDef != null)
                lowerFillAmount = currTierDef.reqChips;
            if (nextTierDef != null)
                higherFillAmount = nextTierDef.reqChips;
            else
                higherFillAmount = lowerFillAmount;

            //This happens on first run
            if (currIndex == -1)
            {
                //Trigger particle emission and such
                animator.SetTrigger("PlayRevealAnimation");

                // The first band from no tier ends at tier 0, so its chest is revealed as counting
                // starts.
                var chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(SeasonsManager.Instance.definition.tiers[0].reward);
                Chest.AttachChest(chestDef, true);
                ChestLabel.text = LocalisationManager.Instance.LookupString(chestDef.localisedName);
            }

            // Skipped entirely when the count has already reached currMax.
            while (chipValue < currMax)
            {
                float chips = (Time.time - startTime) * chipsPerSecond;
                // Counting restarts from the band's lower threshold or the old score, whichever is
                // higher, capped at currMax. With thresholds 2000 and 2500, old 2100 and new 2625,
                // this pass counts 2100 to 2500 (fill 0.2 to 1.0) and the next counts 2500 to 2625
                // against the following threshold.
                chipValue = Mathf.RoundToInt(Mathf.Clamp(Mathf.Max(lowerFillAmount, oldHighscore) + Mathf.RoundToInt(chips), 0, currMax));

                // Fill is relative to the current band, so it drops back near zero when a new band
                // begins.
                FillBar.fillAmount = (float)(chipValue - lowerFillAmount) / (float)(higherFillAmount - lowerFillAmount);


                BarSpark.UpdateEffectPosition(FillBar.fillAmount);

                FillLabel.text = LocalisationManager.Instance.FormatIntToString(chipValue);
                yield return null;
            }

            BarSpark.StopEffect();

            // Moves to the tier just reached, whose threshold becomes the next band's lower bound.
            currIndex++;
            currTierDef = nextTierDef;
            if (SeasonsManager.Instance.definition.tiers.Length > currIndex + 1)
                nextTierDef = SeasonsManager.Instance.definition.tiers[currIndex + 1];
            else
                nextTierDef = null;

            //Update UI to fill larger bar
            //Trigger particles effects and such
            animator.SetTrigger("PlayRevealAnimation");

            // The reached tier's chest is shown only if another pass will follow.
            if (nextTierDef != null && currIndex != newTier + 1)
            {
                var chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(currTierDef.reward);
                Chest.AttachChest(chestDef, true);
                ChestLabel.text = LocalisationManager.Instance.LookupString(chestDef.localisedName);
            }
            // Waits one frame before starting the next band.
            yield return null;
        }
    }

    public override void Close()
    {
        // Destroys at once; a running fill coroutine stops with the object.
        Destroy(gameObject);
    }
}
