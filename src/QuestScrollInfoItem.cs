/*
 * Fills one row of the arena reward list. It takes the arena's localised index, the card count and
 * gold range from that arena's quest chest definition, and the arena's header sprite, name text
 * and colours.
 */
using LitJson;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class QuestScrollInfoItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI CardCount;
    [SerializeField] private TextMeshProUGUI GoldCount;

    [SerializeField] private TextMeshProUGUI arenaIndex;
    [SerializeField] private TextMeshProUGUI ArenaName;
    [SerializeField] private Image ArenaHeaderLeft;
    [SerializeField] private Image ArenaHeaderRight;
    [SerializeField] private TextMeshProUGUI ArenaNumber;

    public void Init(int index, ArenaDefinition arena, Sprite headerSprite, Color nameColor, Color headerColor)
    {

        arenaIndex.text = LocalisationManager.Instance.FormatIntToString(index, false);

        // Builds the chest definition key from the arena index: for example, index 3 gives
        // "chestArena3Quest_1".
        string key = $"chestArena{index}Quest_1";
        var chesDef =
            MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(key);

        CardCount.text = $"{chesDef.totalCards}";
        GoldCount.text = $"{chesDef.minGold} - {chesDef.maxGold}";

        ArenaHeaderLeft.sprite = headerSprite;
        ArenaHeaderRight.sprite = headerSprite;
        // The full arena name uses the ".long" variant of the arena's key, while the number label
        // uses the plain key.
        ArenaName.text = LocalisationManager.Instance.LookupString(arena.name + ".long");
        ArenaName.color = nameColor;
        ArenaNumber.text = LocalisationManager.Instance.LookupString(arena.name);
        ArenaNumber.color = headerColor;
    }
}
