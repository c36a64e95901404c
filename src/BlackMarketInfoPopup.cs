/*
 * Loads and instantiates the black market info prefab and allows it to be dismissed without a
 * response.
 */
using UnityEngine;
using Zeus.UI;

public class BlackMarketInfoPopup : AbstractPopupController
{
    private const string prefabPath = "UIScreensTemp/Popup/BlackMarketInfoPopup";

    /// <summary>
    /// Instantiate popup
    /// </summary>
    public static BlackMarketInfoPopup Create()
    {
        BlackMarketInfoPopup popup = Instantiate(Resources.Load<BlackMarketInfoPopup>(prefabPath));
        popup.CanExitWithNoResponse = true;
        return popup;
    }

}
