/*
 * Shows one received gift as a row and keeps its collect button in step with a cooldown. Init
 * fills the labels from the gift and looks the sender up among the player's friends. Every frame,
 * Update then shows either the live accept button or a disabled one with a countdown, depending on
 * that lookup and the gift's claim date.
 */
using DG.Tweening;
using ZALVATIA;
using UnityEngine.EventSystems;
using log4net;
using UnityEngine.UI;
using UnityEngine;
using log4net.Appender;
using UnityEngine.Rendering;
using TMPro;

namespace UI.Screens
{
    public class FriendlyGift : MonoBehaviour
    {
        [SerializeField]
        private Text PlayerNameLabel;

        [SerializeField]
        private TextMeshProUGUI ClanNameLabel;

        [SerializeField]
        private TextMeshProUGUI GoldAmountLabel;

        [SerializeField]
        private TextMeshProUGUI CollectTimerLabel;

        [SerializeField]
        private Image PlayerIconImg;

        [SerializeField]
        private Button AcceptButton;

        [SerializeField]
        private Button DisabledButton;

        public Transform goldImgTransform;

        private FriendsEntry friend;

        public Gift GetGift()
        {
            return gift;
        }

        private Gift gift;

        public void Init(Gift gift)
        {
            this.gift = gift;

            PlayerNameLabel.text = (string) gift.senderName;
            ClanNameLabel.text = gift.senderClan;
            GoldAmountLabel.text = string.Format("<color=#F9BB00>{0}</color>", gift.cardCount );
            PlayerIconImg.sprite = Resources.Load<Sprite>(gift.senderIcon);

            // This is null when the sender is not in the friends list, and in Update that turns
            // the cooldown off.
            friend = FriendsManager.Instance.GetFriend(gift.senderID);

            DisabledButton.gameObject.SetActive(false);
        }

        public void DisableInput() {
            AcceptButton.interactable = false;
        }

        private void Update()
        {
            // For example, a gift from a friend whose claimDate is two hours ahead gives true, so
            // the disabled button and a countdown show. A past date, or a sender who is not a
            // friend, gives false.
            bool cantCollect = friend != null && gift.claimDate != null && gift.claimDate.IsInTheFuture();
            AcceptButton.gameObject.SetActive(!cantCollect);
            DisabledButton.gameObject.SetActive(cantCollect);
            if (cantCollect)
            {
                CollectTimerLabel.text = LocalisationManager.Instance.LookupString("social.gift.collect.timer", LocalisationManager.Instance.MakeTime(gift.claimDate.SpanToServer(), true));
            }
        }
    }
}
