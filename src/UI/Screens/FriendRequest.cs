/*
 * Shows one incoming friend request as a row. Init copies the message's first two string slots
 * into the name label and icon, and keeps the owner's callback. ShowProfile uses the third slot as
 * an id to fetch and pop up that player's profile. The accept and deny handlers pass a yes or no
 * verdict back to the owner along with this row.
 */
using System;
using DG.Tweening;
using ZALVATIA;
using UnityEngine.EventSystems;
using log4net;
using UnityEngine.UI;
using UnityEngine;
using log4net.Appender;
using UnityEngine.Rendering;

namespace UI.Screens
{
    public class FriendRequest : MonoBehaviour
    {
        [SerializeField]
        private Text PlayerNameLabel;

        [SerializeField]
        private Image PlayerIconImg;

        [SerializeField]
        private Button AcceptButton;

        private Action<bool, FriendRequest> onAction;

        public MetaMessage GetMessage()
        {
            return message;
        }

        private MetaMessage message;

        /// <summary>
        /// ShowProfile and the handlers read state set here, so Init must run first; slots 0 and 1
        /// are read now and slot 2 later.
        /// </summary>
        public void Init(MetaMessage message, Action<bool, FriendRequest> MessageActioned)
        {
            this.message = message;

            PlayerNameLabel.text = (string) message.Strs[0];
            PlayerIconImg.sprite = Resources.Load<Sprite>((string) message.Strs[1]);

            onAction = MessageActioned;
        }

        public void ShowProfile()
        {
            MonoSingletonAuto<ProfileManager>.Instance.RequestPeekProfile(new MetaID((string)message.Strs[2]), delegate (bool err)
            {
                // The profile popup opens only when the fetch reports no error; otherwise nothing
                // is shown.
                if (!err)
                {
                    PopupManager.LaunchPopup(PlayerProfileUIController.Create(false, MonoSingletonAuto<ProfileManager>.Instance.ProfilePeek), false);
                }
            });
        }

        /// <summary>
        /// The row passes itself so the owner knows which request was answered; with no callback
        /// set, the tap does nothing.
        /// </summary>
        public void OnAccept()
        {
            if (onAction != null)
            {
                onAction(true, this);
            }
        }

        public void OnDeny()
        {
            if (onAction != null)
            {
                onAction(false, this);
            }
        }
    }
}
