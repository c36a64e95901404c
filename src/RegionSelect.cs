/*
 * Popup for picking a clan region; Launch instantiates the prefab, stores an optional callback and
 * lets the popup close without an answer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RegionSelect : AbstractPopupController
{

    const string prefabPath = "UIScreensTemp/Popup/Clans/ClanRegionPopup";


    public delegate void UpdateRegion(ClanRegion languageToChange);

    private Sprite imageToChange;
    private UpdateRegion onChangeDel;

    public static RegionSelect Launch(UpdateRegion del = null)
    {
        var popup = Instantiate(Resources.Load<RegionSelect>(prefabPath));
        popup.onChangeDel = del;
        popup.CanExitWithNoResponse = true;
        return popup;
    }

    public override void CloseButtonPressed()
    {
        // Stops the global menu rendering over popups before the base close runs.
        MonoSingleton<GlobalMenuController>.Instance.RenderOverPopup(false);
        base.CloseButtonPressed();
    }

    public override void Close()
    {
        Destroy(gameObject);
    }

    public void RegionButtonPressed(int language)
    {
        if (onChangeDel != null)
        {
            // The button's int is cast straight to ClanRegion, then the popup closes whether or
            // not a callback was set.
            onChangeDel((ClanRegion)language);
        }

        CloseButtonPressed();
    }
}
