/*
 * Shows a consent popup whose header and body come from localisation keys set in the inspector,
 * and closes it only once the profile manager reports a successful terms confirmation. Launch
 * loads and instantiates the prefab and clears CanExitWithNoResponse. initialise then fills the
 * text through LocalisationDesc.apply.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

/// <summary>
/// Pairs a text component with a localisation key. apply writes the looked-up string, and the
/// overload passes its arguments to the lookup for formatting.
/// </summary>
[Serializable]
public class LocalisationDesc
{
    public TextMeshProUGUI textMeshPro;
    public string key = string.Empty;
    public void apply()
    {
        textMeshPro.text = LocalisationManager.Instance.LookupString(key);
    }
    public void apply(params object[] objects)
    {
        textMeshPro.text = LocalisationManager.Instance.LookupString(key, objects);
    }
}

public class GDPRPopupController : AbstractPopupController 
{
    const string prefabPath = "UIScreensTemp/Popup/GDPRPopup";

    [SerializeField] private LocalisationDesc newPlayerHeader;
    [SerializeField] private LocalisationDesc existingPlayerHeader;
    [SerializeField] private LocalisationDesc newPlayerBody;
    [SerializeField] private LocalisationDesc existingPlayerBody;
    
    public static GDPRPopupController Launch( )
    {
        GDPRPopupController dialog = GameObject.Instantiate<GDPRPopupController>(Resources.Load<GDPRPopupController>(prefabPath));
        dialog.CanExitWithNoResponse = false;
        return dialog;
    }

    public void initialise(bool newUser)
    {
        newPlayerHeader.apply();
        newPlayerBody.apply();
    }

    public void OnContinueButtonPressed()
    {
        // On error the callback does nothing, so the popup stays open and Continue can be pressed
        // again.
        MonoSingletonAuto<ProfileManager>.Instance.RequestToSConfirm(delegate(bool err)
        {
            if(!err)
            {
                CloseButtonPressed();
            }
        });
    }

    public void OnToSButtonPressed()
    {
        UnityEngine.Application.OpenURL("https://terms-of-service.dravetor.com/");
    }

    public override void Close()
    {
        GameObject.Destroy(gameObject);
    }
}
