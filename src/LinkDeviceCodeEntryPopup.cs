/*
 * Lets the player enter a device-link code and asks the profile manager to transfer the profile to
 * this device's social account. On failure it shows one of three error sections, picked from the
 * server error string. On success it deletes the local UID file, closes all popups and reloads the
 * first scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LinkDeviceCodeEntryPopup : AbstractPopupController 
{
	const string prefabPath = "UIScreensTemp/Popup/LinkDeviceCodeEntryPopup";
    
	[SerializeField] private TMP_InputField LinkCodeText;
	[SerializeField] private GameObject InvalidCodeSection;
	[SerializeField] private GameObject SamePlatformSection;
	[SerializeField] private GameObject NoPlatformSection;
	
	
	public static LinkDeviceCodeEntryPopup Create( )
	{
		var dialog = Instantiate<LinkDeviceCodeEntryPopup>(Resources.Load<LinkDeviceCodeEntryPopup>(prefabPath));
		dialog.Initialise();
            
		return dialog;
	}

	private void Initialise()
	{
		InvalidCodeSection.SetActive(false);
		NoPlatformSection.SetActive(false);
		SamePlatformSection.SetActive(false);
	}

	public void SubmitCode()
	{
		// Every error section is hidden before each submission, so only the result of the latest
		// attempt shows.
		InvalidCodeSection.SetActive(false);
		NoPlatformSection.SetActive(false);
		SamePlatformSection.SetActive(false);
		
		MonoSingletonAuto<ProfileManager>.Instance.RequestTransferProfile(LinkCodeText.text, MonoSingleton<EPSUnitySocialHelper>.Instance.GetUserID(), MonoSingletonAuto<ProfileManager>.Instance.GetLoginHandlerAuthProvider(), delegate(bool err)
		{
			if(err)
			{
				if (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() ==
				    ServerDataManager.ServerErrorType.LinkError)
				{
					// Takes the text after the first '=' in the error string. For example, an
					// error ending in "=2" shows the invalid-code section, and any value other
					// than 1, 2 or 3 shows none.
					switch (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString().Split('=')[1])
					{
						case "1":
							NoPlatformSection.SetActive(true);
							break;
						case "2":
							InvalidCodeSection.SetActive(true);
							break;
						case "3":
							SamePlatformSection.SetActive(true);
							break;
					}
					// Only link errors are cleared and the nonce rolled back. Other error types
					// leave the server error state as it is.
					MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
					MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce();
				}
			}
			else
			{
				MonoSingletonAuto<ServerDataManager>.Instance.DeleteUIDFile();
				PopupManager.Instance.CloseAllPopups();
				SceneManager.LoadScene(0);
			}
		});
	}
	

	public override void Close()
	{
		GameObject.Destroy(gameObject);
	}
}
