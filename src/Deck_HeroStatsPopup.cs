/*
 * Shows a hero card in its own prefab, reusing all card rendering from Deck_CardStatsPopup and
 * adding the hero power's name, description and icon. The static Create and CreateBase hide the
 * base factories, set the shared isOpen flag before instantiating, and call the overridden
 * LoadCard or LoadBaseCard, which go straight to the hero overloads of RenderCard and
 * RenderBaseCard. Power details come from the definition named by baseID, and SetStats hides the
 * power panel whenever basic stats are shown.
 */
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class Deck_HeroStatsPopup : Deck_CardStatsPopup
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(Deck_HeroStatsPopup));

    private const string prefabPath = "UIScreensTemp/Popup/Deck_HeroPopup";

    [SerializeField] private Image                  HeroPowerIcon;
    [SerializeField] private TextMeshProUGUI        HeroPowerName;
    [SerializeField] private TextMeshProUGUI        HeroPowerDescription;
    [SerializeField] private GameObject             PowerPanel;

    

    public new void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Sets isOpen before instantiating, unlike the base factory.
    /// </summary>
    public static new Deck_HeroStatsPopup Create(FrontendCardReference reference)
    {
        if(isOpen) { return null; }
        isOpen = true;
        Deck_HeroStatsPopup popup = Instantiate(Resources.Load<Deck_HeroStatsPopup>(prefabPath));
        popup.LoadCard(reference, false);
        return popup;
    }

    /// <summary>
    /// No tower check is needed here. The card visual is rendered after RenderCard, because the
    /// base RenderCard is what fetches cardController when it is still null.
    /// </summary>
    protected override void LoadCard(FrontendCardReference reference, bool isTower)
    {
        HeroCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(reference.FID);
        RenderCard(reference, definition);
        cardController.RenderCard(reference);
        cardController.Interactive = false;
    }
    
    /// <summary>
    /// Because the argument's static type is HeroCardDefinition, LoadCard picks this overload over
    /// the base one. Base rendering runs first, then the power text and icon come from the base
    /// hero definition, so every level shows the same power.
    /// </summary>
    protected virtual void RenderCard(FrontendCardReference reference, HeroCardDefinition definition)
    {
        base.RenderCard(reference, definition);
        
        HeroCardDefinition baseCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(definition.baseID);

        HeroPowerName.text = LocalisationManager.Instance.LookupString(baseCardDefinition.localisedAbilityName);
        HeroPowerDescription.text = LocalisationManager.Instance.LookupString(baseCardDefinition.localisedabilityDesc);
        HeroPowerIcon.sprite = Resources.Load<Sprite>("HeroIcons/" + baseCardDefinition.iconName);
    }


    public static new Deck_HeroStatsPopup CreateBase(FrontendCardReference reference)
    {
        if(isOpen) { return null; }
        isOpen = true;
        Deck_HeroStatsPopup popup = Instantiate(Resources.Load<Deck_HeroStatsPopup>(prefabPath));
        popup.LoadBaseCard(reference, false);
        return popup;
    }

    protected override void LoadBaseCard(FrontendCardReference reference, bool isTower)
    {
        HeroCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(reference.FID);
        RenderBaseCard(reference, definition);
        cardController.RenderCard(reference);
        cardController.Interactive = false;
    }
    
    protected virtual void RenderBaseCard(FrontendCardReference reference, HeroCardDefinition definition)
    {
        base.RenderBaseCard(reference, definition);
        
        HeroCardDefinition baseCardDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(definition.baseID);

        HeroPowerName.text = LocalisationManager.Instance.LookupString(baseCardDefinition.localisedAbilityName);
        HeroPowerDescription.text = LocalisationManager.Instance.LookupString(baseCardDefinition.localisedabilityDesc);
        HeroPowerIcon.sprite = Resources.Load<Sprite>("HeroIcons/" + baseCardDefinition.iconName);
    }

    public new void OnToggleStats()
    {
        bool state = SimpleStatPanelContainerWrapper.gameObject.activeInHierarchy;
        SetStats(!state);
    }


    /// <summary>
    /// The power panel is shown only together with the full stat panels.
    /// </summary>
    public override void SetStats(bool basicStatsEnabled)
    {
        base.SetStats(basicStatsEnabled);
        PowerPanel.SetActive(!basicStatsEnabled);
    }
}
