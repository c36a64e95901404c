/*
 * Builds reusable dialogs with a title, a description and one or two buttons from four prefabs,
 * and callers chain button actions onto the returned popup. The static launchers swap default
 * button labels for localised strings, instantiate a prefab and call a virtual setup method, which
 * fills the text and records how many buttons exist. The simple-text launchers load the
 * SimpleTextGenericPopup subclass, so its setup overrides run instead. Button handlers close the
 * popup first, unless closing has been suppressed, and then run the stored action.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class GenericPopup : AbstractPopupController 
{
    const string twoButtonPrefabPath = "UIScreensTemp/Popup/GenericTwoButtonDialog";
    const string oneButtonPrefabPath = "UIScreensTemp/Popup/GenericOneButtonDialog";
    const string twoButtonSimpleTextPrefabPath = "UIScreensTemp/Popup/GenericSimpleTextTwoButtonDialog";
    const string oneButtonSimpleTextPrefabPath = "UIScreensTemp/Popup/GenericSimpleTextOneButtonDialog";

    [SerializeField] protected TextMeshProUGUI titleText;
    [SerializeField] protected TextMeshProUGUI descriptionText;
    [SerializeField] protected TextMeshProUGUI primaryButtonText;
    [SerializeField] protected TextMeshProUGUI secondaryButtonText;
    [SerializeField] private CanvasGroup group;

    private System.Action primaryActionResponse = null;
    private System.Action secondaryActionResponse = null;
    /// <summary>
    /// When true, the primary button runs its action without closing. The secondary button is
    /// unaffected.
    /// </summary>
    public bool DontCloseOnPrimaryFunction = false;
    
    /// <summary>
    /// Set to 1 or 2 by the setup methods, and stays 0 until one of them runs.
    /// </summary>
    protected int numButtons = 0;
    /// <summary>
    /// Set only by MakeUnclosable. When true, neither button closes the popup.
    /// </summary>
    private  bool  DontClose  = false;

    /// <summary>
    /// Same as LaunchTwoButtonPopup, except that neither button ever closes the dialog.
    /// </summary>
    public static GenericPopup LaunchTwoButtonPopupAndNeverClose(string p_titleText, string p_descriptionText, string p_primaryButtonText = "OK", string p_secondaryButtonText = "Cancel")
    {
        GenericPopup popup = LaunchTwoButtonPopup(p_titleText, p_descriptionText, p_primaryButtonText, p_secondaryButtonText);

        popup.MakeUnclosable();

        return popup;
    }

    public static GenericPopup LaunchTwoButtonPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText = "OK", string p_secondaryButtonText = "Cancel")
    {
        // Only the exact default labels are replaced, and the comparison is case-sensitive: "OK"
        // becomes the common.okay string, but a caller passing "ok" keeps that literal text.
        if (p_primaryButtonText.Equals("OK"))
        {
            p_primaryButtonText = LocalisationManager.Instance.LookupString("common.okay");
        }
        if (p_secondaryButtonText.Equals("Cancel"))
        {
            p_secondaryButtonText = LocalisationManager.Instance.LookupString("matchmaking.cancel");
        }

        GenericPopup dialog = GameObject.Instantiate<GenericPopup>(Resources.Load<GenericPopup>(twoButtonPrefabPath));
        dialog.SetupTwoButtonPopup(p_titleText, p_descriptionText, p_primaryButtonText, p_secondaryButtonText);
        return dialog;
    }
    
    public static GenericPopup LaunchOneButtonPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText = "Ok")
    {
        // The comparison is case-insensitive, so the default "Ok" matches and is replaced with the
        // common.okay string. Any other label is shown as given.
        if (p_primaryButtonText.Equals("OK", System.StringComparison.OrdinalIgnoreCase))
        {
            p_primaryButtonText = LocalisationManager.Instance.LookupString("common.okay");
        }

        GenericPopup dialog = GameObject.Instantiate<GenericPopup>(Resources.Load<GenericPopup>(oneButtonPrefabPath));
        dialog.SetupOneButtonPopup(p_titleText, p_descriptionText, p_primaryButtonText);
        return dialog; 
    }

    public static GenericPopup LaunchTwoButtonSimpleTextPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText = "OK", string p_secondaryButtonText = "Cancel")
    {
        if (p_primaryButtonText.Equals("OK"))
        {
            p_primaryButtonText = LocalisationManager.Instance.LookupString("common.okay");
        }
        if (p_secondaryButtonText.Equals("Cancel"))
        {
            p_secondaryButtonText = LocalisationManager.Instance.LookupString("matchmaking.cancel");
        }

        // Loads the SimpleTextGenericPopup prefab, so the virtual setup call below dispatches to
        // that subclass's override.
        SimpleTextGenericPopup dialog = GameObject.Instantiate<SimpleTextGenericPopup>(Resources.Load<SimpleTextGenericPopup>(twoButtonSimpleTextPrefabPath));
        dialog.SetupTwoButtonPopup(p_titleText, p_descriptionText, p_primaryButtonText, p_secondaryButtonText);
        return dialog;
    }

    public static GenericPopup LaunchOneButtonSimpleTextPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText = "Ok")
    {
        if (p_primaryButtonText.Equals("OK", System.StringComparison.OrdinalIgnoreCase))
        {
            p_primaryButtonText = LocalisationManager.Instance.LookupString("common.okay");
        }

        SimpleTextGenericPopup dialog = GameObject.Instantiate<SimpleTextGenericPopup>(Resources.Load<SimpleTextGenericPopup>(oneButtonSimpleTextPrefabPath));
        dialog.SetupOneButtonPopup(p_titleText, p_descriptionText, p_primaryButtonText);
        return dialog;
    }

    public GenericPopup SetPrimaryButtonAction(System.Action del)
    {
        primaryActionResponse = del;
        return this; 
    }
    public GenericPopup SetSecondaryButtonAction(System.Action del)
    {
        // Logs an error when fewer than two buttons were set up, but still stores the action.
        if (numButtons < 2)
        {
            Logger.Error("Attempted to secondary action on a OneButtonPrompt");
        }
        secondaryActionResponse = del;
        return this;
    }

    protected virtual void SetupTwoButtonPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText, string p_secondaryButtonText)
    {
        titleText.text = p_titleText;
        descriptionText.text = p_descriptionText;
        primaryButtonText.text = p_primaryButtonText;
        secondaryButtonText.text = p_secondaryButtonText;
        numButtons = 2;
    }

    protected virtual void SetupOneButtonPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText)
    {
        titleText.text = p_titleText;
        descriptionText.text = p_descriptionText;
        primaryButtonText.text = p_primaryButtonText;
        numButtons = 1;
    }

    protected void MakeUnclosable()
    {
        DontClose = true;
    }

    public void OnPrimaryButtonPressed()
    {
        // Closing is requested before the action runs, so an action that opens another popup does
        // so after this one has been asked to close.
        if (!DontClose && !DontCloseOnPrimaryFunction)
        {
            CloseButtonPressed();
        }

        if(primaryActionResponse != null)
        {
            primaryActionResponse();
        }
    }

    public void OnSecondaryButtonPressed()
    {
        if (!DontClose)
        {
            CloseButtonPressed();
        }
        if(secondaryActionResponse != null)
        {
            secondaryActionResponse();
        }
    }
    
    public override void SetInteractive(bool isInteractive)
    {
        // Turning off raycast blocking on the required CanvasGroup stops the popup's controls from
        // receiving pointer input.
        group.blocksRaycasts = isInteractive;
    }

    public override void Close()
    {
        GameObject.Destroy(gameObject);
    }
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(GenericPopup));

}
