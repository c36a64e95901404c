/*
 * Shows a transfer code for linking another device, with a countdown until it expires. Initialise
 * reuses the profile's code while it is still valid and otherwise requests a new one, showing
 * placeholder text until the reply arrives. Update then refreshes the countdown each frame while
 * the shown text matches the current code.
 */
using TMPro;
using UnityEngine;

public class LinkDeviceCodeGeneratorPopup : AbstractPopupController 
{
	const string prefabPath = "UIScreensTemp/Popup/LinkDeviceCodeGeneratorPopup";
    
	[SerializeField] private TextMeshProUGUI LinkCodeText;
	[SerializeField] private TextMeshProUGUI LinkCodeTimer;
	
	public static LinkDeviceCodeGeneratorPopup Create( )
	{
		var dialog = Instantiate<LinkDeviceCodeGeneratorPopup>(Resources.Load<LinkDeviceCodeGeneratorPopup>(prefabPath));
		dialog.Initialise();
            
		return dialog;
	}

	private void Initialise()
	{
		if (MonoSingletonAuto<ProfileManager>.Instance.TransferCode != null && MonoSingletonAuto<ProfileManager>.Instance.TransferCode.ValidTill.IsInTheFuture())
		{
			RenderCode();
		}
		else
		{
			LinkCodeText.text = "Generating Code...";
			LinkCodeTimer.text = string.Empty;
			MonoSingletonAuto<ProfileManager>.Instance.RequestGenerateCode(delegate(bool err)
			{
				if (!err)
				{
					RenderCode();
				}
				else
				{
					LinkCodeText.text = "Code Generation Failed";
				}
			});
		}
	}

	private void Update()
	{
		// The text check keeps the placeholder and failure messages from being overwritten by a
		// timer for a code that isn't displayed.
		if (MonoSingletonAuto<ProfileManager>.Instance.TransferCode != null && LinkCodeText.text == MonoSingletonAuto<ProfileManager>.Instance.TransferCode.Code)
		{
			if (MonoSingletonAuto<ProfileManager>.Instance.TransferCode.ValidTill.IsInTheFuture())
			{
				// Duration makes the span non-negative before it is formatted.
				LinkCodeTimer.text = LocalisationManager.Instance.MakeTime(MonoSingletonAuto<ProfileManager>.Instance.TransferCode.ValidTill.SpanToServer().Duration(), true);
			}
			else
			{
				LinkCodeTimer.text = "Code is no longer valid";
			}
		}
	}

	/// <summary>
	/// Assumes TransferCode is set. It is called only after the validity check or a successful
	/// generate request.
	/// </summary>
	private void RenderCode()
	{
		LinkCodeText.text = MonoSingletonAuto<ProfileManager>.Instance.TransferCode.Code;
		LinkCodeTimer.text = LocalisationManager.Instance.MakeTime(MonoSingletonAuto<ProfileManager>.Instance.TransferCode.ValidTill.SpanToServer().Duration(), true);
	}

	public void TapLinkCode()
	{
		// Opens the on-screen keyboard prefilled with the code only while the code is still valid.
		if (MonoSingletonAuto<ProfileManager>.Instance.TransferCode != null && MonoSingletonAuto<ProfileManager>.Instance.TransferCode.ValidTill.IsInTheFuture())
		{
			TouchScreenKeyboard.Open(MonoSingletonAuto<ProfileManager>.Instance.TransferCode.Code);
		}
	}
	

	public override void Close()
	{
		GameObject.Destroy(gameObject);
	}
}
