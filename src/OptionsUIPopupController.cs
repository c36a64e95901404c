using Boot;
using TMPro;
using UnityEngine;

/// <summary>
/// The options popup, opened from the top bar (GlobalMenuController.OpenOptions): the game's version and the
/// player's id for support, linking the account to another device (LinkDeviceInfoPopup) and a support conversation.
/// </summary>
public class OptionsUIPopupController : AbstractPopupController
{
	private const string prefabPath = "UIScreensTemp/Popup/OptionsPopup";

	[SerializeField] private TextMeshProUGUI VersionLabel;
	[SerializeField] private TextMeshProUGUI PlayerIDLabel;

	public static OptionsUIPopupController Create()
	{
		OptionsUIPopupController popup = Instantiate(Resources.Load<OptionsUIPopupController>(prefabPath));
		return popup;
	}

	private void Start()
	{
		if (VersionLabel != null)
		{
			VersionLabel.text = Application.version;
		}
		if (PlayerIDLabel != null)
		{
			PlayerIDLabel.text = MonoSingletonAuto<ProfileManager>.Instance.AdminID() ?? string.Empty;
		}
	}

	public void LinkDeviceButtonPressed()
	{
		PopupManager.LaunchPopup(LinkDeviceInfoPopup.Create(), false);
	}

	public void SupportButtonPressed()
	{
		if (BootManager.help != null)
		{
			BootManager.help.showConversation(BootManager.GatherGenericProperties("support", "Options", null, null, new string[] { "support" }));
		}
	}

	public override void SetInteractive(bool isInteractive)
	{
	}

	public override void Close()
	{
		Destroy(gameObject);
	}
}
