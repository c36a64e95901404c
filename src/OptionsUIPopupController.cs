using Boot;
using TMPro;
using UnityEngine;

/// <summary>
/// The options popup, opened from the top bar (GlobalMenuController.OpenOptions): the game's version and the
/// player's id for support, sound and music on or off (kept on this device and told to the audio), notifications on
/// or off (kept in the profile), the game's language (LanguagesPopup), the player's name (NameEntryPopup), linking
/// the account to another device (LinkDeviceInfoPopup) and a support conversation.
/// </summary>
public class OptionsUIPopupController : AbstractPopupController
{
	private const string prefabPath = "UIScreensTemp/Popup/OptionsPopup";

	[SerializeField] private TextMeshProUGUI VersionLabel;
	[SerializeField] private TextMeshProUGUI PlayerIDLabel;
	[SerializeField] private LocalisedTextMeshPro SoundLabel;
	[SerializeField] private LocalisedTextMeshPro MusicLabel;
	[SerializeField] private LocalisedTextMeshPro NotificationsLabel;
	[SerializeField] private LocalisedTextMeshPro LanguageLabel;

	private const string SoundKey = "SoundOn";
	private const string MusicKey = "MusicOn";

	// The audio's event groups that the settings mute
	private const string SoundEvents = "SFX";
	private const string MusicEvents = "Music";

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
		Refresh();
	}

	/// <summary>Tells the audio the sound and music settings kept on this device (on unless turned off).</summary>
	public static void ApplyAudioSettings()
	{
		Fabric.EventManager.Instance.PostEvent(SoundEvents, Fabric.EventAction.SetVolume, IsOn(SoundKey) ? 1f : 0f);
		Fabric.EventManager.Instance.PostEvent(MusicEvents, Fabric.EventAction.SetVolume, IsOn(MusicKey) ? 1f : 0f);
	}

	private static bool IsOn(string setting)
	{
		return PlayerPrefs.GetInt(setting, 1) != 0;
	}

	private void Toggle(string setting)
	{
		PlayerPrefs.SetInt(setting, IsOn(setting) ? 0 : 1);
		PlayerPrefs.Save();
		ApplyAudioSettings();
		Refresh();
	}

	private void Refresh()
	{
		Profile profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
		Show(SoundLabel, IsOn(SoundKey) ? "options.sound.on" : "options.sound.off");
		Show(MusicLabel, IsOn(MusicKey) ? "options.music.on" : "options.music.off");
		Show(NotificationsLabel, profile != null && profile.PushNotifs > 0 ? "options.notifications.on" : "options.notifications.off");
		Show(LanguageLabel, "options.language");
	}

	private static void Show(LocalisedTextMeshPro label, string key)
	{
		label.LocalisedKey = key;
		label.Localise();
	}

	public void SoundButtonPressed()
	{
		Toggle(SoundKey);
	}

	public void MusicButtonPressed()
	{
		Toggle(MusicKey);
	}

	public void NotificationsButtonPressed()
	{
		Profile profile = MonoSingletonAuto<ProfileManager>.Instance.GetProfile();
		MonoSingleton<RemoteNotificationsManager>.Instance.EnableNotifications(profile == null || profile.PushNotifs == 0, enabled => Refresh());
	}

	public void LanguageButtonPressed()
	{
		PopupManager.LaunchPopup(LanguagesPopup.LaunchPopup(language =>
		{
			LocalisationManager.Instance.SetLanguage(language);
			Refresh();
		}), false);
	}

	public void NameButtonPressed()
	{
		PopupManager.LaunchPopup(NameEntryPopup.Launch(), false);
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
