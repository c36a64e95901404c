/*
 * Confirms a black market refresh. Create instantiates the prefab and calls Init, which reads the
 * refresh currency and cost from meta constants and writes the button label with a currency sprite
 * tag. On press, if the profile's balance in that currency covers the cost, the popup closes and
 * the refresh is requested. Otherwise, a two-button popup offers to scroll the store to a currency
 * category through the callback given to Create.
 */
using TMPro;
using UnityEngine;
using log4net;

public class RefreshMarketPopup : AbstractPopupController
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(RefreshMarketPopup));

    private const string prefabPath = "UIScreensTemp/Popup/RefreshMarketPopup";

    [SerializeField]
    TextMeshProUGUI RefreshButtonText;

    /// <summary>
    /// These defaults are replaced by Init with the configured cost and currency.
    /// </summary>
    int Cost = 0;
    CurrencyType TheCurrencyType = CurrencyType.GOLD;

    /// <summary>
    /// Called with the store category name "gold" or "gems".
    /// </summary>
    System.Action<string> ScrollStoreToCategory;

    public static RefreshMarketPopup Create(System.Action<string> scrollStoreToCategory)
    {
        RefreshMarketPopup refreshMarketPopup = Instantiate(UnityEngine.Resources.Load<RefreshMarketPopup>(prefabPath)) as RefreshMarketPopup;
        refreshMarketPopup.Init(scrollStoreToCategory);
        refreshMarketPopup.CanExitWithNoResponse = true;
        return refreshMarketPopup;
    }

    public void Init(System.Action<string> scrollStoreToCategory)
    {
        ScrollStoreToCategory = scrollStoreToCategory;
        TheCurrencyType = MetaConstsManager.metaConsts.blackMarketRefreshCurrency();
        Cost = MetaConstsManager.metaConsts.blackMarketRefreshCost();
        // GOLD uses the soft-currency sprite tag and any other currency the hard one. With a cost
        // of 50, the localisation argument is the tag followed by "50".
        string currencySpriteString = TheCurrencyType == CurrencyType.GOLD ? "<sprite name=\"IconCurrencySoft\"> " : "<sprite name=\"IconCurrencyHard\"> ";
        RefreshButtonText.text = LocalisationManager.Instance.LookupString("store.blackmarket.refresh.yes", currencySpriteString + Cost);

    }

    public void RefreshButtonPressed()
    {
        if(CanAfford())
        {
            // The popup closes itself before the refresh is requested.
            CloseButtonPressed();
            BlackMarketManager.Instance.RefreshBlackMarket();
        }
        else
        {
            ShowNotEnoughCurrencyPopup();
        }
    }

    bool CanAfford()
    {
        // GOLD compares against Gold(); every other currency type compares against Gems(). The
        // cost counts as affordable when the balance equals it.
        return TheCurrencyType == CurrencyType.GOLD
            ? MonoSingletonAuto<ProfileManager>.Instance.Gold() >= Cost
            : MonoSingletonAuto<ProfileManager>.Instance.Gems() >= Cost;
    }
    
    void ShowNotEnoughCurrencyPopup()
    {
        string titleString = string.Empty;
        string descString = string.Empty;

        // Switching on the bool gives exactly two cases: gold texts for GOLD and gem texts for
        // everything else.
        switch (TheCurrencyType == CurrencyType.GOLD)
        {
            case true:
                titleString = LocalisationManager.Instance.LookupString("store.popup.notEnoughGold.title", new object[0]);
                descString = LocalisationManager.Instance.LookupString("store.popup.notEnoughGold.desc", new object[0]);
                break;
            case false:
                titleString = LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.title", new object[0]);
                descString = LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.desc", new object[0]);
                break;
        }

        GenericPopup popup = GenericPopup.LaunchTwoButtonPopup(titleString,
                                                                        descString,
                                                                        LocalisationManager.Instance.LookupString("store.popup.notEnough.button", new object[0]),
                                                                        "Cancel");
        popup.SetPrimaryButtonAction(() => {
            // This branch tests CurrencyType.SOFT rather than GOLD: SOFT scrolls the store to
            // "gold", and any other value scrolls it to "gems".
            if (TheCurrencyType == CurrencyType.SOFT)
            {
                ScrollStoreToCategory("gold");
            }
            else
            {
                ScrollStoreToCategory("gems");
            }
            // Both buttons close every open popup, not just the not-enough-currency popup.
            PopupManager.Instance.CloseAllPopups();
        });
        popup.SetSecondaryButtonAction(() => {
            PopupManager.Instance.CloseAllPopups();
        });
        PopupManager.LaunchPopup(popup, false);
    }
}
