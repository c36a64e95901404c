/*
 * Builds the friends screen: a scrolling list of friend rows grouped under headers, plus side
 * panels and button groups that depend on whether the player has friends and on the Facebook link
 * status. LoadFriends drives it. It sets the layout, shows a spinner and asks FriendsManager for
 * the list. On success it clears the old rows, builds new ones with toListEntries, parents them
 * into the scroll content and starts the ScrollToTop coroutine, which hides the spinner and
 * reveals the list. Removing a friend or finishing the invite popup reloads everything the same
 * way, while Init hides the templates and fills the reward texts.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using RTLService;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using log4net;

namespace UI.Screens
{
    /// <summary>
    /// Awake reads the Animator with GetComponent, and this attribute makes Unity add one, so
    /// animator is not null.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class FriendsUI : MonoBehaviour
    {
        static readonly ILog Logger = LogManager.GetLogger(typeof(FriendsUI));

        [SerializeField] private GameObject ContentScroll;
        [SerializeField] private ScrollRect ContentScrollRect;
        [SerializeField] private CanvasGroup ScrollCanvasGroup;

        [SerializeField]
        FriendsUIEntry FriendsItemTemplate;

        [SerializeField]
        BlankFriendsEntry BlankItemTemplate;

        [SerializeField] private TextMeshProUGUI FriendCounterLabel;

        [SerializeField] private Button SearchBtn;
        [SerializeField] private Button ClearSearchBtn;

        [SerializeField] private GameObject Spinner;

        /// <summary>
        /// New section to clean up the UI based on connection to Facebook.
        /// </summary>
        #region New
        [Space(10)]
        [Header("[Re]Connect to Facebook list entries")]
        [SerializeField] private GameObject ConnectToFBListEntry;
        [Space(10)]
        [Header("[Re]Connect to Facebook list entries")]
        [SerializeField] private GameObject ReConnectFBListEntry;
        [SerializeField] private GameObject ConnectedButtonGroup;
        [SerializeField] private GameObject DisconnectedButtonGroup;
        [SerializeField] private GameObject ConnectToFacebookSplash;
        [SerializeField] private GameObject InviteFromFacebookSplash;
        [SerializeField] private GameObject LeftHandFriendInfo;
        [SerializeField] private GameObject LeftHandNoFriends;
        #endregion

        /// <summary>
        /// The animator is disabled while the spinner shows and re-enabled by PlayAnimation to run
        /// the fade-in.
        /// </summary>
        Animator animator;

        [SerializeField] private TextMeshProUGUI[] goldInviteText; // gold you get for invitign a friend. set in editor

        [SerializeField] private TextMeshProUGUI goldSignInText;
        
        [SerializeField] private string goldKeyText = "friend.screen.gold.reward";

        /// <summary>
        /// Holds a snapshot of FriendsManager.Instance.Friends, taken on each successful load.
        /// </summary>
        private List<FriendsEntry> friendsList;

        void Awake()
        {
            animator = gameObject.GetComponent<Animator>();
        }

        /// <summary>
        /// Hides both row templates so only their clones appear, and hides the Facebook prompt rows
        /// until ShowFacebookEntries picks one. It also writes the sign-in reward and the per-gift
        /// coin reward through the same localisation key.
        /// </summary>
        public void Init()
        {
            FriendsItemTemplate.gameObject.SetActive(false);
            BlankItemTemplate.gameObject.SetActive(false);

            ConnectToFBListEntry.SetActive(false);
            ReConnectFBListEntry.SetActive(false);

            goldSignInText.text = LocalisationManager.Instance.LookupString(goldKeyText, FriendsManager.Instance.GetSocialSettings().friendSignInRewardCoins);
            
            for (int j = 0; j < goldInviteText.Length; j++)
            {
                goldInviteText[j].text = LocalisationManager.Instance.LookupString(goldKeyText, FriendsManager.Instance.GetSocialSettings().coinsPerGift);
            }
        }

        /// <summary>
        /// Shows at most one Facebook prompt row: connect when never linked, reconnect when
        /// disconnected, and none when connected. The two button groups swap on the connected state
        /// in the same way.
        /// </summary>
        private void ShowFacebookEntries()
        {
            ConnectToFBListEntry.SetActive(EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.NOT_LINKED);
            ReConnectFBListEntry.SetActive(EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.DISCONNECTED);

            if (EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.CONNECTED)
            {
                ConnectedButtonGroup.SetActive(true);
                DisconnectedButtonGroup.SetActive(false);
            }
            else
            {
                DisconnectedButtonGroup.SetActive(true);
                ConnectedButtonGroup.SetActive(false);
            }
        }

        /// <summary>
        /// The load is asynchronous; playFadeInAnimation chooses between the animator fade and
        /// setting the list straight to full opacity once the coroutine finishes.
        /// </summary>
        public void LoadFriends(bool playFadeInAnimation = true)
        {
            // This first call uses the cached friend list so the panels match before the request
            // returns; it runs again at the end on the fresh list.
            SetUpLayout();

            ShowProgressSpinner(true);

            FriendsManager.Instance.GetFriends(delegate (bool error)
            {
                // Unity's overloaded null check: the screen may be destroyed before the callback
                // arrives, and touching its fields then would fail.
                if (this == null)
                    return;

                // On error the spinner goes away and the old list becomes visible again, since
                // ShowProgressSpinner(true) had set alpha to 0.
                if (error)
                {
                    ShowProgressSpinner(false);
                    ScrollCanvasGroup.alpha = 1f;
                }

                if (!error)
                {
                    // Stores the fetched list that the new rows are built from.
                    friendsList = FriendsManager.Instance.Friends;

                    Clear(clearSearchBar:true);
                    ShowFacebookEntries();

                    FillScrollableArea(toListEntries(friendsList));

                    int nfriends = friendsList.Where(f => f.friendType == FriendType.FRIEND || f.friendType == FriendType.INVITE_SENT).Count();
                    // Forces layout now so the content's height is current when ScrollToTop reads
                    // rect.height.
                    LayoutRebuilder.ForceRebuildLayoutImmediate(ContentScroll.GetComponent<RectTransform>());
                    StartCoroutine(ScrollToTop(playFadeInAnimation));
                    SetUpLayout();
                } else if (error && MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType() == ServerDataManager.ServerErrorType.SocialError)
                {
                    // Shows the second '='-separated piece of the server error string, then clears
                    // the error and rolls back the nonce.
                    PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Social Error", MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString().Split(new char[] { '=' })[1], "Ok"), false);
                    MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
                    MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce();
                }
            });
        }

        /// <summary>
        /// Passing false to SetParent keeps each row's local position, rotation and scale rather
        /// than its world placement.
        /// </summary>
        private void FillScrollableArea(List<GameObject> entries)
        {
            foreach (GameObject entry in entries)
            {
                entry.gameObject.SetActive(true);
                entry.transform.SetParent(ContentScroll.gameObject.transform,false);
            }
        }

        /// <summary>
        /// Passing false only hides the spinner; the alpha and the animator are restored by
        /// ScrollToTop or by the error path.
        /// </summary>
        private void ShowProgressSpinner(bool val)
        {
            Spinner.gameObject.SetActive(val);

            if (val)
            {
                animator.enabled = false;
                ScrollCanvasGroup.alpha = 0f;
            }
        }

        /// <summary>
        /// Waits 0.2 s, turns off elastic bounce, forces the canvases to update, then sets the
        /// content's y to minus half its height. For example, content 1200 units tall gets y =
        /// -600. After another 0.2 s it hides the spinner and reveals the list.
        /// </summary>
        IEnumerator ScrollToTop(bool playFadeInAnimation)
        {
            yield return new WaitForSeconds(0.2f);
            ContentScrollRect.elasticity = 0.0f;

            Canvas.ForceUpdateCanvases();

            RectTransform rt = ContentScroll.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -rt.rect.height / 2f);
            }

            yield return new WaitForSeconds(0.2f);
            ShowProgressSpinner(false);

            if (playFadeInAnimation)
            {
                PlayAnimation();
            }
            else
            {
                ScrollCanvasGroup.alpha = 1f;
            }
        }

        /// <summary>
        /// Returns rows in five groups, each preceded by a header row and sorted from most to
        /// fewest trophies. The order is online Facebook friends, online friends, sent invites,
        /// offline Facebook friends, then offline friends. Empty groups get no header, and the two
        /// Facebook groups are added only while logged in to Facebook.
        /// </summary>
        private List<GameObject> toListEntries(List<FriendsEntry> friends)
        {
            List<GameObject> entries = new List<GameObject>(); // return value
            
            // 1 list: FB ONLINE, 2 list: FRIENDS ONLINE, 3 list: FRIEND REQUEST SENT, 4th FB OFFLINE, 5th classic offline friend template

            // account for fb connectivity state
            List<GameObject> fbOnline = friends.Where(x => x.friendType == FriendType.FACEBOOK && x.online)
                .OrderByDescending(x => x.trophies)
                .Select(x => Instantiate<FriendsUIEntry>(FriendsItemTemplate).Init(x, RemoveFriend)).ToList<GameObject>();

            if (fbOnline.Count > 0 && EPSFacebookManager.IsLoggedIn())
            {
                entries.Add(Instantiate<BlankFriendsEntry>(BlankItemTemplate).Init("social.facebook.friends"));
                entries.AddRange(fbOnline);
            }

            List<GameObject> friendsOnline = friends.Where(x => x.friendType == FriendType.FRIEND && x.online)
                .OrderByDescending(x => x.trophies)
                .Select(x => Instantiate<FriendsUIEntry>(FriendsItemTemplate).Init(x, RemoveFriend)).ToList<GameObject>(); // sort friendsentries by trophie count
            
            if (friendsOnline.Count > 0)
            {
                entries.Add(Instantiate<BlankFriendsEntry>(BlankItemTemplate).Init("social.ingame.friends"));
                entries.AddRange(friendsOnline);
            }

            // Sent invites are listed whatever their online flag.
            List<GameObject> requestsSent = friends.Where(x => x.friendType == FriendType.INVITE_SENT)
                .OrderByDescending(x => x.trophies)
                .Select(x => Instantiate<FriendsUIEntry>(FriendsItemTemplate).Init(x, RemoveFriend)).ToList<GameObject>();

            if (requestsSent.Count > 0)
            {
                entries.Add(Instantiate<BlankFriendsEntry>(BlankItemTemplate).Init("social.invites.sent"));
                entries.AddRange(requestsSent);
            }

            // Put offline FB friends here

            List<GameObject> fbOffline = friends.Where(x => x.friendType == FriendType.FACEBOOK && !x.online)
                .OrderByDescending(x => x.trophies)
                .Select(x => Instantiate<FriendsUIEntry>(FriendsItemTemplate).Init(x, RemoveFriend)).ToList<GameObject>();

            if (fbOffline.Count > 0 && EPSFacebookManager.IsLoggedIn())
            {
                entries.Add(Instantiate<BlankFriendsEntry>(BlankItemTemplate).Init("social.facebook.friends.offline"));
                entries.AddRange(fbOffline);
            }

            List<GameObject> friendsOffline = friends.Where(x => x.friendType == FriendType.FRIEND && !x.online)
                .OrderByDescending(x => x.trophies)
                .Select(x => Instantiate<FriendsUIEntry>(FriendsItemTemplate).Init(x, RemoveFriend)).ToList<GameObject>();
            
            if (friendsOffline.Count > 0)
            {
                entries.Add(Instantiate<BlankFriendsEntry>(BlankItemTemplate).Init("social.friends.offline"));
                entries.AddRange(friendsOffline);
            }

            return entries;
        }

        /// <summary>
        /// Only active children are destroyed, so inactive children under the content stay.
        /// Children are collected in one pass and destroyed in a second.
        /// </summary>
        public void Clear(bool clearSearchBar = true)
        {
            ConnectToFBListEntry.SetActive(false);
            ReConnectFBListEntry.SetActive(false);
            
            List<GameObject> slatedForDeletion = new List<GameObject>();
            foreach (Transform go in ContentScroll.gameObject.transform)
            {
                if (go.gameObject.activeSelf) slatedForDeletion.Add(go.gameObject);
            }
            foreach (GameObject go in slatedForDeletion)
            {

                Destroy(go);
            }
        }

        /// <summary>
        /// Opens a context menu at the touch point for this row. The row's button is disabled to
        /// block repeat taps, and the delegate passed to DisplayPopup re-enables it when the menu
        /// is done.
        /// </summary>
        public void OpenProfile(FriendsUIEntry item)
        {
            item.button.interactable = false;
            // Converts touch 0's screen position to world space with the main camera.
            Vector3 touchPos = Camera.main.ScreenToWorldPoint(MonoSingletonAuto<ZALVATIA.InputManager>.Instance.TouchPosition(0));
            FriendContextMenuDesc desc = new FriendContextMenuDesc
            {
                container = ContentScrollRect.transform as RectTransform,
                parent = this.transform as RectTransform,
                desiredPosition = touchPos,
                visibleOptions = ContextVisibleOptions.Friend,
                friendRemoveCallback = RemoveFriend,
                friendEntry = item.GetFriendsEntry()
            };

            // if we didn't actually even get to dispaly a popup, free the touch ball.
            if(!ContextMenuPopup.DisplayPopup(desc, delegate { item.button.interactable = true; })) {
                item.button.interactable = true;        
            }
        }

        /// <summary>
        /// The entry argument is not read; the whole list is cleared and fetched again with the
        /// fade-in.
        /// </summary>
        public void RemoveFriend(FriendsEntry entry)
        {
            Clear(clearSearchBar: true);
            LoadFriends(true);
        }

        void PlayAnimation()
        {
            animator.enabled = true;
            animator.SetBool("FadeIn", true);
        }

        /// <summary>
        /// Once the invite popup calls back, the list reloads and appears at full opacity without
        /// the fade.
        /// </summary>
        public void OpenFriendInvitePopup()
        {
            FriendInvitePopup frnInvite = FriendInvitePopup.Launch();
            frnInvite.Init(delegate ()
            {
                LoadFriends(playFadeInAnimation: false);
            });
            PopupManager.LaunchPopup(frnInvite, false);
        }

        /// <summary>
        /// Hands the action to the SocialUI found in the scene and does nothing if there is none;
        /// AddFacebookFriends works the same way.
        /// </summary>
        public void ConnectToFacebook()
        {
            SocialUI socialUI = UnityEngine.Component.FindObjectOfType<SocialUI>();

            if (socialUI != null)
            {
                socialUI.OnFacebookLogin(false);
            }
        }

        public void AddFacebookFriends()
        {
            SocialUI socialUI = UnityEngine.Component.FindObjectOfType<SocialUI>();

            if (socialUI != null)
            {
                socialUI.FacebookInviteButtonPressed();
            }
        }

        /// <summary>
        /// Sets up layout depending on context
        /// </summary>
        private void SetUpLayout()
        {
            // look for friend count.
            bool hasFriends = FriendsManager.Instance.Friends.Count > 0;
            // Every panel is switched off first, then exactly one of the four friend and Facebook
            // combinations turns its panels on. For example, having friends but no Facebook
            // connection shows the friend info panel and the disconnected buttons.
            bool isFBConnected = EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.CONNECTED;

            ConnectToFacebookSplash.SetActive(false);
            ConnectedButtonGroup.SetActive(false);
            DisconnectedButtonGroup.SetActive(false);
            LeftHandFriendInfo.SetActive(false);
            InviteFromFacebookSplash.SetActive(false);
            LeftHandNoFriends.SetActive(false);

            if (!hasFriends && !isFBConnected)
            {
                ConnectToFacebookSplash.SetActive(true);
                LeftHandNoFriends.SetActive(true);
                DisconnectedButtonGroup.SetActive(true);
            }
            else if (hasFriends && !isFBConnected)
            {
                LeftHandFriendInfo.SetActive(true);
                DisconnectedButtonGroup.SetActive(true);
            }
            else if (!hasFriends && isFBConnected)
            {
                InviteFromFacebookSplash.SetActive(true);
                LeftHandNoFriends.SetActive(true);
                ConnectedButtonGroup.SetActive(true);
            }
            else if (hasFriends && isFBConnected)
            {
                ConnectedButtonGroup.SetActive(true);
                LeftHandFriendInfo.SetActive(true);
            }
        }
    }
}
