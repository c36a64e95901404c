/*
 * Shows one of two lists: coin gifts the player can accept or, when none qualify, friends to send
 * gold to. LoadGifts starts each refresh by fading out, toggling the Facebook rows and starting
 * ScrollToTop, which fades back in. It then asks GiftsManager for gifts, and the callback in
 * CheckForPendingGold picks a panel and fills ContentScroll from one of the two toListEntries
 * overloads. Both overloads call Clear first, which destroys the active rows and empties friends
 * and gifts, so only one list is shown at a time. Sending or accepting gold goes through the
 * server managers and ends in another LoadGifts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;
using Zeus.Views;

namespace UI.Screens
{
    /// <summary>
    /// Awake reads the Animator with GetComponent, and this attribute makes sure there is one.
    /// </summary>
    [RequireComponent(typeof(Animator))]
	public class GiftsUI : MonoBehaviour
	{
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GiftsUI));

        /// <summary>
        /// Parent of every list row. Clear destroys only its active children, so inactive children
        /// stay.
        /// </summary>
        [SerializeField] private GameObject ContentScroll;
        [SerializeField] private ScrollRect ContentScrollRect;
        /// <summary>
        /// Both templates are cloned once per row. Init and Clear set them inactive, and
        /// FillScrollableArea activates only the clones.
        /// </summary>
        [SerializeField] private RequestFriendEntry requestFriendEntryTemplate;
        [SerializeField] private FriendlyGift friendGiftEntryTemplate;

        [Space(10)]
        [Header("[Re]Connect to Facebook list entries")]
        [SerializeField] private GameObject ConnectToFBListEntry;
        [Space(10)]
        [Header("[Re]Connect to Facebook list entries")]
        [SerializeField] private GameObject ReConnectFBListEntry;

        [Space(10)]
        [Header("LeftPannels")]
        [SerializeField] private GameObject GiftsToAcceptRoot;
        [SerializeField] private GameObject GiftsToSendAndRequestRoot;
        [SerializeField] private GameObject NoGiftsToSendOrRequestRoot;
        [SerializeField] private TextMeshProUGUI TotalGoldReceivedLabel;

        /// <summary>
        /// Coin prefab handed to each CurrencyStream built in StartGoldStream.
        /// </summary>
        [SerializeField] private AnimatedCoin coinObject;

        [Header("Coin Animation")]
        // Coin Number
        [Header("Accepting all gifts")]
        [SerializeField] private int coinNumberAll = 20;
        [SerializeField] private float currencyTravelTimeAll = 1.0f;
        [SerializeField] private float currencyStreamTimeAll = 1.0f;

        /// <summary>
        /// Disabled by OnAcceptAll. It is enabled again only in the no-acceptable-gifts branch of
        /// CheckForPendingGold.
        /// </summary>
        [SerializeField] private Button AcceptAllBtn;
        [SerializeField] private TextMeshProUGUI numberOfGiftingFriends;

        [SerializeField] private Transform currencyStartPoint;

        private Animator animator = null;

        /// <summary>
        /// Friends shown in the send list, filtered and sorted by the friend overload of
        /// toListEntries.
        /// </summary>
        private List<FriendsEntry> friends = new List<FriendsEntry>();
        /// <summary>
        /// The full, unfiltered gift list from the last fetch. OnAcceptAll filters it again with
        /// acceptableGift.
        /// </summary>
        private List<Gift> friendGifts = new List<Gift>();
        /// <summary>
        /// Acceptable gifts shown as rows, newest claim date first.
        /// </summary>
        private List<Gift> gifts = new List<Gift>();

        /// <summary>
        /// Sum of cardCount over acceptable gifts. OnAcceptFriendGift lowers it by each accepted
        /// coin gift, never below zero.
        /// </summary>
        private long totalGoldAvailable = 0;

        private void Awake()
        {
            animator = gameObject.GetComponent<Animator>();
        }

        public void Init()
        {
            requestFriendEntryTemplate.gameObject.SetActive(false);
            ConnectToFBListEntry.SetActive(false);
            ReConnectFBListEntry.SetActive(false);
        }

        public void LoadGifts()
        {
            // FadeOut is triggered before ScrollToTop runs, and ScrollToTop triggers FadeIn.
            PlayFadeOutAnimation();

            ConnectToFBListEntry.SetActive(EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.NOT_LINKED);
            ReConnectFBListEntry.SetActive(EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.DISCONNECTED);

            // StartCoroutine runs ScrollToTop's body up to its yield straight away, so the scroll
            // reset and the FadeIn trigger happen during this call.
            StartCoroutine(ScrollToTop());

            CheckForPendingGold();
        }

        /// <summary>
        /// Clears the scroll area, then keeps friends that are not INVITE_SENT and pass
        /// CanBeGiftInvited. It orders them by trophies, highest first, and returns one inactive
        /// cloned row per friend.
        /// </summary>
        private List<GameObject> toListEntries(List<FriendsEntry> allFriends)
        {
            var friendListEntries = new List<GameObject>();
            Func<FriendsEntry, bool> facebookPredicate = (FriendsEntry f) => { return f.friendType != FriendType.FACEBOOK; };
            if (EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.CONNECTED)
            {
                facebookPredicate = f => true;
            }

            var sendGiftToIds = new HashSet<string>(GiftsManager.Instance.GetGifts().Where(g => !g.systemGift && g.senderID != null).Select(g => g.senderID));
            Clear();
            // For example, friends with 300, 1200 and 50 trophies come out in the order 1200, 300,
            // 50, and that becomes their order in the list.
            friends = allFriends.Where(x => x.friendType != FriendType.INVITE_SENT && x.CanBeGiftInvited())
                                .OrderByDescending(x => x.trophies)
                                .ToList();

            var friendEntries =
                friends.Select(x => Instantiate(requestFriendEntryTemplate).Init(x))
                .ToList();

            friendListEntries.AddRange(friendEntries);

            return friendListEntries;
        }

        /// <summary>
        /// Clears the scroll area, keeps only gifts passing acceptableGift, sorts them newest
        /// claimDate first, and clones a FriendlyGift row for each.
        /// </summary>
        private List<GameObject> toListEntries(List<Gift> allGifts)
        {
            var giftListEntries = new List<GameObject>();
            Func<FriendsEntry, bool> facebookPredicate = (FriendsEntry f) => { return f.friendType != FriendType.FACEBOOK; };
            if (EPSFacebookManager.GetFacebookStatus() == EPSFacebookManager.FBStatus.CONNECTED)
            {
                facebookPredicate = (FriendsEntry f) => { return true; };
            }

            var sendGiftToIds = new HashSet<string>(GiftsManager.Instance.GetGifts().Where(g => !g.systemGift && g.senderID != null).Select(g => g.senderID));
            Clear();
            // The result is stored in the gifts field, replacing what Clear just emptied.
            gifts = allGifts.Where(acceptableGift).
                             OrderByDescending(x => x.claimDate.Time()).
                             ToList();

            var friendGiftEntries =
                gifts.Select(delegate(Gift x)
                {
                    var friendGiftEntry = Instantiate(friendGiftEntryTemplate);
                    friendGiftEntry.Init(x);
                    return friendGiftEntry.gameObject;
                })
                .ToList();

            giftListEntries.AddRange(friendGiftEntries);

            return giftListEntries;
        }

        /// <summary>
        /// Activates each row and parents it under ContentScroll in list order. Passing false to
        /// SetParent keeps local layout values instead of world position.
        /// </summary>
        private void FillScrollableArea(List<GameObject> entries)
        {
            var enumerator = entries.GetEnumerator();
            for (; enumerator.MoveNext();)
            {
                var entry = enumerator.Current;
                entry.gameObject.SetActive(true);
                entry.transform.SetParent(ContentScroll.gameObject.transform, false);
            }
        }

        private void CheckForPendingGold()
        {
            // All three panels are hidden until the gift fetch returns, and the callback then
            // shows exactly one of them.
            GiftsToAcceptRoot.SetActive(false);
            GiftsToSendAndRequestRoot.SetActive(false);
            NoGiftsToSendOrRequestRoot.SetActive(false);
            GiftsManager.Instance.GetGifts(delegate (List<Gift> gifts)
            {
                // This gets called on timeout after exiting the screen.
                // For unknown reason, there is no exception issued - so check
                // whether its safe to access GameObject components now.
                if (this == null || gameObject == null)
                {
                    return;
                }
                // anyGifts is true when no gift is acceptable, so the !anyGifts branch below is
                // the one that lists gifts.
                var anyGifts = gifts.Count(acceptableGift) == 0;
                // For example, acceptable gifts with cardCount 100 and 250 give 350.
                totalGoldAvailable = gifts.Where(acceptableGift).Sum(g => g.cardCount);
                // The friend-count label shows only for two or more acceptable gifts. With one
                // gift it is hidden, though its text is still set.
                numberOfGiftingFriends.gameObject.SetActive((gifts.Where(acceptableGift).Count() > 1));
                numberOfGiftingFriends.text = LocalisationManager.Instance.LookupString("social.friend.gold.collect.3", gifts.Where(acceptableGift).Count());
                // The delegate parameter gifts shadows the field of the same name, so this stores
                // the whole fetched list, unfiltered.
                friendGifts = gifts;
                if (!anyGifts)
                {
                    GiftsToAcceptRoot.SetActive(true);
                    UpdateCoinsCount(totalGoldAvailable);
                    // This passes the callback's list, and the overload then assigns the filtered
                    // list to the gifts field.
                    FillScrollableArea(toListEntries(gifts));
                }
                else
                {
                    // show send gifts and requests
                    FillScrollableArea(toListEntries(FriendsManager.Instance.Friends));
                    // friends has just been refilled by the toListEntries call above, so this
                    // count reflects the current filter.
                    if (friends.Count > 0)
                    {
                        GiftsToSendAndRequestRoot.SetActive(true);
                    }
                    else
                    {
                        NoGiftsToSendOrRequestRoot.SetActive(true);
                    }
                    AcceptAllBtn.interactable = true;
                }
            });
        }

        void UpdateCoinsCount(long goldTotal)
        {
            // The gold total is formatted first, then inserted into the localised received-gold
            // string.
            TotalGoldReceivedLabel.text = LocalisationManager.Instance.LookupString("social.inbox.received.gold", LocalisationManager.Instance.FormatIntToString(goldTotal, false));
        }

        /// <summary>
        /// A gift qualifies only if it is not a system gift and is of type COINS. Its sender must
        /// be a known friend or match ProfileManager's AdminID, and its claimDate must be null or
        /// already past. For example, a coin gift from a friend with a future claimDate is left out
        /// until that date passes.
        /// </summary>
        private bool acceptableGift(Gift g)
        {
            return !g.systemGift && g.GetGiftType() == CardType.COINS && // gift of correct type
                   (FriendsManager.Instance.GetFriend(g.senderID) != null || ProfileManager.Instance.AdminID().Equals(g.senderID)) &&
                   (g.claimDate == null || g.claimDate.IsInThePast());

        }

        private IEnumerator ScrollToTop()
        {
            // Forces a layout pass so the rect height read below is current.
            Canvas.ForceUpdateCanvases();

            RectTransform rt = ContentScroll.GetComponent<RectTransform>();

            float elasticity = ContentScrollRect.elasticity;
            // Elasticity is zeroed while the position is set and then restored from the saved
            // value.
            ContentScrollRect.elasticity = 0;

            if (rt != null)
            {
                // Sets y to minus half the content height. For example, a height of 800 gives an
                // anchored y of -400.
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -rt.rect.height / 2);
            }

            // Zeroing velocity stops any leftover scroll momentum from moving the content away
            // from the reset position.
            ContentScrollRect.velocity = Vector2.zero;

            ContentScrollRect.elasticity = elasticity;
            PlayFadeInAnimation();

            yield return null;
        }

        public void Clear()
        {
            ConnectToFBListEntry.SetActive(false);
            ReConnectFBListEntry.SetActive(false);

            friendGiftEntryTemplate.gameObject.SetActive(false);

            // Active children are collected first and destroyed in a second pass, so the
            // transform's children are not changed while being enumerated.
            var entriesToDestroy = new List<GameObject>();
            var prodEnum = ContentScroll.gameObject.transform.GetEnumerator();
            for (; prodEnum.MoveNext();)
            {
                var transform = (Transform)prodEnum.Current;
                if (transform.gameObject.activeSelf)
                {
                    entriesToDestroy.Add(transform.gameObject);
                }
            }

            prodEnum = entriesToDestroy.GetEnumerator();
            for (; prodEnum.MoveNext();)
            {
                var entry = (GameObject)prodEnum.Current;
                Destroy(entry);
            }

            // Only friends and gifts are emptied. friendGifts keeps the last fetched list for
            // OnAcceptAll.
            friends.Clear();
            gifts.Clear();
        }

        private void PlayFadeInAnimation()
        {
            animator.SetTrigger("FadeIn");
        }

        private void PlayFadeOutAnimation()
        {
            animator.SetTrigger("FadeOut");
        }

        /// <summary>
        /// Sends gold to one friend. On success it records the gift, reloads the screen and
        /// refreshes the profile, which then fires the gift-sent achievement.
        /// </summary>
        public void OnSendRequest(RequestFriendEntry entry)
        {
            GiftsManager.Instance.SendExchangeAnalytic("gifts_tab", entry.GetFriendsEntry().adminID, null);
            ProfileManager.Instance.SendGold(new string[] { entry.GetFriendsEntry().adminID }, delegate (bool error)
            {
                if (!error)
                {
                    FriendsManager.Instance.OnSentGift(new string[] { entry.GetFriendsEntry().adminID });
                    LoadGifts();
                    ProfileManager.Instance.RequestProfile(registerAchievement);
                }
                else if (error && ServerDataManager.Instance.GetErrorType() == ServerDataManager.ServerErrorType.SocialError)
                {
                    // The popup text is whatever follows the first '=' in the server error string.
                    // For example, "code=Limit reached" shows "Limit reached".
                    PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Social Error", ServerDataManager.Instance.GetErrorString().Split(new[] { '=' })[1], "Ok"), false);
                    ServerDataManager.Instance.ClearServerError();
                    // The error is cleared and the nonce rolled back after showing the popup.
                    ServerDataManager.Instance.RollBackNonce();
                }
            }
            );
        }

        public void ConnectToFacebook()
        {
            // If no SocialUI exists in the scene, the login request is skipped.
            SocialUI socialUI = FindObjectOfType<SocialUI>();
            if (socialUI != null)
            {
                socialUI.OnFacebookLogin(false);
            }
        }

        /// <summary>
        /// Sends gold to every friend in the current list with a single SendGold call, after one
        /// analytics event per friend. An empty list sends no analytics and passes an empty array.
        /// </summary>
        public void OnSendRequestToAll()
        {
            string[] adminIDs = friends.Select(e => e.adminID).ToArray();
            foreach (string id in adminIDs)
            {
                GiftsManager.Instance.SendExchangeAnalytic("gifts_tab", id, null);
            }

            ProfileManager.Instance.SendGold(adminIDs, delegate (bool error)
            {
                if (!error)
                {
                    FriendsManager.Instance.OnSentGift(adminIDs);
                    LoadGifts();
                    ProfileManager.Instance.RequestProfile(registerAchievement);
                }
                else if (error && ServerDataManager.Instance.GetErrorType() == ServerDataManager.ServerErrorType.SocialError)
                {
                    PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Social Error", ServerDataManager.Instance.GetErrorString().Split(new[] { '=' })[1], "Ok"), false);
                    ServerDataManager.Instance.ClearServerError();
                    ServerDataManager.Instance.RollBackNonce();
                }
            }
            );
        }

        /// <summary>
        /// The success flag from RequestProfile is ignored, and the achievement event fires either
        /// way.
        /// </summary>
        private void registerAchievement(bool suc)
        {
            AchievementEvent ae = new GiftSentEvent();
            ae.Init();
            AchievementManager.Instance.TriggerEvent(ae);
        }

        public void OnAcceptAll()
        {
            AcceptAllBtn.interactable = false;
            // Acceptable gifts are recomputed from friendGifts at the moment of the tap.
            var acceptableGifts = friendGifts.Where(acceptableGift)
                                             .ToList();
            bool syncError = false;
            // Gold is read before accepting so the coin stream can count up from the old balance.
            var startingCurrency = ProfileManager.Instance.Gold();

            // ConvertAll(e => e) passes a new list, so acceptableGifts stays unchanged for the
            // loop in the callback.
            GiftsManager.Instance.OnAcceptAllGifts(acceptableGifts.ConvertAll(e => e),
                                                  delegate (bool err)
            {
                if (!err)
                {
                    foreach (Gift gift in acceptableGifts)
                    {
                        bool syncErr = FriendsManager.Instance.OnAcceptGift(gift);
                        // syncError becomes true if any single OnAcceptGift reports a sync error,
                        // and that triggers the friend refetch below.
                        syncError = syncError || syncErr;
                    }

                    // totalGoldAvailable is not reduced here, so the label keeps showing the
                    // amount just collected.
                    UpdateCoinsCount(totalGoldAvailable);
                    StartGoldStream(currencyStartPoint, currencyStreamTimeAll, currencyTravelTimeAll, coinNumberAll, totalGoldAvailable, startingCurrency);
                    NavbarController navbar = FindObjectOfType<NavbarController>();
                    if (navbar)
                    {
                        navbar.UpdateBackendControlledData();
                    }

                    if (syncError)
                    {
                        FriendsManager.Instance.GetFriends(null);
                    }
                }
                else if (err && ServerDataManager.Instance.GetErrorType() == ServerDataManager.ServerErrorType.SocialError)
                {
                    PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup("Social Error", ServerDataManager.Instance.GetErrorString().Split(new[] { '=' })[1], "Ok"), false);
                    ServerDataManager.Instance.ClearServerError();
                    ServerDataManager.Instance.RollBackNonce();
                }
            }
            );
        }
        /// <summary>
        /// Builds a standalone GameObject with a CurrencyStream that animates coinNumber coins from
        /// currencyStartPoint to the menu coin target, starting from startingCurrency. When the
        /// animation ends it calls LoadGifts, which rebuilds the screen.
        /// </summary>
        public void StartGoldStream(Transform currencyStartPoint, float currencyStreamTime, float currencyTravelTime, int coinNumber, long gift, long startingCurrency)
        {
            GameObject streamGO = new GameObject("currencyStream");
            streamGO.transform.localPosition = new Vector3(0, 0, 0);
            var stream = streamGO.AddComponent<CurrencyStream>();
            stream.Initialise(currencyStartPoint, GlobalMenuController.Instance.CoinTargetTransform, coinObject, startingCurrency,
                                      GlobalMenuController.Instance.GoldValue, coinNumber, true);
            stream.OnAnimationFinished = () =>
            {
                LoadGifts();
            };
            stream.StartAnimation(gift, currencyStreamTime, currencyTravelTime

                                  , null, null, null, true);
        }

        /// <summary>
        /// Accepts one gift after disabling its row. The anonymous method has no parameter list, so
        /// its body runs whatever the callback passes.
        /// </summary>
        public void OnAcceptFriendGift(FriendlyGift entry)
        {
            entry.DisableInput();
            // Gold is the starting value for coin gifts and gems for any other type.
            long startingCurrency = entry.GetGift().GetGiftType() == CardType.COINS ? ProfileManager.Instance.Gold() : ProfileManager.Instance.Gems();
            GiftsManager.Instance.OnAcceptFriendGift(entry.GetGift(), delegate
            {
                StartGoldStream(entry.goldImgTransform, currencyStreamTimeAll, currencyTravelTimeAll, coinNumberAll, entry.GetGift().cardCount, startingCurrency);
                if (entry.GetGift().GetGiftType() == CardType.COINS)
                {
                    // Subtracts this gift and clamps at zero. For example, 350 minus 100 gives
                    // 250, and 350 minus 400 gives 0.
                    totalGoldAvailable = (long)Mathf.Max(0, totalGoldAvailable - entry.GetGift().cardCount);
                    UpdateCoinsCount(totalGoldAvailable);
                    // Only coin gift rows are destroyed here. Other rows stay until the stream's
                    // LoadGifts rebuilds the list.
                    Destroy(entry.gameObject);
                    NavbarController navbar = FindObjectOfType<NavbarController>();
                    if (navbar)
                    {
                        navbar.UpdateBackendControlledData();
                    }
                }
            }
            );
        }
    }
}
