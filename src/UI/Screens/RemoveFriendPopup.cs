/*
 * Confirmation popup for removing a friend or cancelling a sent invite, showing the entry's
 * avatar, name, clan and trophies; confirming passes the entry to the caller's callback and then
 * closes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
namespace UI.Screens {
	public class RemoveFriendPopup: AbstractPopupController {
		[SerializeField]
		private Image Avatar;
		[SerializeField]
		private TextMeshProUGUI Title;
		[SerializeField]
		private TextMeshProUGUI PlayerNameLabel;
		[SerializeField]
		private TextMeshProUGUI ClanNameLabel;
		[SerializeField]
		private TextMeshProUGUI TrophiesLabel;
		private FriendsEntry friendEntry;
		private const string prefabPath = "UIScreensTemp/Popup/RemoveFriendPopup";
		private Action<FriendsEntry> callback;
		/// <summary>
		/// Loads the prefab from Resources, instantiates it and fills it in before returning it.
		/// </summary>
		public static RemoveFriendPopup Create(FriendsEntry friendEntry, Action<FriendsEntry > callback) {
			RemoveFriendPopup prefab = Resources.Load<RemoveFriendPopup >(prefabPath);
			RemoveFriendPopup popup = GameObject.Instantiate(prefab);
			popup.Init(friendEntry, callback);
			return popup;
		}
		public void Init(FriendsEntry friendEntry, Action<FriendsEntry > callback) {
			this.friendEntry = friendEntry;
			this.callback = callback;
			// Sent invites get the cancel-invite title; every other friend type gets the
			// remove-friend title.
			Title.text = LocalisationManager.Instance.LookupString(
				friendEntry.friendType == FriendType.INVITE_SENT ? "social.cancel.invite" : "social.remove.friend");
			// avatar is used as a Resources path to a sprite.
			Avatar.sprite = Resources.Load<Sprite>(friendEntry.avatar);
			PlayerNameLabel.text = friendEntry.name;
			ClanNameLabel.text = friendEntry.clanName;
			TrophiesLabel.text =
				LocalisationManager.Instance.FormatIntToString(friendEntry.trophies, false);
		}
		/// <summary>
		/// The callback runs before closing and must be non-null.
		/// </summary>
		public void OnRemoveFriend() {
			callback(friendEntry);
			CloseButtonPressed();
		}
		/// <summary>
		/// Closing destroys the whole popup object.
		/// </summary>
		public override void Close() {
			Destroy(this.gameObject);
		}
		public override void SetInteractive(bool isInteractive) {
		}
	}
}
