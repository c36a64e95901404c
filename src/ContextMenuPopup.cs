/*
 * Holds descriptors for a shared context menu and the popup that shows it. Each ContextMenulDesc
 * subclass supplies the target's admin id and name from its own source. DisplayPopup creates the
 * popup from a Resources prefab, but only while none exists. initialise shows buttons according to
 * the visibleOptions flags, wires their listeners and clamps the menu inside the container. Button
 * handlers call ProfileManager and close the menu from their callbacks. onPopupClosed removes the
 * listeners, destroys the object and clears the static instance, so that a later call can open a
 * new menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UI.Screens;
using Zeus.UI;
using log4net;

/// <summary>
/// parent receives the instantiated popup. container bounds the clamping in setPosition and sets
/// the close overlay's size, so it must be non-null. A non-null reportMessage makes a report a chat
/// report.
/// </summary>
public abstract class ContextMenulDesc
{
	public RectTransform parent = null;
	public RectTransform container = null;
	public Vector3 desiredPosition = Vector3.zero;
	public ContextVisibleOptions visibleOptions = ContextVisibleOptions.None;
	public ReportDesc.Message reportMessage = null;

	public abstract string getAdminId ();
	public abstract string getName ();
}

public class DefaultContextDesc : ContextMenulDesc
{
	public MetaID targetMember;
	public string targetName;

	public override string getAdminId ()
	{
		// The return type is string, so MetaID must convert to string implicitly here.
		return targetMember;
	}

	public override string getName ()
	{
		return targetName;
	}
}

public class ClanContextMenuDesc : ContextMenulDesc
{
	public MetaCartelMember targetMember = null;
	public MetaCartel cartel = null;

	public System.Action OnRankChange = null;

	public override string getAdminId ()
	{
		return targetMember.AnalID;
	}

	public override string getName ()
	{
		return targetMember.Name;
	}
}

public class FriendContextMenuDesc : ContextMenulDesc
{
	public FriendsEntry friendEntry;

	public System.Action<FriendsEntry> friendRemoveCallback = null;

	public override string getAdminId ()
	{
		return friendEntry.adminID;
	}

	public override string getName ()
	{
		return friendEntry.name;
	}
}

public class ContextMenuPopup : AbstractPopupController
{
	private static readonly ILog Logger = LogManager.GetLogger (typeof (ContextMenuPopup));

	/// <summary>
	/// Only one menu exists at a time. DisplayPopup returns false while this is set.
	/// </summary>
	private static ContextMenuPopup instance = null;

	[SerializeField] private Button closeButton = null;
	[SerializeField] private Button profileButton = null;
	[SerializeField] private Button reportButton = null;
	[SerializeField] private Button removeFriendButton = null;
	[SerializeField]	private Button requestGoldButton = null;
	[SerializeField] private LeadershipOptions leaderOptions = null;

	[SerializeField] private RectTransform closeOverlayTransform = null;
	[SerializeField] private RectTransform contextOptionsTransform = null;
	[SerializeField] private TextMeshProUGUI playerNameText = null;

	private ContextMenulDesc contextDesc;
	
	private const string prefabPath = "UIScreensTemp/Popup/ContextMenuPopup";

	public static bool DisplayPopup (ContextMenulDesc desc, popupClosing closeCallback = null)
	{
		if (instance == null)
		{
			instance = Instantiate (Resources.Load<ContextMenuPopup> (prefabPath), desc.parent);
			instance.initialise (desc, closeCallback);

			instance.gameObject.SetActive (true);
			
			return true;
		}

		return false;
	}

	public static void ClosePopup ()
	{
		if (instance != null)
		{
			// Closing goes through the same method as the close button, rather than destroying the
			// object directly.
			instance.CloseButtonPressed ();
		}
	}

	public static bool isFlagSet (ContextVisibleOptions options, ContextVisibleOptions flag)
	{
		// Returns true if any bit of flag is present, e.g. options Clan|Friend with flag Friend
		// gives a nonzero result, so true.
		return ((options & flag) != 0);
	}

	public static void setFlag (ref ContextVisibleOptions options, ContextVisibleOptions flag, bool value)
	{
		if (value)
		{
			options |= flag;
		}
		else
		{
			// Clearing removes only the given bits and leaves the other flags unchanged.
			options &= ~flag;
		}
	}

	private void initialise (ContextMenulDesc desc, popupClosing closeCallback = null)
	{
		// Handlers run in subscription order, so this cleanup runs before the caller's
		// closeCallback.
		OnPopupClosing += onPopupClosed;

		if (closeCallback != null)
		{
			OnPopupClosing += closeCallback;
		}

		contextDesc = desc;

		leaderOptions.gameObject.SetActive (false);

		// Check to see if it is Clan related
		if (isFlagSet (desc.visibleOptions, ContextVisibleOptions.Clan) && MonoSingletonAuto<ProfileManager>.Instance.CartelMember != null)
		{
			// The Clan flag requires a ClanContextMenuDesc. With any other type, `as` yields null
			// and the cartel access that follows throws.
			ClanContextMenuDesc clanContext = desc as ClanContextMenuDesc;
			bool myClan = false;
			// myClan is true only when the player's own cartel has the same InternalID as the
			// target's cartel. The leader options need both that and the rank check.
			if (MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo (true) != null)
			{
				myClan = (MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo (true).InternalID == clanContext.cartel.InternalID);
			}

			leaderOptions.gameObject.SetActive (LeadershipOptions.canShowLeaderOptions (MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank, clanContext.targetMember) && myClan);
			// After a rank change, the caller's OnRankChange runs first and then the menu closes.
			leaderOptions.Init (MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank, clanContext.targetMember

			, () =>
			{
				if (clanContext.OnRankChange != null)
				{
					clanContext.OnRankChange ();
				}

				CloseButtonPressed ();
			});
		}

		playerNameText.text = desc.getName ();

		// Should we see the friends options
		removeFriendButton.gameObject.SetActive (false);
		if (isFlagSet (desc.visibleOptions, ContextVisibleOptions.Friend))
		{
			// The Friend flag likewise requires a FriendContextMenuDesc. The button stays visible
			// but disabled for FACEBOOK friends.
			FriendContextMenuDesc friendContext = desc as FriendContextMenuDesc;

			removeFriendButton.gameObject.SetActive (true);
			removeFriendButton.interactable = (friendContext.friendEntry.friendType != FriendType.FACEBOOK);
		}

		// Should we see send the gift button
		requestGoldButton.gameObject.SetActive (isFlagSet (desc.visibleOptions, ContextVisibleOptions.RequestGold));

		// Report button
		reportButton.gameObject.SetActive ((MetaID)desc.getAdminId () != MonoSingletonAuto<ProfileManager>.Instance.GetAnalID ());
		// The report button is hidden when the target is the local player. Otherwise
		// ReportMessagePopup decides whether it can be pressed.
		reportButton.interactable = ReportMessagePopup.canReportUser (desc.getAdminId ());

		// Button press callback
		profileButton.onClick.AddListener (onProfileButtonPressed);
		reportButton.onClick.AddListener (onReportButtonPressed);
		closeButton.onClick.AddListener (CloseButtonPressed);
		removeFriendButton.onClick.AddListener (onRemoveFriend);
		// Listeners are added on every initialise. cleanUp removes all of them before the object
		// is destroyed.
		requestGoldButton.onClick.AddListener (onSendRequest);

		// The menu is moved inside the container first. The close overlay is then laid over the
		// whole container.
		setPosition (desc.container, desc.desiredPosition);

		closeOverlayTransform.transform.position = desc.container.transform.position;
		closeOverlayTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Horizontal, desc.container.rect.width);
		closeOverlayTransform.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, desc.container.rect.height);

		// The layout is rebuilt at once so the new overlay size applies in this frame.
		LayoutRebuilder.ForceRebuildLayoutImmediate (closeOverlayTransform);
	}

	private void setPosition (RectTransform container, Vector3 desiredPosition)
	{
		RectTransform t = transform as RectTransform;
		// The menu is placed at the wanted spot before its corners are measured, since the
		// clamping works from that position.
		t.position = desiredPosition;

		// Apply clamps
		Vector3[] containerCorners = new Vector3[4];
		Vector3[] transformCorners = new Vector3[4];

		container.GetWorldCorners (containerCorners);
		// In Unity, world corner 0 is bottom-left and corner 2 is top-right. Only
		// contextOptionsTransform is measured, not the whole popup.
		contextOptionsTransform.GetWorldCorners (transformCorners);

		// Dimensions of the transform
		float verticalDimension = transformCorners [2].y - transformCorners[0].y;
		// A top overhang counts only when it is positive and a bottom overhang only when it is
		// negative. Each is zero while that edge lies inside the container.
		float verticalTopOverhang = Mathf.Max (0f, transformCorners[2].y - containerCorners[2].y);
		float verticalBottomOverhang = Mathf.Min (0f, transformCorners[0].y - containerCorners[0].y);

		float horizontalDimension = transformCorners [2].x - transformCorners[0].x;
		float horizontalRightOverhang = Mathf.Max (0f, transformCorners[2].x - containerCorners[2].x);
		float horizontalLeftOverhang = Mathf.Min (0f, transformCorners[0].x - containerCorners[0].x);

		// Example: menu right edge at 520 and container right edge at 500 give 20 + 0, so the menu
		// moves 20 left. A menu wider than the container gets both terms, which partly cancel.
		float horizontalOverhang = horizontalRightOverhang + horizontalLeftOverhang;
		float verticalOverhang = verticalTopOverhang + verticalBottomOverhang;

		// Final calculation
		t.position -= new Vector3(horizontalOverhang, verticalOverhang, 0f);
	}

	private void cleanUp ()
	{
		profileButton.onClick.RemoveAllListeners ();
		reportButton.onClick.RemoveAllListeners ();
		closeButton.onClick.RemoveAllListeners ();
		removeFriendButton.onClick.RemoveAllListeners ();
		requestGoldButton.onClick.RemoveAllListeners ();
	}

	private void onProfileButtonPressed ()
	{
		// Both buttons are disabled while the profile request is pending and enabled again in its
		// callback.
		reportButton.interactable = false;
		profileButton.interactable = false;

		// The self check is made once, before the request, and passed to the profile screen.
		bool isMe = ((MetaID)contextDesc.getAdminId() == MonoSingletonAuto<ProfileManager>.Instance.GetAnalID ());
		MonoSingletonAuto<ProfileManager>.Instance.RequestPeekProfile ((MetaID)contextDesc.getAdminId(), (bool error) =>
		{
			if (!error)
			{
				// The profile screen reads the peeked profile that ProfileManager holds after a
				// successful request.
				PopupManager.LaunchPopup (PlayerProfileUIController.Create (
					isMe, MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek), false);
			}
			else
			{
				Logger.Warn ("Failed to load the profile: " + MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString ());
			}

			// The menu closes whether or not the request failed.
			CloseButtonPressed ();
			reportButton.interactable = true;
			profileButton.interactable = true;
		} );
	}

	private void onRemoveFriend ()
	{
		FriendContextMenuDesc friendContext = contextDesc as FriendContextMenuDesc;
		// The menu closes at once. The removal itself happens later in removeCallback, after
		// confirmation in RemoveFriendPopup.
		PopupManager.LaunchPopup (RemoveFriendPopup.Create (friendContext.friendEntry, removeCallback), false);
		CloseButtonPressed ();
	}

	private void removeCallback (FriendsEntry entry)
	{
		// Call Remove Friend from MonoSingleton and then call friendRemoveCallback callback.
		MonoSingletonAuto<ProfileManager>.Instance.RequestRemoveFriend (entry.adminID, (bool err) =>
		{
			// Handle Error cases
			if (err)
			{
				Logger.Error ("Error removing profile " + MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString ());
				// On social error show it
				if (err && MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType () == ServerDataManager.ServerErrorType.SocialError)
				{
					// The popup shows the part of the error string between its first and second
					// '='. The error is then cleared and the nonce rolled back.
					PopupManager.LaunchPopup (GenericPopup.LaunchOneButtonPopup ("Social Error", MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString ().Split ('=') [1], "Ok"), false);
					MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError ();
					MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce ();
				}
			}
			else
			{
				FriendContextMenuDesc friendContext = contextDesc as FriendContextMenuDesc;
				// The caller's friendRemoveCallback and the close both run only on success.
				if (friendContext.friendRemoveCallback != null)
				{
					friendContext.friendRemoveCallback (entry);
				}

				CloseButtonPressed ();
			}

		});
	}

	public void onSendRequest ()
	{
		// The analytic is sent before the request, whatever its outcome.
		GiftsManager.Instance.SendExchangeAnalytic ("gifts_tab", contextDesc.getAdminId (), null);
		MonoSingletonAuto<ProfileManager>.Instance.SendGold (new string[1] { contextDesc.getAdminId() }, (bool error) =>
		{
			if (!error)
			{
				// On success the friends list is told of the gift and the profile is refreshed.
				// registerAchievement runs when that refresh completes.
				FriendsManager.Instance.OnSentGift (new[] { contextDesc.getAdminId() });
				MonoSingletonAuto<ProfileManager>.Instance.RequestProfile (registerAchievement);
			}
			else if (error && MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType () == ServerDataManager.ServerErrorType.SocialError)
			{//Way to show error
				PopupManager.LaunchPopup (GenericPopup.LaunchOneButtonPopup ("Social Error", MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString().Split ('=') [1], "Ok"), false);
				MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError ();
				MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce ();
			}

			// Every outcome closes the menu, including errors that are not SocialError.
			CloseButtonPressed ();
		} );
	}

	private void registerAchievement (bool suc)
	{
		// The result flag is not checked, so the gift event fires whenever the profile refresh
		// calls back.
		AchievementEvent gEvent = new GiftSentEvent();
		gEvent.Init ();
		AchievementManager.Instance.TriggerEvent (gEvent);
	}

	private void onReportButtonPressed ()
	{
		reportButton.interactable = false;
		profileButton.interactable = false;

		MonoSingletonAuto<ProfileManager>.Instance.RequestPeekProfile ((MetaID)contextDesc.getAdminId(), (bool error) =>
		{
			if (error)
			{
				Logger.Warn ("Failed to load the profile: " + MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString ());
			}
			else
			{
				ContextMenulDesc desc = contextDesc;
				// A report is a Chat report only when the descriptor carries a message.
				ReportType type = (desc.reportMessage != null) ? ReportType.Chat : ReportType.NonChat;
				ReportDesc reportDesc = new ReportDesc ()
				{
					type = type,
					offenderName = contextDesc.getName(),
					offenderID = MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek.AdminID,
					chatMessage = desc.reportMessage
				};

				ReportMessagePopup.DisplayPopup (reportDesc, null);
			}

			CloseButtonPressed ();
			reportButton.interactable = true;
			profileButton.interactable = true;
		});
	}

	private void onPopupClosed ()
	{
		// The null check makes repeated closing events do nothing after the first one.
		if (instance != null)
		{
			cleanUp ();
			Destroy (instance.gameObject);

			instance = null;
		}
	}

	private void OnDestroy ()
	{
		// This also clears the slot when the popup is destroyed some other way, so DisplayPopup
		// can create a new one.
		instance = null;
	}
}
