/*
 * Shows a purchase popup for a black market chest offer. Init looks up the chest definition from
 * the offer's CardFID and fills the title, the remaining purchase count and the cost. It then
 * picks the art: a sprite named by the offer, or the definition's default chest. It also shows an
 * optional contents message, an optional featured card image and an optional rarity effect prefab.
 * Pressing the primary button once closes the popup and then runs the registered action, and Close
 * sets the flag that IsExitAnimationFinished reports.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Action = System.Action;

[RequireComponent(typeof(CanvasGroup))]
public class BlackMarketChestPurchasePopup : AbstractPopupController
{
    private const string prfabPath = "UIScreensTemp/Popup/BlackMarketChestPurchasePopup";

    #region UI fields
    [SerializeField] private TextMeshProUGUI Title;
    [SerializeField] private TextMeshProUGUI Remaining;
    [SerializeField] private TextMeshProUGUI Cost;
    [SerializeField] private TextMeshProUGUI ContentsText;
    [SerializeField] private UnityEngine.UI.Image CardImage;
    [SerializeField] private ChestAttachPoint ChestContainer;
    [SerializeField] private UnityEngine.UI.Image ChestImage;
    [SerializeField] private GameObject RarityVfxContainer;

    /// <summary>
    /// Sprite atlas that both the override chest sprite and the featured card image are looked up
    /// in by name.
    /// </summary>
    [SerializeField] private SpriteAtlasMap cardSprites;
    #endregion

    #region runtime variables
    private Action primaryAction;

    private bool purchaseButtonPressed;

    /// <summary>
    /// Set only in Close, after base.Close has returned.
    /// </summary>
    private bool exitAnimationFinished;
    #endregion

    public static BlackMarketChestPurchasePopup LaunchPurchasePopup(BlackMarketOffer data)
    {
        BlackMarketChestPurchasePopup popup = Instantiate(Resources.Load<BlackMarketChestPurchasePopup>(prfabPath));
        popup.Init(data);
        popup.CanExitWithNoResponse = true;

        return popup;
    }

    /// <summary>
    /// Populate UI elements
    /// </summary>
    protected void Init(BlackMarketOffer data)
    {
        ChestCardDefinition def = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(data.CardFID);

        Title.text = LocalisationManager.Instance.LookupString(def.localisedName);

        int remaining = data.PurchaseLimit - data.PurchasedCount;
        // The singular key is used whenever one or fewer purchases remain, matching the card
        // popup.
        string locKey = remaining > 1 ? "store.blackmarket.purchase.remaining" : "store.blackmarket.purchase.remaining.singular";
        Remaining.text = LocalisationManager.Instance.LookupString(locKey, remaining);

        Cost.text = data.GetCost();

        // Attach chest sprite
        if (data.Display.ChestSprite != null)
        {
            // An offer-supplied chest sprite name takes priority; otherwise the chest art comes
            // from the definition through ChestContainer.
            ChestImage.sprite = cardSprites.GetSpriteByName(data.Display.ChestSprite);
            ChestImage.enabled = true;
        }
        else  // Use default chest art
        {
            ChestContainer.AttachChest(def, false);

        }

        // Display custom contents message, if any
        if (data.Display.ContentsLocKey != null)
        {
            // Without a contents key, ContentsText keeps whatever text the prefab holds.
            ContentsText.text = LocalisationManager.Instance.LookupString(data.Display.ContentsLocKey);
        }

        // Show card image, if any
        if(data.Display.CardFID != null)
        {
            // The featured card is looked up separately from the chest itself, by the display's
            // own CardFID.
            CardDefinition cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(data.Display.CardFID);

            // Instantiate a card for getting the imagepath
            var cardRef = new FrontendCardReference(cardDef, true);

            // The reference is built only to get its ImagePath, which names the sprite in the
            // atlas.
            CardImage.sprite = cardSprites.GetSpriteByName(cardRef.ImagePath);
        }
        else
        {
            // Hide card image
            CardImage.gameObject.SetActive(false);
        }

        // Add any rarity VFX
        if (!string.IsNullOrEmpty(data.Display.PopupRarityVFX))
        {
            // The effect name is appended to a fixed Resources folder; if no prefab is found, no
            // effect is added and no error is raised.
            GameObject obj = Resources.Load<GameObject>("StoreAssets/Prefabs/Pfx/" + data.Display.PopupRarityVFX);
            if (obj != null)
            {
                // Instance and parent to the container
                Instantiate(obj, RarityVfxContainer.transform);
            }
        }
    }


    public override void Close()
    {
        base.Close();
        // Callers can poll IsExitAnimationFinished to find out when Close has run.
        exitAnimationFinished = true;
    }

    public bool IsExitAnimationFinished()
    {
        return exitAnimationFinished;
    }


    public void SetPrimaryButtonAction(Action del)
    {
        primaryAction = del;
    }


    public void OnPrimaryButtonPressed()
    {
        // Only the first press counts, because the latch is never reset.
        if (purchaseButtonPressed)
        {
            return;
        }

        purchaseButtonPressed = true;
        // The popup starts closing before the purchase action runs.
        CloseButtonPressed();
        primaryAction();
    }
}
