using UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Use this GenericPopup derived class if your popup needs to contain nothing but the title and the description text.
/// </summary>
public class SimpleTextGenericPopup : GenericPopup
{
    [SerializeField]
    protected Text simpleTitleText;

    [SerializeField]
    protected Text simpledescriptionText;

    /// <summary>
    /// Writes to this class's own title and description fields. numButtons records how many buttons
    /// are in use.
    /// </summary>
    protected override void SetupTwoButtonPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText, string p_secondaryButtonText)
    {
        simpleTitleText.text = p_titleText;
        simpledescriptionText.text = p_descriptionText;
        primaryButtonText.text = p_primaryButtonText;
        secondaryButtonText.text = p_secondaryButtonText;
        numButtons = 2;
    }

    protected override void SetupOneButtonPopup(string p_titleText, string p_descriptionText, string p_primaryButtonText)
    {
        simpleTitleText.text = p_titleText;
        simpledescriptionText.text = p_descriptionText;
        primaryButtonText.text = p_primaryButtonText;
        numButtons = 1;
    }
}
