using System;
using UnityEngine;

/// <summary>
/// The language list popup (a clan's language, the game's in the options): its buttons send the LocalisationManager.SupportedLanguage number
/// they stand for; the choice goes to the callback and the popup closes.
/// </summary>
public class LanguagesPopup : AbstractPopupController
{
    const string prefabPath = "UIScreensTemp/Popup/LanguagesPopup";

    private Action<LocalisationManager.SupportedLanguage> onChange;

    public static LanguagesPopup LaunchPopup(Action<LocalisationManager.SupportedLanguage> del = null)
    {
        var popup = Instantiate(Resources.Load<LanguagesPopup>(prefabPath));
        popup.onChange = del;
        popup.CanExitWithNoResponse = true;
        return popup;
    }

    public void LanguageButtonPressed(int language)
    {
        if (onChange != null)
        {
            onChange((LocalisationManager.SupportedLanguage)language);
        }

        CloseButtonPressed();
    }
}
