/*
 * Shows a popup describing a chest: its localised name, arena, gold and card ranges, image, and
 * guaranteed rare, epic and mythic counts. Launch loads the prefab from Resources, instantiates it
 * and fills the labels from two definitions. The chest's own definition supplies the name, arena
 * and image, and the definition at its levelUpID supplies every reward figure. Callers then chain
 * SetButtonCallback and SetCost. Pressing the button disables it and blocks exiting without a
 * response before running the callback, and Close destroys the popup object.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

public class ChestPurchasePopup : AbstractPopupController
{
    private const string prefabPath = "UIScreensTemp/Popup/ChestPurchasePopup";

    [Header("Common Information")]
    [SerializeField]
    private TextMeshProUGUI ChestName;
    [SerializeField]
    private TextMeshProUGUI ArenaIndicator;
    [SerializeField]
    private TextMeshProUGUI GoldRange;
    [SerializeField]
    private TextMeshProUGUI CardRange;
    [SerializeField]
    private ChestAttachPoint ChestImageAttachPoint;

    //Info
    [Header("Chest Info Panel")]
    [SerializeField] GameObject ChestInfoPanel;
    [SerializeField]
    private TextMeshProUGUI RareCardsCount;
    [SerializeField]
    private TextMeshProUGUI EpicCardsCount;
    [SerializeField]
    private TextMeshProUGUI MythicCardsCount;
    [SerializeField]
    private GameObject RareCardsContainer;
    [SerializeField]
    private GameObject EpicCardsContainer;
    [SerializeField]
    private GameObject MythicCardsContainer;

    [Header("Unlock Early Panel Settings")]
    [SerializeField]
    private TextMeshProUGUI UnlockEarlyCost;
    [SerializeField]
    private Button UnlockButton;

    private bool isEarlyOpen = false;
    private bool isEarlyOpenOther = false;
    private MetaCard ChestCard;

    private ChestCardDefinition definition;
    private ChestCardDefinition levelledDefinition;

    public string ChestFID { get; private set; }

    private System.Action actionCallback = null;

    /// <summary>
    /// Fills a popup that already exists; Launch does the same after instantiating the prefab.
    /// </summary>
    public void Initialise(string FID)
    {
        InitialiseCommon(FID);
    }

    public static ChestPurchasePopup Launch(string FID)
    {
        var ChestInspectorPopup = Instantiate(Resources.Load<ChestPurchasePopup>(prefabPath));
        ChestInspectorPopup.InitialiseCommon(FID);

        return ChestInspectorPopup;
    }

    void InitialiseCommon(string FID)
    {
        CanExitWithNoResponse = true;

        definition = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(FID);
        // Rewards are read from the definition at definition.levelUpID, so the figures shown
        // belong to the levelled chest, not to the FID passed in.
        levelledDefinition = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(definition.levelUpID);

        ChestName.text = LocalisationManager.Instance.LookupString(definition.localisedName);
        ChestFID = FID;

        ArenaIndicator.text = LocalisationManager.Instance.LookupString($"matchmaking.arena{definition.arena}.name");

        // Equal bounds show a single number, e.g. 50 and 50 give "50", while 50 and 80 give "50 -
        // 80".
        if (levelledDefinition.minGold == levelledDefinition.maxGold) {
            GoldRange.text = $"{levelledDefinition.minGold}";
        }
        else {
            GoldRange.text = $"{levelledDefinition.minGold} - {levelledDefinition.maxGold}";
        }

        CardRange.text = $"{levelledDefinition.totalCards}";

        ChestImageAttachPoint.AttachChest(definition, false);

        // The info panel appears only when at least one guaranteed count is above zero, and each
        // rarity row is then shown only for its own positive count.
        if(levelledDefinition.guaranteedRares > 0 || levelledDefinition.guaranteedEpics > 0 || levelledDefinition.guaranteedMythics > 0)
        {
            ChestInfoPanel.gameObject.SetActive(true);
            RareCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedRares > 0);
            EpicCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedEpics > 0);
            MythicCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedMythics > 0);

            // Mathf.FloorToInt rounds any fractional count down before it is passed to the
            // localised format.
            RareCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedRares));
            EpicCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedEpics));
            MythicCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedMythics));

        }
        else
        {
            ChestInfoPanel.gameObject.SetActive(false);
        }
        
    }

    System.Action buttonCallback = null;
    /// <summary>
    /// Returns this so the call can be chained after Launch.
    /// </summary>
    public ChestPurchasePopup SetButtonCallback(System.Action callback)
    {
        buttonCallback = callback;
        return this;
    }

    public void OnButtonPressed()
    {        
        // With no callback set, a press does nothing and the popup can still be exited without a
        // response.
        if(buttonCallback != null)
        {
            CanExitWithNoResponse = false;
            UnlockButton.interactable = false;
            buttonCallback();
        }
    }

    public void SetCost(string str)
    {
        this.UnlockEarlyCost.text = str;
    }

    /// <summary>
    /// Left empty, so requests to change interactivity have no effect on this popup.
    /// </summary>
    public override void SetInteractive(bool isInteractive)
    {
    }

    public override void Close()
    {
        // Destroying the GameObject removes the popup together with all its child UI.
        Destroy(gameObject);
    }

}
