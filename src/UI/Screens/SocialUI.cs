/*
 * Drives the social screen's four tabs (friends, inbox, gifts, connect). Each tab is backed by a
 * panel instantiated once in StartScreen and stretched to fill MainContainer. OnTabSelected swaps
 * the tab sprites, shows one panel, clears the three data panels and reloads only the selected
 * one; CurrentTabIndex blocks repeats unless a Facebook login or logout forces a reload.
 * TurnOnTabs picks the visible tab buttons from Facebook status, friend count, system gifts and
 * friend requests. The static SetInboxBadges computes InboxItemsWaiting, which StartScreen reads
 * for the inbox badge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zeus.UI;
using Logger = log4net.ILog; 
using LogManager = log4net.LogManager;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI.Screens
{
    public class SocialUI : ScreenBase
    {
        private static readonly Logger Logger = LogManager.GetLogger(typeof(SocialUI));
        /// <summary>
        /// Written by SetInboxBadges and read by StartScreen; being static, it keeps its value
        /// between screen instances.
        /// </summary>
        public static bool InboxItemsWaiting = false;

        /// <summary>
        /// -1 matches no tab, so the first OnTabSelected call always runs.
        /// </summary>
        private int CurrentTabIndex = -1;

        /// <summary>
        /// Tabs and both sprite arrays are indexed by the tab constants below. They must share the
        /// same order, the sprite arrays need at least as many entries as Tabs, and there must be
        /// at least four tabs.
        /// </summary>
        [Header("Tabs")] [SerializeField] private Image[] Tabs;
        [SerializeField] private Sprite[] InnactiveTabSprites;
        [SerializeField] private Sprite[] ActiveTabSprites;

        public const int INBOX_TAB_IX = 1;
        public const int GIFTS_TAB_IX = 2;
        public const int FRIENDS_TAB_IX = 0;
        public const int CONNECT_TAB_IX = 3;


        [Space(10)] [Header("Templates")] [SerializeField]
        private FriendsUI FriendsPanelPrefab;

        [SerializeField] private InboxUI InboxPanelPrefab;
        [SerializeField] private GiftsUI GiftsPanelPrefab;
        [SerializeField] private ConnectPanel ConnectPanelPrefab;

        [Space(10)]
        [Header("Content")]
        [SerializeField] private GameObject ComingSoonImg;
        [SerializeField] private RectTransform MainContainer;
        [SerializeField] public GameObject InboxNotificationBadge;

        /// <summary>
        /// The tab used when the player has no friends, and after a login that asks for the home
        /// tab.
        /// </summary>
        [SerializeField] private int DEFAULT_TAB_IX;

        private FriendsUI FriendsPanel;
        private InboxUI InboxPanel;
        private GiftsUI GiftsPanel;
        private ConnectPanel FacebookConnectPanel;

        public override void StartScreen()
        {
            base.StartScreen();

            //initialise all the panels
            InboxPanel = Instantiate(InboxPanelPrefab);
            SetAndStretchToParentSize(MainContainer, InboxPanel.gameObject);
            InboxPanel.Init();


            FriendsPanel = Instantiate(FriendsPanelPrefab);
            SetAndStretchToParentSize(MainContainer, FriendsPanel.gameObject);
            FriendsPanel.Init();


            GiftsPanel = Instantiate(GiftsPanelPrefab);
            SetAndStretchToParentSize(MainContainer, GiftsPanel.gameObject);
            GiftsPanel.Init();


            // Unlike the other three panels, the connect panel gets no Init call.
            FacebookConnectPanel = Instantiate(ConnectPanelPrefab);
            SetAndStretchToParentSize(MainContainer, FacebookConnectPanel.gameObject);


            bool hasFriends = FriendsManager.Instance.Friends.Count > 0;

            // Players with at least one friend start on gifts; others start on DEFAULT_TAB_IX.
            OnTabSelected(hasFriends ? GIFTS_TAB_IX : DEFAULT_TAB_IX);

            // Static delegate; StopScreen sets it back to null, so a logout after the screen stops
            // no longer reaches this instance.
            EPSFacebookManager.LogoutDel = OnFacebookLogout;

            // The badge shows the last value computed by SetInboxBadges; it is not recomputed
            // here.
            if (InboxNotificationBadge != null)
            {
                InboxNotificationBadge.SetActive(InboxItemsWaiting);
            }

            TurnOnTabs();
        }

        public override void StopScreen(bool clearRenderBuffer)
        {
            base.StopScreen(clearRenderBuffer);

            EPSFacebookManager.LogoutDel = null;
        }

        public void OnFacebookLogin(bool changeToHomeTab = false)
        {
            // The login result is ignored; the callback reloads a tab either way.
            EPSFacebookManager.PerformEPSFacebookLogin(delegate(bool complete)
                                                       {
                                                           OnFacebookLoginCallback(changeToHomeTab);
                                                       });
        }

        public void OnFacebookLoginCallback(bool changeToHomeTab = false)
        {
            // A forced reload, so the same index still rebuilds its panel; TurnOnTabs then updates
            // the visible tabs for the new Facebook status.
            if (!changeToHomeTab)
            {
                OnTabSelected(CurrentTabIndex, true);
            }
            else
            {
                OnTabSelected(DEFAULT_TAB_IX, true);

            }

            TurnOnTabs();
        }

        public void FacebookInviteButtonPressed()
        {
            MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.SocialEvent);
            MonoSingletonAuto<Analytics>.Instance.Send(
                AnalyticsEvents.Standard.SocialEvent(
                    AnalyticsEvents.Standard.SocialInteractionTypes.InviteSentFb, "invite_tab", 1));

            // Appends the player's invite ID as the label query parameter of the share link.
            string url = "https://app.adjust.com/ADJUST_TRACKER_TOKEN?fallback=https%3A%2F%2Fwww.facebook.com%2FYourGamePage&label=" + 
            	MonoSingletonAuto<ProfileManager>.Instance.InviteID();
            // Opens the native share sheet with the link as plain text.
            NativeShare.Share(url, null, null, null, "text/plain", true, "Invite a friend to CC Battle");
        }

        private void OnFacebookLogout()
        {
            // Forces a reload of the current tab after logout.
            OnTabSelected(CurrentTabIndex, true);
        }

        public void OnTabSelected(int index)
        {
            OnTabSelected(index, false);
        }

        /// <summary>
        /// Returns early when index is already current and no reload is forced; an index outside
        /// Tabs throws before any panel changes.
        /// </summary>
        private void OnTabSelected(int index, bool forceReload)
        {
            if (CurrentTabIndex == index && !forceReload)
                return;

            for (int i = 0; i < Tabs.Length; i++)
            {
                Image tab = Tabs[i];
                // Every tab first gets its inactive sprite, then the chosen tab gets its active
                // sprite.
                tab.overrideSprite = InnactiveTabSprites[i];
            }

            Tabs[index].overrideSprite = ActiveTabSprites[index];

            FriendsPanel.gameObject.SetActive(index == FRIENDS_TAB_IX);
            InboxPanel.gameObject.SetActive(index == INBOX_TAB_IX);
            GiftsPanel.gameObject.SetActive(index == GIFTS_TAB_IX);
            FacebookConnectPanel.gameObject.SetActive(index == CONNECT_TAB_IX);

            // All three data panels are cleared before the selected one reloads, so the hidden
            // panels keep no old lists.
            Clear();

            switch (index)
            {
                case INBOX_TAB_IX:
                    InboxPanel.LoadData();
                    break;
                case GIFTS_TAB_IX:
                    GiftsPanel.LoadGifts();
                    break;
                case FRIENDS_TAB_IX:
                    FriendsPanel.LoadFriends(true);
                    break;
                // The connect panel has nothing to load.
                case CONNECT_TAB_IX:
                    break;
            }

            // Set last, so an exception above leaves the previous index in place.
            CurrentTabIndex = index;
        }

        private void Clear()
        {
            InboxPanel.Clear();
            FriendsPanel.Clear(true);
            GiftsPanel.Clear();
        }

        /// <summary>
        /// Sets any number of badge objects on or off together, skipping null entries.
        /// </summary>
        public static void SetInboxBadges(params GameObject[] list)
        {
            // Does nothing while polling is paused, leaving InboxItemsWaiting and the badges as
            // they were.
            if (RoutinePolling.PausePolling)
            {
                return;
            }

            try
            {
                // Pending friend requests alone turn the badges on without looking at gifts; this
                // branch never turns them off.
                if (FriendsManager.Instance.GetFriendRequests().Count > 0)
                {
                    InboxItemsWaiting = true;

                    foreach (var item in list)
                    {
                        if (item != null)
                        {
                            item.SetActive(true);
                        }
                    }
                }
                else
                {
                    // gift states 
                    GiftsManager.Instance.GetGifts((List<Gift> gifts) =>
                                                   {
                                                       // Stops at the first gift that qualifies: any system
                                                       // gift, or a gift from a current friend whose
                                                       // claimDate has passed. Gifts from senders not in
                                                       // the friend list never count.
                                                       foreach (var gift in gifts)
                                                       {
                                                           //if we happen to have a system gift which hasn't been claimed
                                                           if (gift.systemGift)
                                                           {
                                                               InboxItemsWaiting = true;

                                                               foreach (var item in list)
                                                               {
                                                                   if (item != null)
                                                                   {
                                                                       item.SetActive(true);
                                                                   }
                                                               }
                                                               return;
                                                           }
                                                           //find out if the gift is available yet
                                                           var friend = FriendsManager.Instance.GetFriend(gift.senderID);

                                                           if (friend != null && gift.claimDate.IsInThePast())
                                                           {
                                                               InboxItemsWaiting = true;

                                                               foreach (var item in list)
                                                               {
                                                                   if (item != null)
                                                                   {
                                                                       item.SetActive(true);
                                                                   }
                                                               }
                                                               return;
                                                           }
                                                       }

                                                       // Reached only when no gift qualifies, including
                                                       // when the list is empty.
                                                       InboxItemsWaiting = false;

                                                       foreach (var item in list)
                                                       {
                                                           if (item != null)
                                                           {
                                                               item.SetActive(false);
                                                           }
                                                       }
                                                   });
                }
            }
            catch (Exception e)
            {
                // Catches exceptions thrown while SetInboxBadges runs; if GetGifts calls back
                // later, that callback runs outside this try.
                Logger.Info("Failed to initialize the badges: social ui");
            }
        }

        /// <summary>
        /// Parents the child without keeping its world position, then anchors it to all four edges
        /// with zero offsets so it exactly fills the parent.
        /// </summary>
        public void SetAndStretchToParentSize(RectTransform parent, GameObject child)
        {
            child.transform.SetParent(parent, false);
            RectTransform childRectTransform = child.GetComponent<RectTransform>();
            childRectTransform.anchorMin = new Vector2(0, 0);
            childRectTransform.anchorMax = new Vector2(1, 1);
            childRectTransform.pivot = new Vector2(0.5f, 0.5f);
            childRectTransform.anchoredPosition3D = Vector3.zero;
            childRectTransform.offsetMax = Vector2.zero;
            childRectTransform.offsetMin = Vector2.zero;
        }

        /// <summary>
        /// Hides every tab, then always shows friends; shows connect only when the Facebook status
        /// is NOT_STARTED or DISCONNECTED, gifts when there is at least one friend, and inbox when
        /// there is a system gift or a friend request.
        /// </summary>
        public void TurnOnTabs()
        {
            foreach (Image v in Tabs)
            {
                v.gameObject.SetActive(false);
            }
            Tabs[FRIENDS_TAB_IX].gameObject.SetActive(true);
            Tabs[CONNECT_TAB_IX].gameObject.SetActive(EPSFacebookManager.GetFacebookStatus() == 
            	EPSFacebookManager.FBStatus.NOT_STARTED || 
            	EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.DISCONNECTED);
            Tabs[GIFTS_TAB_IX].gameObject.SetActive(FriendsManager.Instance.Friends.Count > 0);
            Tabs[INBOX_TAB_IX].gameObject.SetActive(
            	GiftsManager.Instance.GetGifts().Where(g => g.systemGift == true).ToList().Count > 0 ||
            	FriendsManager.Instance.GetFriendRequests().Count > 0);
        }
    }
}
