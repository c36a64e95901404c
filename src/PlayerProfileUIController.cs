/*
 * Fills the popup's labels from one of two sources. Create loads the prefab and calls Init, which
 * either reads a fetched peek or gathers the same values from ProfileManager's own profile and
 * clan data, and then hands both to Show. Show formats the numbers through LocalisationManager and
 * writes every label through SetText.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player profile popup: a player's name, avatar, clan, trophies and battle stats. Opened on the player's own
/// profile from the top bar (isMe, no peek: the profile is the one ProfileManager holds) and on another player's from
/// a clan, friend or chat entry once ProfileManager.RequestPeekProfile has fetched it (ProfileManager.ProfilePeek).
/// </summary>
public class PlayerProfileUIController : AbstractPopupController
{
	private const string prefabPath = "UIScreensTemp/Popup/PlayerProfilePopup";

	[SerializeField] private Image Avatar;
	[SerializeField] private TextMeshProUGUI PlayerNameLabel;
	[SerializeField] private TextMeshProUGUI ClanNameLabel;
	[SerializeField] private TextMeshProUGUI TrophiesLabel;
	[SerializeField] private TextMeshProUGUI HighestTrophiesLabel;
	[SerializeField] private TextMeshProUGUI WinsLabel;
	[SerializeField] private TextMeshProUGUI GamesPlayedLabel;
	[SerializeField] private TextMeshProUGUI WinStreakLabel;
	[SerializeField] private TextMeshProUGUI CardsFoundLabel;
	[SerializeField] private TextMeshProUGUI DonationsLabel;
	[SerializeField] private TextMeshProUGUI PlayerIDLabel;
	// Shown on the player's own profile only.
	[SerializeField] private GameObject MyProfileOnly;

	private bool isMe;
	private MetaProfilePeek profilePeek;

	/// <summary>The profile shown, or null for the player's own profile read from ProfileManager.</summary>
	public MetaProfilePeek ProfilePeek
	{
		get { return profilePeek; }
	}

	public static PlayerProfileUIController Create(bool isMe, MetaProfilePeek profilePeek)
	{
		PlayerProfileUIController popup = Instantiate(Resources.Load<PlayerProfileUIController>(prefabPath));
		popup.Init(isMe, profilePeek);
		return popup;
	}

	/// <summary>
	/// MyProfileOnly follows isMe alone, not whether a peek was passed.
	/// </summary>
	public void Init(bool isMe, MetaProfilePeek profilePeek)
	{
		this.isMe = isMe;
		this.profilePeek = profilePeek;

		if (profilePeek != null)
		{
			Show(profilePeek.Name, profilePeek.Avatar, profilePeek.CartelName, profilePeek.ChipCount, profilePeek.Stats,
				profilePeek.AdminID);
		}
		else
		{
			ProfileManager profileManager = MonoSingletonAuto<ProfileManager>.Instance;
			Profile profile = profileManager.GetProfile();
			// The clan label is empty when there is no clan data or the clan has no name; Name is
			// a MetaUTF8String, so .text gives the decoded text.
			string clanName = profileManager.CartelData != null && profileManager.CartelData.Name != null
				? profileManager.CartelData.Name.text
				: string.Empty;
			Show(profileManager.GetName(), profileManager.GetAvatarName(), clanName, profileManager.BattleChips(),
				profile != null ? profile.Stats : null, profileManager.AdminID());
		}

		if (MyProfileOnly != null)
		{
			MyProfileOnly.SetActive(isMe);
		}
	}

	private void Show(string playerName, string avatar, string clanName, long trophies, Profile.ProfileStats stats,
		string playerID)
	{
		LocalisationManager localisation = LocalisationManager.Instance;

		// With no avatar name, the prefab's sprite stays; a name that Resources.Load cannot find
		// sets the sprite to null.
		if (Avatar != null && !string.IsNullOrEmpty(avatar))
		{
			Avatar.sprite = Resources.Load<Sprite>(avatar);
		}
		SetText(PlayerNameLabel, playerName);
		SetText(ClanNameLabel, clanName);
		SetText(TrophiesLabel, localisation.FormatIntToString(trophies, false));
		SetText(PlayerIDLabel, playerID);

		// Without stats, a new ProfileStats with its default values fills the stat labels, so none
		// keeps the prefab's text.
		if (stats == null)
		{
			stats = new Profile.ProfileStats();
		}
		SetText(HighestTrophiesLabel, localisation.FormatIntToString(stats.HighestChips, false));
		SetText(WinsLabel, localisation.FormatIntToString(stats.PlayerWinCount, false));
		SetText(GamesPlayedLabel, localisation.FormatIntToString(stats.PlayerGamesPlayed, false));
		// Shows the larger of the longest and the current streak: longest 4 and current 6 gives 6,
		// while longest 7 and current 2 gives 7.
		SetText(WinStreakLabel, localisation.FormatIntToString(stats.LongestWinStreak > stats.WinStreak ? stats.LongestWinStreak : stats.WinStreak, false));
		SetText(CardsFoundLabel, localisation.FormatIntToString(stats.CardsFound, false));
		SetText(DonationsLabel, localisation.FormatIntToString(stats.TotalDonations, false));
	}

	/// <summary>
	/// Labels left unassigned in the prefab are skipped, and null text shows as empty.
	/// </summary>
	private static void SetText(TextMeshProUGUI label, string text)
	{
		if (label != null)
		{
			label.text = text ?? string.Empty;
		}
	}

	/// <summary>
	/// Doing nothing here leaves the popup taking input even while PopupManager's entrance shield
	/// is running.
	/// </summary>
	public override void SetInteractive(bool isInteractive)
	{
	}

	/// <summary>
	/// PopupManager calls this before NotifyClosed.
	/// </summary>
	public override void Close()
	{
		Destroy(gameObject);
	}
}
