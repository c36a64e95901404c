/*
 * Confirmation popup showing another player's avatar, name, clan and chip count, instantiated from
 * a resources prefab by Create. Confirming passes the same profile to the caller's callback and
 * closes the popup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    public class AddFriendPopup : AbstractPopupController
    {
        [SerializeField]
        private Image Avatar;
        [SerializeField]
        private Text PlayerNameLabel;
        [SerializeField]
        private TextMeshProUGUI Title;
        [SerializeField]
        private TextMeshProUGUI ClanNameLabel;
        [SerializeField]
        private TextMeshProUGUI TrophiesLabel;

        MetaProfilePeek profilePeek;
        System.Action<MetaProfilePeek> callback;

        const string prefabPath = "UIScreensTemp/Popup/AddFriendPopup";

        public static AddFriendPopup Create(MetaProfilePeek profilePeek, System.Action<MetaProfilePeek> callback)
        {
            AddFriendPopup popup = Instantiate(Resources.Load<AddFriendPopup>(prefabPath));
            popup.Init(profilePeek, callback);
            return popup;
        }

        public void Init(MetaProfilePeek profilePeek, System.Action<MetaProfilePeek> callback)
        {
            this.profilePeek = profilePeek;
            this.callback = callback;

            // The profile's Avatar value is used as a sprite resource path.
            Avatar.sprite = Resources.Load<Sprite>(profilePeek.Avatar);
            PlayerNameLabel.text = profilePeek.Name;
            ClanNameLabel.text = profilePeek.CartelName;
            // The trophies label displays the profile's ChipCount, formatted by the localisation
            // manager.
            TrophiesLabel.text = LocalisationManager.Instance.FormatIntToString(profilePeek.ChipCount, false);
        }

        public void OnAddFriend()
        {
            // The callback runs before the popup closes.
            callback(profilePeek);
            CloseButtonPressed();
        }

        public override void Close()
        {
            // Closing destroys the whole popup object.
            Destroy(gameObject);
        }

        /// <summary>
        /// Interactivity changes are ignored.
        /// </summary>
        public override void SetInteractive(bool isInteractive)
        {
            
        }
    }
}
