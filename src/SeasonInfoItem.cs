/*
 * Fills one row of the season tier list from a tier definition. It looks up the tier's chest
 * reward, attaches its visual, shows the chips required, and shows per-rarity guaranteed card
 * counts. Init is the only method; it writes everything once and nothing is refreshed later.
 */
using UnityEngine;
using TMPro;

public class SeasonInfoItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI RareCardsCount;
    [SerializeField] private TextMeshProUGUI EpicCardsCount;
    [SerializeField] private TextMeshProUGUI MythicCardsCount;
    [SerializeField] private TextMeshProUGUI TotalChips;
    [SerializeField] private GameObject RareCardsContainer;
    [SerializeField] private GameObject EpicCardsContainer;
    [SerializeField] private GameObject MythicCardsContainer;
    [SerializeField] private ChestAttachPoint AttachPoint;

    private MetaCard ChestCard;
    private ChestCardDefinition definition;
    private ChestCardDefinition levelledDefinition;
    private SeasonsManager.SeasonDefinitions.Tier seasonTier;

    public void Init(SeasonsManager.SeasonDefinitions.Tier tier)
    {
        seasonTier = tier;
        // The tier's reward id resolves to a chest definition, which drives both the attached
        // visual and the guaranteed counts.
        definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(seasonTier.reward);
        AttachPoint.AttachChest(definition);

        TotalChips.text = LocalisationManager.Instance.FormatIntToString(seasonTier.reqChips, false);

        // When the chest guarantees no cards of any rarity the whole block is skipped, so the
        // containers and counts keep the prefab's state.
        if (definition.guaranteedRares > 0 || definition.guaranteedEpics > 0 || definition.guaranteedMythics > 0)
        {
            RareCardsContainer.gameObject.SetActive(definition.guaranteedRares > 0);
            EpicCardsContainer.gameObject.SetActive(definition.guaranteedEpics > 0);
            MythicCardsContainer.gameObject.SetActive(definition.guaranteedMythics > 0);

            // Counts pass through Mathf.FloorToInt, so any fractional value is rounded down before
            // formatting.
            RareCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", new object[] { 
                Mathf.FloorToInt(definition.guaranteedRares) });
            EpicCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", new object[] {
                Mathf.FloorToInt(definition.guaranteedEpics) });
            MythicCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", new object[] {
                Mathf.FloorToInt(definition.guaranteedMythics) });
        }
    }
}
