/*
 * Two-button alert whose body is localised with the current profile's name and whose title comes
 * from a fixed localisation key. Each button raises its own event, if anything subscribed, and
 * then closes the popup, so subscribers run before CloseButtonPressed.
 */
using UnityEngine;
using TMPro;

public class GameCenterAlertPopup : AbstractPopupController
{
    [SerializeField] public LocalisedTextMeshPro BodyText;
    [SerializeField] public TextMeshProUGUI Title;
    const string prefabPath = "UIScreensTemp/Popup/GameCenterAlertPopup";

    public delegate void OnButtonClickDel();
    public event OnButtonClickDel OnPositiveButtonClickSignal;
    public event OnButtonClickDel OnNegativeButtonClickSignal;

    public static GameCenterAlertPopup Launch()
    {
        GameCenterAlertPopup dialog = GameObject.Instantiate<GameCenterAlertPopup>(Resources.Load<GameCenterAlertPopup>(prefabPath));
        return dialog;
    }

    void Start()
    {
        if(BodyText != null)
        {
            BodyText.Localise(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().Name);
        }

        if(Title != null)
        {
            var key = string.Empty;

            key = "tutorial.merge.popup.title.gplay";
            
            Title.text = LocalisationManager.Instance.LookupString(key);
        }

        // This is set in Start rather than in Launch, so it holds only from the popup's first
        // frame, not as soon as Launch returns.
        base.CanExitWithNoResponse = false;
    }

    public void OnPositiveButtonClick()
    {
        if(OnPositiveButtonClickSignal != null)
        {
            OnPositiveButtonClickSignal();
        }
        CloseButtonPressed();
    }

    public void OnNegativeButtonClick()
    {
        if(OnNegativeButtonClickSignal != null)
        {
            OnNegativeButtonClickSignal();
        }
        CloseButtonPressed();
    }

    public override void Close()
    {
        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Left empty, so toggling interactivity has no effect on this popup.
    /// </summary>
    public override void SetInteractive(bool isInteractive) { }
}
