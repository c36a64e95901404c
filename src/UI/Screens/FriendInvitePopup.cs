using System;
using UnityEngine;

namespace UI.Screens
{
    /// <summary>
    /// The add-a-friend popup of the friends screen: it holds the invite panel (the player's own code, a friend's
    /// code to enter, Facebook invites) and closes once a friend was added, telling the friends screen.
    /// </summary>
    public class FriendInvitePopup : AbstractPopupController
    {
        private const string prefabPath = "UIScreensTemp/Popup/FriendInvitePopup";

        [SerializeField] private InviteUI inviteUI;

        public static FriendInvitePopup Launch()
        {
            var popup = Instantiate(Resources.Load<FriendInvitePopup>(prefabPath));
            popup.CanExitWithNoResponse = true;
            return popup;
        }

        public void Init(Action onFriendAdded)
        {
            inviteUI.Init(delegate
            {
                if (onFriendAdded != null)
                {
                    onFriendAdded();
                }
                CloseButtonPressed();
            });
            inviteUI.ActivateTab();
        }
    }
}
