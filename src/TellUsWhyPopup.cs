/*
 * Feedback popup loaded from Resources that cannot be dismissed without a response. Sending
 * feedback opens a help conversation tagged "user_feedback", and every button closes all popups.
 */
using Boot;
using UnityEngine;

public class TellUsWhyPopup : AbstractPopupController 
{
	private const string prefabPath = "UIScreensTemp/Popup/TellUsWhyPopup";
	
	public static TellUsWhyPopup Launch()
	{
		var newPopup = Instantiate(Resources.Load<TellUsWhyPopup>(prefabPath));
		// Stops the popup from being closed without a response.
		newPopup.CanExitWithNoResponse = false;
		return newPopup;
	}

	public void SendFeedback()
	{
		BootManager.help.showConversation(BootManager.GatherGenericProperties("user_feedback", "Refused to rate", null, null, new string[] { "user_feedback" }));
		PopupManager.Instance.CloseAllPopups();
	}
	
	public override void CloseButtonPressed()
	{
		PopupManager.Instance.CloseAllPopups();
	}

	public void Refuse()
	{
		PopupManager.Instance.CloseAllPopups();
	}

}
