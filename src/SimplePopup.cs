/// <summary>
/// Popup controller that adds nothing to AbstractPopupController.
/// </summary>
public class SimplePopup : AbstractPopupController
{
}
