/*
 * Shows one clan member as a list row: name, avatar, rank label, a count and, for the viewer's own
 * clan, the time since last activity. The owning popup clones a template row and calls Init once
 * per member, passing itself so the row can ask it to reload after a rank change. Pressing the row
 * opens a context menu for that member, except for the local player's own row. The row's button
 * stays disabled while the menu is open and is re-enabled by the close callback or when the menu
 * fails to open.
 */
using System;
using ZALVATIA;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ClanInfoEntry : MonoBehaviour
{
	[SerializeField]
	private Image PlayerIcon;

	[SerializeField]
	private Text PlayerName;

	[SerializeField]
	private TextMeshProUGUI LastLogin;

	[SerializeField]
	private TextMeshProUGUI CountTotal;

	[SerializeField]
	private TextMeshProUGUI Position;

	[SerializeField]
	private ClanMemberInfoPopup rootInfoPopup;

	[SerializeField]
	private RectTransform scrollRectContainerTransform;

	[SerializeField]
	private RectTransform contextMenuParent;

	[SerializeField]
	private Button button;

	private MetaCartelMember memberInfo;

	private MetaCartel cartel;

	public void Init(MetaCartelMember info, int countValue, bool canEdit, ClanMemberInfoPopup root, bool ownClan, MetaCartel cartel)
	{
		memberInfo = info;
		PlayerName.text = (string)memberInfo.Name;
		// The elapsed span is server time minus the member's last-active time, so a member last
		// seen 90 minutes before server now gives a 1:30 span to the activity formatter.
		TimeSpan timeSpan = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime() - FriendsManager.Instance.GetActivityStatus(info.ProfileID).LastActiveTime.Time();
		LastLogin.text = LocalisationManager.Instance.MakeTimeForClanActivity(timeSpan);
		LastLogin.gameObject.SetActive(ownClan);
		// The rank enum's name completes the key, so a Leader rank looks up
		// social.clans.rank.Leader.
		Position.text = LocalisationManager.Instance.LookupString("social.clans.rank." + memberInfo.Rank);
		string text = (string)MonoSingletonAuto<ProfileManager>.Instance.GetAnalID();
		this.cartel = cartel;
		rootInfoPopup = root;
		CountTotal.text = countValue.ToString();
		if (!string.IsNullOrEmpty(memberInfo.AvatarName))
		{
			PlayerIcon.sprite = Resources.Load<Sprite>(memberInfo.AvatarName);
		}
	}

	public void InfoButtonPressed()
	{
		// The menu is skipped when the row was never initialised or when its AnalID matches the
		// local membership. With no local membership, every row opens the menu.
		if (memberInfo != null && (MonoSingletonAuto<ProfileManager>.Instance.CartelMember == null || !(MonoSingletonAuto<ProfileManager>.Instance.CartelMember.AnalID == memberInfo.AnalID)))
		{
			button.interactable = false;
			Vector3 desiredPosition = Camera.main.ScreenToWorldPoint(MonoSingletonAuto<ZALVATIA.InputManager>.Instance.TouchPosition(0));
			ClanContextMenuDesc settings = new ClanContextMenuDesc
			{
				container = scrollRectContainerTransform,
				parent = contextMenuParent,
				desiredPosition = desiredPosition,
				visibleOptions = ContextVisibleOptions.Clan,
				targetMember = memberInfo,
				reportMessage = null,
				OnRankChange = delegate
				{
					rootInfoPopup.ReloadClanData();
				},
				cartel = cartel
			};
			// A false result means no menu opened, so the button is re-enabled here rather than by
			// contextMenuClosed.
			if (!ContextMenuPopup.DisplayPopup(settings, contextMenuClosed))
			{
				button.interactable = true;
			}
		}
	}

	public void contextMenuClosed()
	{
		// The null check covers a close callback that arrives after the row is destroyed, because
		// Unity's overloaded comparison then reports the button as null.
		if (button != null)
		{
			button.interactable = true;
		}
	}
}
