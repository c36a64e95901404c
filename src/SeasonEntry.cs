/*
 * Shows the player's season progress in one UI entry: current high score, a slider toward the next
 * tier, the chest for the reached tier, the chips needed for the next tier, and a countdown to
 * season end. Init must be called to fill the tier and chip fields once; Update then refreshes
 * only the countdown each frame. All values are read from the SeasonsManager singleton.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SeasonEntry : MonoBehaviour
{
    [Header("Season Progress")]
    public TextMeshProUGUI CurrentChips;
    public Slider CurrentChipsProgress;

    public TextMeshProUGUI RemainingSeasonTime;
    public TextMeshProUGUI ChipsToUpgrade;
    public ChestAttachPoint ChestPoint;

    public void Init()
    {
        SetupSeasonsInfo();
    }

    public void Update()
    {
        // Recomputed every frame so the countdown keeps moving; SetupSeasonsInfo writes the same
        // text once during Init.
        TimeSpan remainingSeasonTime = SeasonsManager.Instance.CurrentSeasonEndTime.SpanToServer();
        RemainingSeasonTime.text =LocalisationManager.Instance.MakeTimeMissleading(remainingSeasonTime);
    }

    private void SetupSeasonsInfo()
    {
        SeasonsManager.SeasonDefinitions.Tier currentTier = null;
        // A currentTier of -1 means no tier reached yet, so the tier stays null and the chest
        // point is cleared below.
        if(SeasonsManager.Instance.currentTier != -1 )
        {
            currentTier = SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier];
        }

        // Index currentTier + 1 is the next tier: with -1 that is tier 0, and on the last tier
        // nothing follows, so the requirement text is blanked.
        if (SeasonsManager.Instance.currentTier + 1 < SeasonsManager.Instance.definition.tiers.Length)
        {
            SeasonsManager.SeasonDefinitions.Tier nextTier =
                    SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier + 1];
            ChipsToUpgrade.text = LocalisationManager.Instance.LookupString("wagering.seasons.upgraderequirement.shortened",
                new object[] {
                    LocalisationManager.Instance.FormatIntToString(nextTier.reqChips,false)}
            );
        }
        else
        {
            ChipsToUpgrade.text = string.Empty;
        }

        if (currentTier != null)
        {
            ChestCardDefinition chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(currentTier.reward);
            ChestPoint.AttachChest(chestDef);
            ChestPoint.gameObject.SetActive(true);
        }
        else
        {
           ChestPoint.Clear();
        }
        SeasonsManager.SeasonDefinitions.Tier nextT = null;
        if (SeasonsManager.Instance.definition.tiers.Length > SeasonsManager.Instance.currentTier + 1)
        {
            nextT = SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier + 1];
        }

        //set up chips at whatever state, default to 0/0 when no tiers are unlocked yet
        CurrentChips.text = LocalisationManager.Instance.FormatIntToString(SeasonsManager.Instance.seasonInfo.CurrentHighScore, false);

        if (nextT == null)
        {
            // Past the final tier the slider shows full.
            CurrentChipsProgress.value = 1.0f;
        }
        else
        {
            // Progress is measured within the band between the current and next tier's chip
            // requirements, starting from 0 when no tier is reached. Example: current 1000, next
            // 2000 and a high score of 1500 give 0.5.
            int reqChips = currentTier != null ? currentTier.reqChips : 0;
            float chipProgress = (SeasonsManager.Instance.seasonInfo.CurrentHighScore - (float)reqChips) /
                                 (nextT.reqChips - (float)reqChips);
            // Floored at 0.1 so the slider never looks empty; a score exactly at the current
            // requirement shows 10%.
            CurrentChipsProgress.value = Mathf.Max(chipProgress, .1f);

            ChestCardDefinition chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance
                .CardDefinition<ChestCardDefinition>(nextT.reward);

        }
        TimeSpan remainingSeasonTime = SeasonsManager.Instance.CurrentSeasonEndTime.SpanToServer();
        RemainingSeasonTime.text =LocalisationManager.Instance.MakeTimeMissleading(remainingSeasonTime);
    }
}
