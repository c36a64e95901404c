/*
 * Entry point for device linking. It explains the process with platform-specific text and opens
 * the code-entry, code-generator or same-platform info popups.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LinkDeviceInfoPopup : AbstractPopupController 
{
	const string prefabPath = "UIScreensTemp/Popup/LinkDeviceInfoPopup";
    
	[SerializeField] private TextMeshProUGUI Description2;
	
	
	public static LinkDeviceInfoPopup Create( )
	{
		var dialog = Instantiate<LinkDeviceInfoPopup>(Resources.Load<LinkDeviceInfoPopup>(prefabPath));
            
		return dialog;
	}

	private void Start()
	{
		// Android gets the .gp key, and every other platform gets the .ios key.
		Description2.text = LocalisationManager.Instance.LookupString(Application.platform == RuntimePlatform.Android
			? "options.linkdevice.info.description2.gp"
			: "options.linkdevice.info.description2.ios");
	}

	public void EnterCodeButtonPressed()
	{
		// Entering a code needs a signed-in social user, so an unauthenticated player is sent
		// through sign-in first. After a successful sign-in the first scene is reloaded and this
		// popup closed, instead of opening the code-entry popup.
		if (!MonoSingleton<EPSUnitySocialHelper>.Instance.IsUserAuthenticated())
		{
			MonoSingleton<EPSUnitySocialHelper>.Instance.SignIn(delegate(bool authenticated, bool timeout, string id)
			{
				if (authenticated)
				{
					SceneManager.LoadScene(0);
					CloseButtonPressed();
				}
			}, EPSUnitySocialHelper.InitCallbackStage.AfterInitComplete, false);
		}
		else
		{
			PopupManager.LaunchPopup(LinkDeviceCodeEntryPopup.Create(), false);
		}
	}
	
	public void GetCodeButtonPressed()
	{
		PopupManager.LaunchPopup(LinkDeviceCodeGeneratorPopup.Create(), false);
	}
	
	public void SamePlatformInfoButtonPressed()
	{
		PopupManager.LaunchPopup(LinkDeviceSamePlatformInfoPopup.Create(), false);
	}
	

	public override void Close()
	{
		GameObject.Destroy(gameObject);
	}
}
