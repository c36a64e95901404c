/*
 * Shows one clan's details and its member list sorted by troop donations, with join, apply, leave,
 * edit, badge and report actions. Launch loads the prefab, stores the clan, the viewer's rank and
 * the region, then calls Setup. Setup fills the static labels, picks the member or guest buttons
 * by rank, and starts an asynchronous member request whose callback fills the scroll list. Setup
 * runs again after an edit, a join or a reload, and Clear removes the spawned rows before
 * rebuilding. Leaving closes every popup and clears the profile's cached clan and membership.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClanMemberInfoPopup : AbstractPopupController
{
	private enum TabSelected
	{
		Donations,
		Options
	}

	private const string prefabPath = "UIScreensTemp/Popup/Clans/ClanMemberInfoPopup";

	[SerializeField]
	private Text ClanName;

	[SerializeField]
	private Sprite DeactiveButton;

	[SerializeField]
	private Sprite ActiveButton;

	[SerializeField]
	private GameObject LoadingSpinner;

	[Space(10f)]
	[Header("Right panel")]
	private TextMeshProUGUI ClanLevel;

	[SerializeField]
	private TextMeshProUGUI MembersOnline;

	[SerializeField]
	private TextMeshProUGUI ClanCapacity;

	[SerializeField]
	private Text ClanMessage;

	[SerializeField]
	private TextMeshProUGUI BattleChips;

	[SerializeField]
	private TextMeshProUGUI DonationTotal;

	[SerializeField]
	private TextMeshProUGUI Type;

	[SerializeField]
	private TextMeshProUGUI Location;

	[SerializeField]
	private RectTransform ClanBadgeContainer;

	[SerializeField]
	private TextMeshProUGUI ApplyLabel;

	[Space(10f)]
	[Header("Scroll Box")]
	[SerializeField]
	private GameObject ContentScroll;

	[SerializeField]
	private CanvasGroup ScrollCanvasGroup;

	[SerializeField]
	private ClanInfoEntry HonorEntry;

	[SerializeField]
	private ClanInfoEntry DonationsEntry;

	[Space(10f)]
	[Header("Buttons")]
	[SerializeField]
	private Button JoinButton;

	[SerializeField]
	private Button LeaveButton;

	[SerializeField]
	private Button EditButton;

	[SerializeField]
	private Button ApplyButton;

	[SerializeField]
	private ClanBadge ClanBadgePrefab;

	private ClanBadge clanBadgePreview;

	private ClanBadge clanBadge;

	private ClanRegion clanRegion;

	private MetaCartel.Accessibility AccessType;

	private LocalisationManager.SupportedLanguage clanLanguage;

	private ClanMemberInfoPopup.TabSelected CurrentTab;

	private ClanMemberInfoPopup.TabSelected DefaultTab;

	public MetaCartel Clan;

	private MetaCartelRank rank;

	private ClansRoot screenRoot;

	private bool ownClan;

	public static ClanMemberInfoPopup Launch(MetaCartel cartel, MetaCartelRank status)
	{
		ClanMemberInfoPopup clanMemberInfoPopup = UnityEngine.Object.Instantiate(Resources.Load<ClanMemberInfoPopup>(prefabPath));
		clanMemberInfoPopup.Clan = cartel;
		clanMemberInfoPopup.rank = status;
		// The region must be cast before Setup runs, because Setup builds the location key from
		// clanRegion.
		clanMemberInfoPopup.clanRegion = (ClanRegion)cartel.Region;
		clanMemberInfoPopup.Setup();
		// screenRoot is looked up after Setup. Setup does not read it; only the later join, leave
		// and edit callbacks do.
		clanMemberInfoPopup.screenRoot = UnityEngine.Object.FindObjectOfType<ClansRoot>();
		MonoSingleton<GlobalMenuController>.Instance.RenderOverPopup(false);
		return clanMemberInfoPopup;
	}

	/// <summary>
	/// Counts how many of the profile's cached cartel members the friends service reports as
	/// active, then formats the label as online over total, for example 3 and 25.
	/// </summary>
	private void UpdateActivityStatus()
	{
		MetaID[] memberIDs = (from m in MonoSingletonAuto<ProfileManager>.Instance.GetCartelMembers(true)
			select m.ProfileID).ToArray();
		int onlineCount = FriendsManager.Instance.CountActivePlayers(memberIDs);
		MembersOnline.text = LocalisationManager.Instance.LookupString("social.clans.info.online", onlineCount, memberIDs.Length);
	}

	public void Setup()
	{
		// DefaultTab is never assigned, so it holds Donations, the enum's first member, and every
		// Setup resets to that tab.
		CurrentTab = DefaultTab;
		// ownClan is true only when this clan's ID equals the profile's CartelUID. It gates the
		// online label and the rows' last-login text, and it is passed to GetCartelMembers.
		ownClan = Clan.InternalID.Equals(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID);
		ClanName.text = (string)Clan.Name;
		UpdateActivityStatus();
		ClanCapacity.text = LocalisationManager.Instance.LookupString("social.clans.info.capacity", Clan.NumMembers, MetaConstsManager.metaConsts.CartelMaxMembers);
		ClanMessage.text = (string)Clan.Motto;
		BattleChips.text = LocalisationManager.Instance.FormatIntToString(Clan.Trophies);
		Location.text = LocalisationManager.Instance.LookupString($"common.region.{clanRegion}");
		Type.text = LocalisationManager.Instance.LookupString((Clan.Access == MetaCartel.Accessibility.InviteOnly) ? "social.clans.type.invite" : "social.clans.type.open");
		MembersOnline.gameObject.SetActive(ownClan);
		HonorEntry.gameObject.SetActive(false);
		DonationsEntry.gameObject.SetActive(false);
		// Join stays interactable only below capacity: 24 of 25 members allows it, 25 of 25 does
		// not. JoinClanButtonpressed repeats this check.
		JoinButton.interactable = Clan.NumMembers < MetaConstsManager.metaConsts.CartelMaxMembers;
		// Any of the four membership ranks gets the member layout. Every other rank, including the
		// Unknown rank passed from a clan preview, gets the guest layout.
		switch (rank)
		{
		case MetaCartelRank.Leader:
		case MetaCartelRank.CoLeader:
		case MetaCartelRank.Elder:
		case MetaCartelRank.Member:
			SetupMember(rank);
			break;
		default:
			SetupGuest();
			break;
		}
		LoadingSpinner.SetActive(value: true);
		// The spinner stays visible until the member request answers. The callback null-checks it
		// in case the popup was destroyed while waiting.
		LoadData(delegate(bool error)
		{
			if (!error)
			{
				PopulateScroll();
				// This runs again after a successful load. The first call in Setup counted
				// whatever members were cached before the request.
				UpdateActivityStatus();
			}
			if (LoadingSpinner != null)
			{
				LoadingSpinner.SetActive(value: false);
			}
		});
		clanLanguage = (LocalisationManager.SupportedLanguage)Clan.Language;
		SetBadges();
	}

	private void SetBadges()
	{
		clanBadge = UnityEngine.Object.Instantiate(ClanBadgePrefab);
		clanBadge.Init(Clan.Icon);
		clanBadge.SetAndStretchToParentSize(ClanBadgeContainer);
	}

	/// <summary>
	/// Hides every action first. It then shows Join for an open clan if the player has no clan, or
	/// Apply for any other access type if the player has no clan. A player already in a clan sees
	/// neither button.
	/// </summary>
	private void SetupGuest()
	{
		LeaveButton.gameObject.SetActive(false);
		EditButton.gameObject.SetActive(false);
		bool isInAClan = ClansManager.IsInAClan();
		ApplyButton.gameObject.SetActive(false);
		JoinButton.gameObject.SetActive(false);
		if (Clan.Access == MetaCartel.Accessibility.Open && !isInAClan)
		{
			JoinButton.gameObject.SetActive(true);
			return;
		}
		if (!isInAClan)
		{
			ApplyButton.gameObject.SetActive(true);
		}
		// An application already pending for this very clan disables Apply and relabels it as
		// sent. This check runs whether or not Apply is shown.
		string pendingApplication = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PendingApplication;
		if (!string.IsNullOrEmpty(pendingApplication) && (MetaID)pendingApplication == Clan.InternalID)
		{
			ApplyButton.interactable = false;
			ApplyLabel.text = LocalisationManager.Instance.LookupString("social.clans.info.sent");
		}
	}

	private void SetupMember(MetaCartelRank rank)
	{
		LeaveButton.gameObject.SetActive(true);
		JoinButton.gameObject.SetActive(false);
		EditButton.gameObject.SetActive(ClansManager.Instance.CanEditClan(rank));
		ApplyButton.gameObject.SetActive(false);
	}

	public override void CloseButtonPressed()
	{
		MonoSingleton<GlobalMenuController>.Instance.RenderOverPopup(false);
		base.CloseButtonPressed();
	}

	public override void Close()
	{
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Asks for confirmation first. Only a successful leave request runs OnLeaveClan, so a failed
	/// request leaves this popup open.
	/// </summary>
	public void LeaveClanButtonPressed()
	{
		GenericPopup genericPopup = GenericPopup.LaunchTwoButtonSimpleTextPopup(LocalisationManager.Instance.LookupString("social.clans.info.leave.title"), LocalisationManager.Instance.LookupString("social.clans.info.leave.body", Clan.Name), LocalisationManager.Instance.LookupString("common.yes"), "Cancel");
		genericPopup.SetPrimaryButtonAction(delegate
		{
			ClansManager.Instance.RequestClanLeave(delegate(bool error)
			{
				if (!error)
				{
					OnLeaveClan();
				}
			}, false);
		});
		PopupManager.LaunchPopup(genericPopup);
	}

	public void EditClanPressed()
	{
	}

	public void JoinClanButtonpressed()
	{
		// Capacity is rechecked against the count held in Clan, so a press on a full clan does
		// nothing.
		if (Clan.NumMembers < MetaConstsManager.metaConsts.CartelMaxMembers)
		{
			ClansManager.Instance.RequestJoinClan(Clan.InternalID, delegate(bool error)
			{
				if (!error)
				{
					OnClanJoin();
				}
			});
		}
	}

	/// <summary>
	/// If an application to a different clan is already pending, a confirmation popup appears
	/// before applying. With no pending application, or one for this same clan, it applies at once.
	/// </summary>
	public void ApplyButtonPressed()
	{
		if (!string.IsNullOrEmpty(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PendingApplication) && (MetaID)MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PendingApplication != Clan.InternalID)
		{
			GenericPopup genericPopup = GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("social.clans.pending.title"), LocalisationManager.Instance.LookupString("social.clans.pending.body"), LocalisationManager.Instance.LookupString("common.yes"), "Cancel");
			genericPopup.SetPrimaryButtonAction(delegate
			{
				ApplyToClan();
			});
			PopupManager.LaunchPopup(genericPopup);
		}
		else
		{
			ApplyToClan();
		}
	}

	private void ApplyToClan()
	{
		// Apply is disabled before the request is sent, so a second press cannot fire another
		// request while this one is waiting.
		ApplyButton.interactable = false;
		ClansManager.Instance.RequestClanInvite(Clan.InternalID, delegate(bool error)
		{
			UnityEngine.Debug.Log(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PendingApplication + "error : " + error);
			ApplyButton.interactable = false;
			ApplyLabel.text = LocalisationManager.Instance.LookupString("social.clans.info.sent");
		});
	}

	public void DonationsTabPressed()
	{
		// The list is rebuilt only when the selected tab actually changes.
		if (CurrentTab != ClanMemberInfoPopup.TabSelected.Donations)
		{
			CurrentTab = ClanMemberInfoPopup.TabSelected.Donations;
			PopulateScroll();
		}
	}

	/// <summary>
	/// Opens the create-clan popup in edit mode, preloaded with Clan. A successful result is copied
	/// back through OnClanUpdated.
	/// </summary>
	public void EditTabPressed()
	{
		CreateClanPopup createClanPopup = CreateClanPopup.Launch();
		createClanPopup.Init(CreateClanPopup.PopupMode.Edit, delegate(bool error, ClanCreationStruct data)
		{
			if (!error)
			{
				OnClanUpdated(data);
			}
		}, Clan);
		PopupManager.LaunchPopup(createClanPopup);
	}

	private void PopulateScroll()
	{
		// A null EditButton works as a check that the popup still exists when the member request
		// returns. Otherwise, old rows are cleared before new ones are added.
		if (!(EditButton == null))
		{
			Clear();
			EditButton.image.sprite = ActiveButton;
			EditButton.interactable = true;
			PopulateDonationsEntries();
		}
	}

	/// <summary>
	/// Rows are ordered by donations, highest first, with a higher Rank value breaking ties; two
	/// members with 40 donations each list the higher rank first. Each row is a clone of the hidden
	/// DonationsEntry template, and the running sum feeds the total label.
	/// </summary>
	private void PopulateDonationsEntries()
	{
		MetaCartelRank clanRank = ClansManager.Instance.GetClanRank(Clan);
		bool canEdit = ClansManager.Instance.CanEditRanks(clanRank);
		long donationTotal = 0L;
		foreach (MetaCartelMember item in from x in MonoSingletonAuto<ProfileManager>.Instance.GetCartelMembers(ownClan)
			orderby x.TroopDonations descending, x.Rank descending
			select x)
		{
			if (DonationsEntry == null)
			{
				// Stops without setting the total if the template has been destroyed.
				return;
			}
			ClanInfoEntry clanInfoEntry = UnityEngine.Object.Instantiate(DonationsEntry);
			clanInfoEntry.Init(item, (int)item.TroopDonations, canEdit, this, ownClan, Clan);
			clanInfoEntry.gameObject.SetActive(value: true);
			// worldPositionStays false keeps the template's local layout values under the scroll
			// content instead of preserving its world position.
			clanInfoEntry.transform.SetParent(ContentScroll.gameObject.transform, worldPositionStays: false);
			donationTotal += item.TroopDonations;
		}
		DonationTotal.text = LocalisationManager.Instance.FormatIntToString(donationTotal);
	}

	private void LoadData(ServerDataManager.ServerResponseDel del)
	{
		ClansManager.Instance.RequestClanMembers(Clan.InternalID, del);
	}

	/// <summary>
	/// Copies the edited fields into Clan, encoding the name and motto, and updates clanRegion
	/// before rerunning Setup, because Setup reads it for the location label. The clans screen is
	/// then refreshed if it was found.
	/// </summary>
	private void OnClanUpdated(ClanCreationStruct data)
	{
		Clan.Name = (MetaUTF8String)MetaUTF8String.Encode(data.Name);
		Clan.Motto = (MetaUTF8String)MetaUTF8String.Encode(data.Description);
		Clan.Icon = data.Icon;
		Clan.Access = data.Access;
		Clan.Language = data.Language;
		Clan.Region = data.Region;
		clanRegion = (ClanRegion)data.Region;
		Setup();
		if (screenRoot != null)
		{
			screenRoot.ShowAndLoadMyClanData();
		}
	}

	/// <summary>
	/// Refreshes the clans screen first, then closes every popup, including this one. Finally it
	/// drops the profile's cached clan and membership, so checks such as InfoButtonPressed see no
	/// local membership.
	/// </summary>
	private void OnLeaveClan()
	{
		if (screenRoot != null)
		{
			screenRoot.ShowAndLoadMyClanData();
		}
		PopupManager.Instance.CloseAllPopups();
		MonoSingletonAuto<ProfileManager>.Instance.CartelData = null;
		MonoSingletonAuto<ProfileManager>.Instance.CartelMember = null;
	}

	/// <summary>
	/// Clears the rows, fetches the player's own clan data, then requests the clan leaderboard
	/// inside that callback. The rank is adopted and Setup rerun only when the first request
	/// succeeded and a local membership now exists; Setup then shows the member layout.
	/// </summary>
	private void OnClanJoin()
	{
		Clear();
		ClansManager.Instance.RequestOwnData(delegate(bool error)
		{
			MonoSingletonAuto<ProfileManager>.Instance.RequestClanLB(delegate(bool error2)
			{
				if (!error && MonoSingletonAuto<ProfileManager>.Instance.CartelMember != null)
				{
					if (screenRoot != null)
					{
						screenRoot.ShowAndLoadMyClanData();
					}
					rank = MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank;
					Setup();
					LogClanJoin(error);
				}
			});
		});
	}

	private void LogClanJoin(bool error)
	{
		AnalyticsEvents.ClanEvent eventData = AnalyticsEvents.ClanEvent.ClanAccount("join", null, null);
		MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.ClanAccount);
		MonoSingletonAuto<Analytics>.Instance.Send(eventData, null);
	}

	/// <summary>
	/// Replaces Clan with the profile's cached clan data, then clears and rebuilds the popup.
	/// Member rows call this after a rank change, and membership feed entries call it too.
	/// </summary>
	public void ReloadClanData()
	{
		Clan = MonoSingletonAuto<ProfileManager>.Instance.CartelData;
		Clear();
		Setup();
	}

	/// <summary>
	/// Only active children are destroyed. An inactive child under the content, such as a template
	/// hidden by Setup, survives the sweep.
	/// </summary>
	private void Clear()
	{
		try
		{
			List<GameObject> list = new List<GameObject>();
			foreach (Transform item in ContentScroll.gameObject.transform)
			{
				if (item.gameObject.activeSelf)
				{
					list.Add(item.gameObject);
				}
			}
			foreach (GameObject entry in list)
			{
				UnityEngine.Object.Destroy(entry);
			}
		}
		catch (Exception)
		{
		}
	}

	/// <summary>
	/// The chosen icon is written to the profile's cached clan data, not to Clan. The preview badge
	/// is redrawn when present, and the main badge is always redrawn.
	/// </summary>
	public void SelectBadgePressed()
	{
		UI.Screens.ClanBadgeConstructPopup popup = UI.Screens.ClanBadgeConstructPopup.Create(MonoSingletonAuto<ProfileManager>.Instance.CartelData.Icon, delegate(long icon)
		{
			MonoSingletonAuto<ProfileManager>.Instance.CartelData.Icon = icon;
			if (clanBadgePreview != null)
			{
				clanBadgePreview.Init(icon);
			}
			clanBadge.Init(icon);
		});
		PopupManager.LaunchPopup(popup);
	}

	public void OnReportPressed()
	{
		// The clan's name and internal ID identify the offender in a name-abuse report.
		ReportDesc desc = new ReportDesc
		{
			type = ReportType.ClanNameAbuse,
			offenderName = (string)Clan.Name,
			offenderID = (string)Clan.InternalID
		};
		ReportMessagePopup.DisplayPopup(desc, null);
	}
}
