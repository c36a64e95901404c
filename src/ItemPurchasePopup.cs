/*
 * Purchase confirmation popup showing a title, a cost, a card sprite and an optional quantity.
 * Callers attach a buy action and a close action by chaining. LaunchPurchasePopup instantiates the
 * prefab and runs Setup, and each button handler closes the popup and then invokes its attached
 * action.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class ItemPurchasePopup : AbstractPopupController 
{
    const string prfabPath = "UIScreensTemp/Popup/ItemPurchasePopup";
    
    [SerializeField] protected TextMeshProUGUI titleText;
	[SerializeField] protected TextMeshProUGUI costText;
    [SerializeField] protected TextMeshProUGUI quantityTest;
	[SerializeField] protected Image image;

    [SerializeField] private SpriteAtlasMap CardSprites;

    /// <summary>
    /// When true, the primary button leaves closing to the caller and only runs its action. It is
    /// set through SetClosedManually.
    /// </summary>
    private bool ClosedManually = false;
    
    private System.Action primaryActionResponse = null;
    private System.Action closeActionResponse = null;
    
    
    public override void Close()
    {
        GameObject.Destroy(gameObject);
    }

    public static ItemPurchasePopup LaunchPurchasePopup(string titleString, string costString, string imagePath)
    {
        ItemPurchasePopup dialog = GameObject.Instantiate<ItemPurchasePopup>(Resources.Load<ItemPurchasePopup>(prfabPath));
        dialog.Setup(titleString, costString, imagePath);
        return dialog;
    }

    protected void Setup(string titleString, string costString, string imagePath)
    {
        titleText.text = titleString;
		costText.text = costString;

        // The image path is used as a sprite name in the atlas map, not as a resource path.
        Sprite sprite = CardSprites.GetSpriteByName(imagePath);
		image.gameObject.SetActive(true);
        image.sprite = sprite;

        CanExitWithNoResponse = true;

    }

    public ItemPurchasePopup SetPrimaryButtonAction(System.Action del)
    {
        primaryActionResponse = del;
        return this; 
    }

    public ItemPurchasePopup SetCloseButtonAction(System.Action del)
    {
        closeActionResponse = del;
        return this;
    }

    public void OnPrimaryButtonPressed()
    {
        if (!ClosedManually)
        {
            CloseButtonPressed();
        }
        if(primaryActionResponse != null)
        {
            primaryActionResponse();
        }
    }

    public void OnCloseButtonPressd()
    {
        // Unlike the primary button, this always closes before running its action.
        CloseButtonPressed();
        if (closeActionResponse != null)
        {
            closeActionResponse();
        }
    }

    public void ShowQuantity(int quantity)
    {
        quantityTest.gameObject.SetActive(true);
        quantityTest.text = LocalisationManager.Instance.FormatIntToString(quantity, false);
    }

    public void ShowQuantity(string quantity)
    {
        // Text that isn't an integer is ignored. For example, "5" shows 5 formatted by the
        // localisation manager, while "five" leaves the quantity display untouched.
        int temp;

        if(int.TryParse(quantity, out temp))
        {
            ShowQuantity(temp);
        }

    }

    public void SetClosedManually(bool value)
    {
        ClosedManually = value;
    }
}
