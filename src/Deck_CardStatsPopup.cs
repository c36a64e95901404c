/*
 * Shows a popup with a card's name, rarity, description and per-level stats, and lets the player
 * spend gold to level the card up. Create or CreateBase instantiates the prefab from Resources and
 * then loads the card. The Create path renders the owned level, with next-level previews and an
 * upgrade button. The CreateBase path renders the base card with no upgrade markers and the button
 * turned off. A static isOpen flag allows one popup at a time, and Close clears it; which stat
 * view is visible is saved per card through CardStatsState.
 */
using System;
using System.Linq;
using Data;
using ZALVATIA;
using JetBrains.Annotations;
using log4net;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Zeus;
using Zeus.Simulation;
using Zeus.UI;
using UIManager = Zeus.UI.UIManager;

/// <summary>
/// RequireComponent makes Unity add a CanvasGroup when this component is attached; Awake fetches it
/// and SetInteractive uses it to block or pass clicks.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class Deck_CardStatsPopup : AbstractPopupController
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(Deck_CardStatsPopup));

    /// <summary>
    /// Set to true after a level-up succeeds; nothing in this class sets it back to false.
    /// </summary>
    public static bool UpgradingCard = false;
    /// <summary>
    /// Because it is static, this class and its subclass share it. While it is true, Create and
    /// CreateBase return null instead of opening a second popup. Only Close, in this code, sets it
    /// back to false.
    /// </summary>
    protected static bool isOpen     = false;

    public event popupClosing OnPopupClosing;
    public event Action       UpgradeAction;
    /// <summary>
    /// PreUpgradeAction fires on every press of the upgrade button, before the gold check.
    /// UpgradeAction fires only after the server reports a successful level-up.
    /// </summary>
    public event Action       PreUpgradeAction;

    //Prefab Management
    private CanvasGroup canvasGroup;

    //const
    private const string prefabPath   = "UIScreensTemp/Popup/Deck_CardPopup";
    protected const string CardArtPath = "Resources/Cards/";

    //data
    protected CardData           card;
    protected FrontendCardReference cardReference;
    protected UnitData           troopData;
    protected SpellData          targetedSpellData;
    protected HeroData           heroData;
    protected ObstacleData       heroObstacleData;
    protected TowerData          towerData;
    /// <summary>
    /// Definition id of the next level, read from the definition at render time; the upgrade
    /// callback uses it to look up the upgraded card.
    /// </summary>
    protected string             LevelUpID;
    protected bool               IsTower;


    //components
    [SerializeField] protected PrefabLink cardControllerLink;

    /// <summary>
    /// Fetched lazily from cardControllerLink, because LoadCard runs straight after Instantiate,
    /// before Unity has called Start.
    /// </summary>
    protected DeckCardController cardController;


    [SerializeField]        protected TextMeshProUGUI        CardNameText;
    [SerializeField]        protected TextMeshProUGUI        CardRarityText;
    [SerializeField]        protected TextMeshProUGUI        CardTypeText;
    [SerializeField]        protected TextMeshProUGUI        CardTypeDesc;
    [SerializeField]        protected TextMeshProUGUI        CardTacticsDesc;
    [SerializeField]        protected LocalisedTextMeshPro   UpgradeCostText;
    [SerializeField]        protected Button                 UpgradeButton;
    [SerializeField]        protected Button                 DetailsButton;
    [SerializeField]        protected Sprite                 StatBackgroundDark;
    [SerializeField]        protected StatPanelItem          StatPanelTemplate;
    [SerializeField]        protected StatPanelItem          SimpleStatPanelTemplate;
    [SerializeField]        protected Transform              StatPanelContainer;
    [SerializeField]        protected Transform              SimpleStatPanelContainer;
    [SerializeField]        protected Transform              SimpleStatPanelContainerWrapper;
    [SerializeField]        protected TextMeshProUGUI        StatsButtonLabel;

    #region Tutorial

    [Header("tutorial")]
    public TutorialPointerDesc pointAtDesc;

    #endregion

    //states
    private bool isUpgrading = false;

    /// <summary>
    /// Unity calls Start later than the code that follows Instantiate, so LoadCard has normally
    /// fetched the controller already by the time this runs.
    /// </summary>
    public void Start()
    {
        cardController = cardControllerLink.GetPrefabInstance().GetComponent<DeckCardController>();
    }

    /// <summary>
    /// Awake runs inside Instantiate, so the CanvasGroup is cached before Create calls LoadCard.
    /// Raycast blocking starts off, so the popup ignores input until SetInteractive(true) is
    /// called.
    /// </summary>
    public void Awake()
    {
        canvasGroup                 = GetComponent<CanvasGroup>();
        CanExitWithNoResponse = true;
        SetInteractive(false);
    }

    /// <summary>
    /// Returns null when a popup is already open, so callers must check the result. The flag is set
    /// only after LoadCard returns.
    /// </summary>
    public static Deck_CardStatsPopup Create(FrontendCardReference reference, bool isTower)
    {
        if(isOpen) { return null; }
        Deck_CardStatsPopup popup = Instantiate(Resources.Load<Deck_CardStatsPopup>(prefabPath));
        popup.LoadCard(reference, isTower);
        isOpen = true;
        return popup;
    }

    /// <summary>
    /// Chooses the definition type from the isTower flag, looks it up by the reference's FID and
    /// hands it to RenderCard; subclasses override this to use their own definition type.
    /// </summary>
    protected virtual void LoadCard(FrontendCardReference reference, bool isTower)
    {
        if(cardController == null)
        {
            cardController = cardControllerLink.GetPrefabInstance().GetComponent<DeckCardController>();
        }
        
        cardController.RenderCard(reference);
        cardController.Interactive = false;
        IsTower = isTower;

        if(!isTower)
        {
            CreepCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(reference.FID);
            RenderCard(reference, definition);
        }
        else
        {
            TowerCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<TowerCardDefinition>(reference.FID);
            RenderCard(reference, definition);
        }
    }

    /// <summary>
    /// Fills the texts, the card visual and the stat panels for the card's current level. When an
    /// upgrade is possible, each stat is compared with the next level's value.
    /// </summary>
    protected virtual void RenderCard(FrontendCardReference reference, GameCardDefinition definition)
    {
        if(cardController == null)
        {
            cardController = cardControllerLink.GetPrefabInstance().GetComponent<DeckCardController>();
        }

        var baseDefinition = definition.GetBaseCard();

        cardReference = reference;
        // An upgrade needs the definition to allow it and enough copies. With Qty 12 and
        // NextLevelCardsNeeded 20 this is false; with Qty 20 it is true. Gold is not part of this
        // check; OnUpgradeButton deals with missing gold.
        bool enableUpgrade = definition.canUpgrade && !(cardReference.Qty < cardReference.NextLevelCardsNeeded);

        CardNameText.text = LocalisationManager.Instance.LookupString(baseDefinition.friendlyName);

        LevelUpID = definition.levelUpID;

        if(CardTypeDesc != null)
        {
            CardTypeDesc.text = LocalisationManager.Instance.LookupString(baseDefinition.description);
        }

        CardData card = DataStore.Instance.GameData.GetDatabaseEntry<CardData>(cardReference.Id);
        
        // Shown for unlocked cards below the top level. With five entries in Levels, levels 0 to 3
        // show it and level 4 hides it. Whether it can be pressed is set separately from
        // enableUpgrade below.
        UpgradeButton.gameObject.SetActive(reference.isUnlocked && definition.level < card.Levels.Length - 1);
        
        #region render card data
        
        // The cardType string chooses how the card visual is drawn and which per-type data record
        // is cached in the fields; each branch sets only its own field.
        switch(definition.cardType)
        {
            case "tower":

                cardController.RenderTower(reference);
            	towerData = DataStore.Instance.GameData.AllTowers.FirstOrDefault(t => t.Id == reference.Id);
            	break;
            
            case "hero":
                
                cardController.RenderHero(reference);
                
                heroData = DataStore.Instance.GameData.AllHeroes.FirstOrDefault(h => h.Id == card.CardId);
                
                // The hero's castle is found by scanning the map's obstacle items in order and
                // keeping the first of type Castle. If none matches, heroObstacleData keeps its
                // previous value.
                MapData map = DataStore.Instance.GameData.AllMaps.FirstOrDefault(m => m.Id == card.CardId);

                foreach(MapData.MapItem item in map.ObstacleItems)
                {
                    ObstacleData data = DataStore.Instance.GameData.GetDatabaseEntry<ObstacleData>(item.obstacleId);
                    
                    if(data.ObstacleType == ObstacleData.Type.Castle)
                    {
                        heroObstacleData = data;
                        break;
                    }
                }
            	
                break;
            
            default:
                cardController.RenderRegularCard(reference);
                
                switch(card.CardType)
                {
                    case CardData.Type.TargetedSpell:
                        targetedSpellData = DataStore.Instance.GameData.GetDatabaseEntry<SpellData>(card.CardId);
                        break;
                    
                    case CardData.Type.Troop:
                        troopData = DataStore.Instance.GameData.GetDatabaseEntry<UnitData>(card.CardId);
                        break;
                }
                
                break;
        }

        #endregion

        // With enough copies, the button shows the bare formatted cost whether or not the player's
        // gold covers it. Otherwise the buttonDisabled string is shown with the cost as its
        // argument.
        if(cardReference.Qty >= cardReference.NextLevelCardsNeeded)
        {
            if(cardReference.NextLevelCost > MonoSingletonAuto<ProfileManager>.Instance.Gold())
            {
                UpgradeCostText.Localise(LocalisationManager.Instance.FormatIntToString(reference.NextLevelCost));
            }
            else
            {
                UpgradeCostText.Localise(LocalisationManager.Instance.FormatIntToString(reference.NextLevelCost));
            }   
        }
        else
        {
            UpgradeCostText.text = LocalisationManager.Instance.LookupString("deck.popup.buttonDisabled", LocalisationManager.Instance.FormatIntToString(reference.NextLevelCost));
        }

        UpgradeButton.interactable = enableUpgrade;
        // The templates are hidden so they serve only as sources to clone and do not show up as
        // empty rows themselves.
        StatPanelTemplate.gameObject.SetActive(false);
        SimpleStatPanelTemplate.gameObject.SetActive(false);
        #region Stats

        if(card.Levels[definition.level].StatVisuals != null)
        {
            // Clears panels left from an earlier render but keeps child 0. Unity defers Destroy
            // until the end of the frame, so childCount does not shrink while this loop runs and
            // every later child is reached.
            if(StatPanelContainer.childCount > 1)
            {
                for(int a = 1; a < StatPanelContainer.childCount; a++)
                {
                    Destroy(StatPanelContainer.GetChild(a).gameObject);
                }
            }

            int count = 0;
            foreach(var stat in card.Levels[definition.level].StatVisuals)
            {
                StatPanelItem newItem = Instantiate(StatPanelTemplate);
                newItem.gameObject.SetActive(true);
                newItem.transform.SetParent(StatPanelContainer, false);
                // Backgrounds alternate in pairs: counts 0 and 1 keep the default sprite, 2 and 3
                // get the dark one, and 4 and 5 get the default again.
                if(count % 4 > 1) { newItem.Background.sprite = StatBackgroundDark; }
                // When an upgrade is possible, the ticker gets the current value and the next
                // level's value for the same key, so the next level must list that key. Otherwise
                // the current value is passed twice. The panel is marked upgradable only when the
                // ticker's two values differ, with GetIncrease as the plus text.
                StatValueTicker tick = StatValueTicker.FindStatValueTickerForValue(stat.Value, enableUpgrade ? card.Levels[definition.level+1].StatVisuals[stat.Key] : stat.Value);
                RenderStat(stat.Key, tick.GetValue(0), newItem, tick.GetValue(0) != tick.GetValue(1), "+" + tick.GetIncrease());
                count++;
            }

            #region Basic Stats

            if(card.Levels[definition.level].SimpleStatVisuals != null)
            {
                
                // Each simple stat becomes a panel with no upgrade marker. Its value text is
                // looked up under the key joined to the raw value, so key stats.speed with value
                // fast uses stats.speed.fast.
                foreach(var stat in card.Levels[definition.level].SimpleStatVisuals)
                {   
                    StatPanelItem newItem = Instantiate(SimpleStatPanelTemplate);
                    newItem.gameObject.SetActive(true);
                    newItem.transform.SetParent(SimpleStatPanelContainer, false);
                    newItem.Label.text = LocalisationManager.Instance.LookupString(stat.Key);
                    newItem.Value.text = LocalisationManager.Instance.LookupString(stat.Key+"."+stat.Value);
                    newItem.SetNotUpgradable();
                    string[] strings = stat.Key.Split('.');
                    // The icon comes from the last dot-separated part of the key. The tactics text
                    // and the stats button label set next are the same on every pass, and they are
                    // written only when there is at least one simple stat.
                    newItem.Icon.sprite = Resources.Load<Sprite>("StatIcons/" + strings[strings.Length-1]);
                    
                    //tactics
                    CardTacticsDesc.text = LocalisationManager.Instance.LookupString(baseDefinition.tactics);

                    //stats button text
                    StatsButtonLabel.text = LocalisationManager.Instance.LookupString("deckmanagement.full.stats");
                }
            }

            #endregion
        }

        #endregion

        // Restores the view saved for this card. A stored true means the full stat panels were
        // showing, so basic stats are enabled only when it is false.
        bool state = CardStatsState.GetCardStatsState(cardReference);
        SetStats(!state);
    }

    /// <summary>
    /// Ignored while a level-up request is waiting for its reply, so the popup stays up until the
    /// callback clears isUpgrading.
    /// </summary>
    public override void CloseButtonPressed()
    {
        if(!isUpgrading)
        {
            base.CloseButtonPressed();    
        }
    }

    /// <summary>
    /// The icon is the last dot-separated part of the stat key, so stats.damage loads
    /// StatIcons/damage. A value with a localised form under deck.stats plus its lowercase text
    /// shows that string; for example, Fast looks up deck.stats.fast. Any other value, such as a
    /// number, is shown as it is.
    /// </summary>
    protected void RenderStat(string stat, string value, StatPanelItem panel, bool isUpgradable, string upgradeText)
    {
        string[] strings = stat.Split('.');
        panel.Icon.sprite = Resources.Load<Sprite>("StatIcons/" + strings[strings.Length-1]);
        panel.Label.text  = LocalisationManager.Instance.LookupString(stat);
        
        if(LocalisationManager.Instance.ContainsString("deck.stats." + value.ToLower()))
            panel.Value.text = LocalisationManager.Instance.LookupString("deck.stats." + value.ToLower());
        else
            panel.Value.text = value;
        
        if(isUpgradable)    { panel.SetUpgradable(upgradeText); }
        else                { panel.SetNotUpgradable(); }
    }


    /// <summary>
    /// Uses the same single-popup guard as Create, but loads the base card view through
    /// LoadBaseCard.
    /// </summary>
    public static Deck_CardStatsPopup CreateBase(FrontendCardReference reference, bool isTower)
    {
        if(isOpen) { return null; }
        Deck_CardStatsPopup popup = Instantiate(Resources.Load<Deck_CardStatsPopup>(prefabPath));
        popup.LoadBaseCard(reference, isTower);
        isOpen = true;
        return popup;
    }
    
    protected virtual void LoadBaseCard(FrontendCardReference reference, bool isTower)
    {
        if(cardController == null)
        {
            cardController = cardControllerLink.GetPrefabInstance().GetComponent<DeckCardController>();
        }
        cardController.RenderCard(reference);
        cardController.Interactive = false;
        IsTower = isTower;

        if(!isTower)
        {
            CreepCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(reference.FID);
            RenderBaseCard(reference, definition);
        }
        else
        {
            TowerCardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<TowerCardDefinition>(reference.FID);
            RenderBaseCard(reference, definition);
        }
    }
    
    /// <summary>
    /// Shows the card's base level: name, rarity, type and description from the base definition,
    /// and the card visual with non-basic information turned off. Stats carry no upgrade markers,
    /// and the upgrade button is turned off further down whatever the check made here decides.
    /// </summary>
    protected virtual void RenderBaseCard(FrontendCardReference reference, GameCardDefinition definition)
    {
        if(cardController == null)
        {
            cardController = cardControllerLink.GetPrefabInstance().GetComponent<DeckCardController>();
        }

        var baseDefinition = definition.GetBaseCard();

        CardNameText.text = LocalisationManager.Instance.LookupString(baseDefinition.friendlyName);

        LevelUpID = baseDefinition.levelUpID;

        if(CardRarityText != null)
        {
            // RaritySortVal 0 to 3 maps to keys rarity1 to rarity4, each with a matching colour.
            // Value 4 is overridden below to use the rarity3 text with the mythic colour. Any
            // other value keeps the looked-up text and the text's existing colour.
            CardRarityText.text = LocalisationManager.Instance.LookupString($"deck.popup.rarity{reference.RaritySortVal + 1}");

            switch(reference.RaritySortVal)
            {
                case 0:
                    CardRarityText.color = FrontendCardReference.COLOR_COMMON;
                    break;
                
                case 1:
                    CardRarityText.color = FrontendCardReference.COLOR_RARE;
                    break;
                
                case 2:
                    CardRarityText.color = FrontendCardReference.COLOR_EPIC;
                    break;
                
                case 3:
                    CardRarityText.color = FrontendCardReference.COLOR_MYTHIC;
                    break;
                
                case 4:
                    CardRarityText.text = LocalisationManager.Instance.LookupString($"deck.popup.rarity3");
                    CardRarityText.color = FrontendCardReference.COLOR_MYTHIC;
                    break;
            }
        }

        if(CardTypeText != null)
        {
            CardTypeText.text = LocalisationManager.Instance.LookupString(baseDefinition.friendlyType);
        }

        if(CardTypeDesc != null)
        {
            CardTypeDesc.text = LocalisationManager.Instance.LookupString(baseDefinition.description);
        }

        // Looked up by the base definition's id, so levels and stats come from the base card's
        // entry.
        CardData card = DataStore.Instance.GameData.GetDatabaseEntry<CardData>(baseDefinition.id);
        
        UpgradeButton.gameObject.SetActive(reference.isUnlocked && baseDefinition.level < card.Levels.Length - 1);

        #region render card data
        
        switch(baseDefinition.cardType)
        {
            case "tower":

                cardController.RenderTower(reference);
                cardController.DisableNonBasicInformation();
            	towerData = DataStore.Instance.GameData.AllTowers.FirstOrDefault(t => t.Id == reference.Id);
            	break;
            
            case "hero":
                
                cardController.RenderHero(reference);
                cardController.DisableNonBasicInformation();
                
                heroData = DataStore.Instance.GameData.AllHeroes.FirstOrDefault(h => h.Id == card.CardId);
                
                MapData map = DataStore.Instance.GameData.AllMaps.FirstOrDefault(m => m.Id == card.CardId);

                foreach(MapData.MapItem item in map.ObstacleItems)
                {
                    ObstacleData data = DataStore.Instance.GameData.GetDatabaseEntry<ObstacleData>(item.obstacleId);
                    
                    if(data.ObstacleType == ObstacleData.Type.Castle)
                    {
                        heroObstacleData = data;
                        break;
                    }
                }
                
                // Goes through the hero popup's SetStats, so basic stats are shown and the hero
                // power panel is hidden; this needs a Deck_HeroStatsPopup on the same object.
                gameObject.GetComponent<Deck_HeroStatsPopup>().SetStats(true);
                
            	break;
            
            default:
                cardController.RenderRegularCard(reference);
                cardController.DisableNonBasicInformation();

                switch(card.CardType)
                {
                    case CardData.Type.TargetedSpell:
                        targetedSpellData = DataStore.Instance.GameData.GetDatabaseEntry<SpellData>(card.CardId);
                        break;
                    
                    case CardData.Type.Troop:
                        troopData = DataStore.Instance.GameData.GetDatabaseEntry<UnitData>(card.CardId);
                        break;
                }
                
                break;
        }

        #endregion

        // Overrides the earlier visibility check, so the base view never offers an upgrade.
        UpgradeButton.gameObject.SetActive(false);
        StatPanelTemplate.gameObject.SetActive(false);
        SimpleStatPanelTemplate.gameObject.SetActive(false);
        #region Stats

        if(card.Levels[baseDefinition.level].StatVisuals != null)
        {
            if(StatPanelContainer.childCount > 1)
            {
                for(int a = 1; a < StatPanelContainer.childCount; a++)
                {
                    Destroy(StatPanelContainer.GetChild(a).gameObject);
                }
            }

            int count = 0;
            foreach(var stat in card.Levels[baseDefinition.level].StatVisuals)
            {
                StatPanelItem newItem = Instantiate(StatPanelTemplate);
                newItem.gameObject.SetActive(true);
                newItem.transform.SetParent(StatPanelContainer, false);
                if(count % 4 > 1) { newItem.Background.sprite = StatBackgroundDark; }
                // The current value is passed as both arguments, so no next-level value is
                // compared.
                StatValueTicker tick = StatValueTicker.FindStatValueTickerForValue(stat.Value, stat.Value);
                RenderStat(stat.Key, tick.GetValue(0), newItem, tick.GetValue(0) != tick.GetValue(1), "+" + tick.GetIncrease());
                count++;
            }
        }

        #region Basic Stats

        // Unlike in RenderCard, this block runs even when StatVisuals is null.
        if(card.Levels[baseDefinition.level].SimpleStatVisuals != null)
        {
            foreach(var stat in card.Levels[definition.level].SimpleStatVisuals)
            {   
                StatPanelItem newItem = Instantiate(SimpleStatPanelTemplate);
                newItem.gameObject.SetActive(true);
                newItem.transform.SetParent(SimpleStatPanelContainer, false);
                newItem.Label.text = LocalisationManager.Instance.LookupString(stat.Key);
                newItem.Value.text = LocalisationManager.Instance.LookupString(stat.Key+"."+stat.Value);
                newItem.SetNotUpgradable();
                string[] strings = stat.Key.Split('.');
                newItem.Icon.sprite = Resources.Load<Sprite>("StatIcons/" + strings[strings.Length-1]);
                
                //tactics
                CardTacticsDesc.text = LocalisationManager.Instance.LookupString(baseDefinition.tactics);

                //stats button text
                StatsButtonLabel.text = LocalisationManager.Instance.LookupString("deckmanagement.full.stats");
            }
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Quantity and definition ids are captured before the request so that the upgrade screen can
    /// show the card as it was and as it becomes. With enough gold, a one-step level-up is
    /// requested, unless the server manager still has queued requests, in which case the press does
    /// nothing. Without enough gold, a two-button popup offers to open the store.
    /// </summary>
    [PublicAPI]
    public void OnUpgradeButton()
    {
        long                 initQty = cardReference.Qty;
        string               initFID = cardReference.FID;
        string               finalFID = LevelUpID;

        if(PreUpgradeAction != null)
        {
            PreUpgradeAction();
        }
        
        if(cardReference.NextLevelCost <= MonoSingletonAuto<ProfileManager>.Instance.Gold())
        {
            if(MonoSingletonAuto<ServerDataManager>.Instance.RequestsInQueue() > 0) { return; }
            isUpgrading = true;
            // The cost at the moment of the press is kept for the analytics event.
            int start = cardReference.NextLevelCost;
            MonoSingletonAuto<ProfileManager>.Instance.RequestLevelUp(cardReference.IID, 1, false, delegate(bool error)
            {
                // Cleared first so that CloseButtonPressed, called below on success, is no longer
                // blocked.
                isUpgrading = false;
                if(error)
                {
                    Debug.Log("Error upgrading card");
                }
                else
                {
                    // LevelUpID names the next level, so this is the upgraded definition.
                    GameCardDefinition definition = (GameCardDefinition)MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(LevelUpID);
                    FrontendCardReference card = new FrontendCardReference(definition, true);
                    MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Metagame.CardUpgraded(card.FID, card.Level + 1, start, LocalisationManager.Instance.FetchFromBackup(definition.GetBaseCard().friendlyType)));
                    MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Upgraded Card {0}", card.FID);

                    if(UpgradeAction != null)
                        UpgradeAction();

                    CloseButtonPressed();
                    MonoSingleton<GlobalMenuController>.Instance.Dismiss(0.4f);
                    
                    UpgradingCard = true;

                    UI.Screens.DeckSelectionUI deckSelection = UnityEngine.Object.FindObjectOfType<UI.Screens.DeckSelectionUI>();
                    if(deckSelection != null)
                    {
                        deckSelection.HideTransisitionOverlay();
                    }

                    // CardUpgradeUI receives the quantity and the definitions captured at press
                    // time, plus the card name that was on show.
                    UnityEngine.Object.FindObjectOfType<UIManager>().ShowNewScreen("CardUpgradeUI", delegate(ScreenBase sceenBase)
                    {
                        CardUpgradeUI component = sceenBase as CardUpgradeUI;
                        if(component != null)
                        {
                            component.Init(initQty, MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(initFID) as GameCardDefinition, MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(finalFID) as GameCardDefinition, CardNameText.text);
                        }

                    });
                }
            });
        }
        else
        {
            // Don't have enough gold to upgrade the card!
            GenericPopup popup = GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("deckmanagement.notenoughgold.header"), LocalisationManager.Instance.LookupString("deckmanagement.notenoughgold.body"), "OK", "Cancel");
            // The primary button tags the store visit with an interaction context, opens the
            // store, and scrolls to the gold category once the screen is shown.
            popup.SetPrimaryButtonAction(() =>
            {
                Zeus.UI.StoreUI.interaction_context = "upgrade_card_popup.notenoughgold";
                UnityEngine.Object.FindObjectOfType<UIManager>().ShowNewScreen("Store UI", delegate(ScreenBase sceenBase)
                {
                    UnityEngine.Object.FindObjectOfType<Zeus.UI.StoreUI>().ScrollToCategory("gold");
                });
            });

            PopupManager.LaunchPopup(popup, false);
        }
    }

    [PublicAPI]
    public void OnToggleStats()
    {
        // activeInHierarchy is also false when a parent is inactive, and in that case the toggle
        // turns basic stats on.
        bool state = SimpleStatPanelContainerWrapper.gameObject.activeInHierarchy;
        SetStats(!state);
    }

    /// <summary>
    /// Exactly one of the two stat containers is visible. The label key is
    /// deckmanagement.full.stats while basic stats show and deckmanagement.overview while the full
    /// panels show. The saved state is true when the full panels show, and RenderCard reads it
    /// back.
    /// </summary>
    public virtual void SetStats(bool basicStatsEnabled)
    {
        SimpleStatPanelContainerWrapper.gameObject.SetActive(basicStatsEnabled);
        StatPanelContainer.gameObject.SetActive(!basicStatsEnabled);
        StatsButtonLabel.text = LocalisationManager.Instance.LookupString(!basicStatsEnabled ? "deckmanagement.overview" : "deckmanagement.full.stats");
        CardStatsState.SetCardStatsState(cardReference, !basicStatsEnabled);
    }

    public Button GetUpgradeButton()
    {
        return UpgradeButton;
    }

    public Button GetDetailsButton()
    {
        return DetailsButton;
    }

    /// <summary>
    /// Only toggles raycast blocking; the popup stays visible either way.
    /// </summary>
    public override void SetInteractive(bool isInteractive)
    {
        canvasGroup.blocksRaycasts = isInteractive;
    }

    /// <summary>
    /// Clearing isOpen here is what lets Create and CreateBase open the next popup.
    /// </summary>
    public override void Close()
    {
        isOpen = false;
        Destroy(gameObject);
    }
}
