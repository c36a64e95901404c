/*
 * List row for a friend entry: shows the name and avatar, blanks the clan label, and keeps the
 * entry for GetFriendsEntry.
 */
using UnityEngine;
using UI.Screens;
using UnityEngine.UI;
using TMPro;
namespace UI.Screens {
    public class RequestFriendEntry: MonoBehaviour {
        [SerializeField]
        private Image profileIcon;
        [SerializeField]
        private Text nameLabel;
        [SerializeField]
        private TextMeshProUGUI clanLabel;

        private FriendsEntry friendEntry;
        public FriendsEntry GetFriendsEntry() {
            return friendEntry;
        }

        /// <summary>
        /// Returns its own GameObject so the caller can place the row; the clan label is always
        /// cleared here.
        /// </summary>
        public GameObject Init(FriendsEntry friendEntry) {
            this.friendEntry = friendEntry;
            nameLabel.text = friendEntry.name;
            clanLabel.text = string.Empty;
            profileIcon.sprite = Resources.Load<Sprite>(friendEntry.avatar);
            return this.gameObject;
        }
    }
}
