/*
 * Fills one friend row in the list and returns its GameObject so the caller can collect the rows.
 * The FriendsEntry overload stores the entry and callback, then passes the entry's fields to the
 * field-by-field overload, which sets the name, icon, trophy text and background.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Screens
{
    public class FriendsUIEntry : MonoBehaviour
    {
        public Button button;


        [SerializeField] private Image       profileIcon;
        [SerializeField] private Image       backgroundImage;
        [SerializeField] private Text        nameLabel;
        [SerializeField] private TextMeshProUGUI         trophiesLabel;
        [SerializeField] private Sprite      backgroundOnline;
        [SerializeField] private Sprite      backgroundOffline; 

        FriendsEntry friendEntry;
        Action<FriendsEntry> removeCallback;

        public FriendsEntry GetFriendsEntry()
        {
            return friendEntry;
        }

        public GameObject Init(FriendsEntry entry, Action<FriendsEntry> removeCallback)
        {
            this.friendEntry = entry;
            this.removeCallback = removeCallback;
            return this.Init(entry.adminID, (string)entry.name, entry.avatar, entry.trophies, entry.online, entry.friendType);
        }

        public GameObject Init(string adminID, string name, string icon, int trophies, bool online, FriendType type)
        {
            nameLabel.text = name;
            profileIcon.sprite = Resources.Load<Sprite>(icon);
            trophiesLabel.text = LocalisationManager.Instance.FormatIntToString(trophies, false);
            // Online friends get the online background, but a sent invite always uses the offline
            // one; for example, an online INVITE_SENT entry still shows the offline background.
            backgroundImage.sprite = !online || type == FriendType.INVITE_SENT ? backgroundOffline : backgroundOnline;

            return gameObject;
        }

        public void OnFriendBattle()
        {

        }
    }
}
