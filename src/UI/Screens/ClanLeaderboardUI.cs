/*
 * Shows the clan leaderboard tab, with a left panel for the player's clan and a scroll list built
 * from ProfileManager.LBClans. LoadClanLeaderboard clears the list, then stops at the locked view,
 * redraws cached data when the last successful fetch is recent, or requests fresh data and redraws
 * in the callback. GenerateLeaderboard turns the top entries and the entries around the player's
 * clan into rows, adding a blank row for skipped ranks and picking the row to scroll to.
 * FillGlobalLeaderboard parents the rows, and SnapTo centres that row. ShowClanInfo fetches one
 * row's clan and opens a member-info popup.
 */
namespace UI.Screens
{
    using System.Collections.Generic;
    using System.Linq;
    using log4net;
    using Zeus;
    using UnityEngine;
    using UnityEngine.UI;
    using TMPro;
    using System.Collections;
    using System;

    [RequireComponent(typeof(Animator))]
    public class ClanLeaderboardUI : MonoBehaviour
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LeaderboardsUI));

        [Space(19)]
        [Header("Settings")]
        [SerializeField]
        private float minRefreshDelay = 30f;

        [SerializeField]
        private ScrollRect ContentScrollRect;

        /// <summary>
        /// Set in Init from ContentScrollRect.content. It is the parent of every row and the object
        /// Clear empties.
        /// </summary>
        private RectTransform ContentScroll;

        [SerializeField]
        private ClanLeaderboardItem ClanLeaderBoardItemTemplate;

        [SerializeField]
        private BlankLeaderboardItem BlankLeaderBoardItemTemplate;

        [SerializeField]
        private GameObject Spinner;

        [SerializeField]
        private GameObject LockedImage;

        [SerializeField]
        private TextMeshProUGUI ReachXToUnlockLabel;
        
        [Space(19)]
        [Header("LeftPanel")]
        [SerializeField]
        private GameObject LeftPanelRoot;

        [SerializeField]
        private GameObject ClanActive;

        [SerializeField]
        private GameObject NoClanActive;

        [SerializeField]
        private ClanBadge ClanBadgePrefab;

        [SerializeField]
        private RectTransform ClanIconContainer;

        private ClanBadge clanIcon;

        [SerializeField]
        private Text ClanName;

        [SerializeField]
        private TextMeshProUGUI TrophyCount;

        [SerializeField]
        private TextMeshProUGUI CurrentRank;
        
        [SerializeField]
        private RectTransform ClanBackground;

        private bool loadingLeaderboard;
        /// <summary>
        /// Row that SnapTo scrolls to: the own clan's row if it appears, otherwise the first row.
        /// Clear resets it.
        /// </summary>
        private GameObject playerEntry;
        private ClansRoot parentUI;
        private Animator animator;

        public const string CLAN_NOT_FOUND_ERR = "clan_not_found";
        /// <summary>
        /// Static, so the throttle is shared by all instances and survives reopening the screen,
        /// and it is set only on a successful fetch. With the default 30-second delay, the negative
        /// start makes the first call fetch, because the elapsed time is then at least 42.
        /// </summary>
        private static float lastUpdateTime = -42f;
        
		/// <summary>
		/// Must run before LoadClanLeaderboard or Clear, which use ContentScroll and animator. The
		/// templates are hidden here, and Instantiate copies that inactive state, which is why
		/// FillGlobalLeaderboard activates each row.
		/// </summary>
		public void Init()
        {
            ClanLeaderBoardItemTemplate.gameObject.SetActive(false);
            BlankLeaderBoardItemTemplate.gameObject.SetActive(false);
            LockedImage.gameObject.SetActive(false);
            ContentScroll = ContentScrollRect.content;
            
            animator = gameObject.GetComponent<Animator>();
            
            PopulateClanInfo();
            // Pins the background's bottom edge to its bottom anchor; only y changes.
            ClanBackground.offsetMin = new Vector2(ClanBackground.offsetMin.x, 0f);

            // May find nothing, which OpenSearch and OpenClan check before using it.
            parentUI = FindObjectOfType<ClansRoot>();
		}

		public void LoadClanLeaderboard(bool lockedState, bool playFadeIn = true)
        {
			// Clear runs first, so every path, including the locked one, starts from an empty
			// list.
			Clear();

            LockedImage.SetActive(lockedState);
            ReachXToUnlockLabel.text = LocalisationManager.Instance.LookupString("leaderboards.clan.locked.text", MetaConstsManager.metaConsts.minArenaForLeaderboards);
            if (lockedState)
            {
                return;
            }

            CurrentRank.text = string.Empty;
            
            // Measured from the last successful fetch, because a failed fetch leaves
            // lastUpdateTime unchanged.
            float timeSinceUpdate = Time.realtimeSinceStartup - lastUpdateTime;

            // A load in flight blocks new ones only up to twice minRefreshDelay. For example, with
            // 30 s, a call made while a request is pending and the last success was 50 s ago is
            // skipped, but at 70 s another request is sent.
            if (loadingLeaderboard && timeSinceUpdate < minRefreshDelay * 2)
            {
                Logger.InfoFormat("The clan leaderboard is already loading...");
                return;
            }

            // Recent data is redrawn from the cache without a fade-in, because this call leaves
            // playFadeInAnimation at its default.
            if (timeSinceUpdate < minRefreshDelay)
            {
                OnLeaderboardDataReceived();
                return;
            }

            loadingLeaderboard = true;
            Logger.InfoFormat("Loading the clan leaderboard ... last updated {0} seconds ago", timeSinceUpdate);
            Spinner.SetActive(true);

            MonoSingletonAuto<ProfileManager>.Instance.RequestClanLB(
                (bool error) =>
                    {
                        loadingLeaderboard = false;
                        
                        if (error)
                        {
                            Logger.Warn("Failed to fetch the clan leaderboard");
                            return;
                        }

                        // Stamped before the destroyed check, so the cached data counts as fresh
                        // even if this screen is gone.
                        lastUpdateTime = Time.realtimeSinceStartup;

                        // Unity's overloaded equality reports a destroyed component as null, so a
                        // response that arrives after the screen is destroyed stops here.
                        if (this == null || gameObject == null)
                        {
                            return;
                        }

                        Spinner.SetActive(false);

                        OnLeaderboardDataReceived(playFadeIn);
                    });
        }
        
        private void OnLeaderboardDataReceived(bool playFadeInAnimation = false)
        {
            if (MonoSingletonAuto<ProfileManager>.Instance.LBClans == null)
            {
                Logger.Warn("Failed to fetch the clan leaderboard");
                return;
            }
            
            // With a fade-in, the content starts transparent until SnapTo calls PlayAnimation,
            // which sets the animator's FadeIn flag.
            ContentScroll.GetComponent<CanvasGroup>().alpha = playFadeInAnimation ? 0 : 1;
            
            FillGlobalLeaderboard(GenerateLeaderboard());
            // StartCoroutine cannot run on an inactive object, hence the activeInHierarchy check.
            // GenerateLeaderboard has already set playerEntry by this point.
            if (playerEntry != null && gameObject.activeInHierarchy)
            {
                StartCoroutine(SnapTo(playerEntry.GetComponent<RectTransform>(), playFadeInAnimation));
            }

            // Replaces the plain number that GenerateLeaderboard wrote into CurrentRank with the
            // localised relative form. A position of 0 or less leaves the text empty, as
            // LoadClanLeaderboard set it.
            if (MonoSingletonAuto<ProfileManager>.Instance.LBClans.OurClanPosition > 0)
            {
                CurrentRank.text = LocalisationManager.Instance.FormatRelativePosition(
                       MonoSingletonAuto<ProfileManager>.Instance.LBClans.OurClanPosition.ToString());
            }
        }

        /// <summary>
        /// Assumes LBClans is non-null, which OnLeaderboardDataReceived checks first.
        /// </summary>
        private List<GameObject> GenerateLeaderboard()
        {
            List<GameObject> entries = new List<GameObject>();
            var leaderboardData = MonoSingletonAuto<ProfileManager>.Instance.LBClans;

            if (MonoSingletonAuto<ProfileManager>.Instance.LBClans.OurClanPosition > 0)
            {
                CurrentRank.text = leaderboardData.OurClanPosition.ToString();
            }
            
            entries.AddRange(ToLeaderboardUIEntries(leaderboardData.TopN, leaderboardData.OurClanPosition));

            if (leaderboardData.AroundUs.Length > 0)
            {
                // Counts the ranks between the top list and the first nearby entry. For example, a
                // TopN of 10 with AroundUs starting at rank 25 gives 14 hidden ranks (11 to 24),
                // while a start at rank 11 or lower gives 0 and no blank row.
                var blankNumber = Mathf.Max(0, leaderboardData.AroundUs[0].Rank - leaderboardData.TopN.Length - 1);
                if (blankNumber > 0)
                {
                    var item = Instantiate(BlankLeaderBoardItemTemplate);
                    item.Init(blankNumber);
                    entries.Add(item.gameObject);
                }
                // Passing TopN.Length skips nearby entries already shown in the top list. For
                // example, with 10 top entries and nearby ranks 8 to 12, only ranks 11 and 12 are
                // added.
                entries.AddRange(ToLeaderboardUIEntries(leaderboardData.AroundUs, leaderboardData.OurClanPosition, leaderboardData.TopN.Length));
            }

            // Falls back to the first row when the own clan was not among the entries.
            if (playerEntry == null && entries.Count > 0)
            {
                playerEntry = entries[0];
            }

            return entries;
        }

        /// <summary>
        /// Instantiates one copy of the still-inactive row template for each entry ranked above
        /// skipBefore. The row whose rank equals ourPosition is marked as the own clan and becomes
        /// playerEntry; if several ranks match, the last one wins.
        /// </summary>
        private List<GameObject> ToLeaderboardUIEntries(ClanLeaderboardEntry[] entries, int ourPosition, int skipBefore = 0)
        {
            List<GameObject> result = new List<GameObject>();

            foreach(var entry in entries)
            {
                if (entry.Rank <= skipBefore)
                {
                    continue;
                }
                var UIEntry = Instantiate(ClanLeaderBoardItemTemplate);
                var ownClan = entry.Rank == ourPosition;
                UIEntry.Init(new LeaderboardUIEntry(UIEntry.gameObject,
                        entry.Rank,  entry.ClanEncodedName, entry.ClanIcon, entry.ClanID, entry.ClanMembersCount, entry.ClanHonor, ownClan));
                result.Add(UIEntry.gameObject);

                if (ownClan)
                {
                    playerEntry = UIEntry.gameObject;
                }
            }

            return result;
        }

        private void FillGlobalLeaderboard(List<GameObject> entries)
        {
            foreach (GameObject entry in entries)
            {
                entry.gameObject.SetActive(true);
                // With worldPositionStays false, each row keeps its local layout values rather
                // than its world position. The order of the list becomes the sibling order.
                entry.transform.SetParent(ContentScroll.gameObject.transform, false);
            }
        }

        private IEnumerator SnapTo(RectTransform target, bool playFadeInAnimation = false)
        {
            // Waits one frame so the layout has placed the new rows before their positions are
            // read.
            yield return null;

            var contentScrollRectTransform = ContentScroll.GetComponent<RectTransform>();
            if (target == null || contentScrollRectTransform == null)
            {
                yield break;
            }

            // Zero elasticity stops the scroll rect from springing the content back while it is
            // being moved.
            ContentScrollRect.elasticity = 0;
            Canvas.ForceUpdateCanvases();
            Vector3 temp = contentScrollRectTransform.anchoredPosition;
            // Vertical distance from the content's pivot to the target in the scroll view's local
            // space; half the view's height is then subtracted so the target lands mid-view. For
            // example, a target 400 below the content pivot in a 600-high view gives 400 − 300 =
            // 100.
            temp.y = ((Vector2)ContentScrollRect.transform.InverseTransformPoint(contentScrollRectTransform.position) - (Vector2)ContentScrollRect.transform.InverseTransformPoint(target.position)).y;
            temp.y = temp.y - ContentScrollRect.GetComponent<RectTransform>().rect.height / 2f;
            contentScrollRectTransform.anchoredPosition = temp;

            if (playFadeInAnimation)
            {
                PlayAnimation();
            }
            else
            {
                ContentScrollRect.elasticity = 0.1f;   
            }
        }

        private bool loadingClanInfo;

        /// <summary>
        /// loadingClanInfo ignores further calls until the request's callback runs, whatever the
        /// outcome.
        /// </summary>
        public void ShowClanInfo(ClanLeaderboardItem item)
        {
            if (loadingClanInfo)
            {
                return;
            }

            loadingClanInfo = true;

            // Ensure we are grabbing the latest data
            MonoSingletonAuto<ProfileManager>.Instance.ClearCartelInfo();


            MonoSingletonAuto<ProfileManager>.Instance.RequestCartelDataInt64(
                item.entry.clanId,
                (bool error) =>
                {
                    // A request without an error can still carry ServerDataManager's
                    // clan_not_found string, which is treated as a failure.
                    if (!error && !CLAN_NOT_FOUND_ERR.Equals(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString()))
                    {
                        MetaCartel cartelInfo = MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(false);

                        // Falls back to GetCartelInfo(true) when the false variant returns null.
                        if(cartelInfo == null)
                        {
                            cartelInfo = MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true);
                        }

                        // Only the player's own clan gets the real member rank; any other clan is
                        // shown with MetaCartelRank.Unknown.
                        bool ownClan = cartelInfo.InternalID.Equals(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID);

                        if (ownClan)
                        {
                            ClanMemberInfoPopup popup = ClanMemberInfoPopup.Launch(
                                cartelInfo,
                                MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank);
                            PopupManager.LaunchPopup(popup);

                        }
                        else
                        {
                            ClanMemberInfoPopup popup = ClanMemberInfoPopup.Launch(
                                cartelInfo,
                                 MetaCartelRank.Unknown);                             
                            PopupManager.LaunchPopup(popup);
                        }
                    }
                    else
                    {
                        Logger.WarnFormat("Failed to load the clan info: {0}", item.entry.clanId);
                    }
					
                    loadingClanInfo = false;
                });

        }

        void PlayAnimation()
        {
            animator.SetBool("FadeIn",true);
        }

        void PopulateClanInfo()
        {
            // Does nothing when no left panel is assigned. A null CartelUID means the player has
            // no clan.
            if (LeftPanelRoot != null)
            {
                if (MonoSingletonAuto<ProfileManager>.Instance.GetProfile().CartelUID == null)
                {
                    NoClanActive.SetActive(true);
                    ClanActive.SetActive(false);
                }
                else
                {
                    ClanActive.SetActive(true);
                    NoClanActive.SetActive(false);
                    SetClanDetails();
                }
            }
        }

        /// <summary>
        /// Fills the details only when GetCartelInfo(true) returns data, and each call instantiates
        /// a new badge under ClanIconContainer.
        /// </summary>
        void SetClanDetails()
        {
            if (MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true) != null)
            {
                ClanName.text = MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true).Name;
                TrophyCount.text = LocalisationManager.Instance.FormatIntToString(MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true).Trophies);

                clanIcon = Instantiate(ClanBadgePrefab);
                clanIcon.Init(MonoSingletonAuto<ProfileManager>.Instance.GetCartelInfo(true).Icon);
                clanIcon.SetAndStretchToParentSize(ClanIconContainer);
            }
        }
        public void InfoButtonPressed()
        {
            ClanMemberInfoPopup popup = ClanMemberInfoPopup.Launch(MonoSingletonAuto<ProfileManager>.Instance.CartelData,
                MonoSingletonAuto<ProfileManager>.Instance.CartelMember.Rank);
            PopupManager.LaunchPopup(popup);
        }

        public void OpenSearch()
        {
            // Switches the ClansRoot found in Init to its tab 2; does nothing if none was found.
            if (parentUI != null)
            {
                parentUI.OnTabSelected(2);
            }
        }

        public void OpenClan()
        {
            if (parentUI != null)
            {
                parentUI.OnTabSelected(0);
            }
        }

        /// <summary>
        /// Only active children are destroyed, so inactive objects under the content survive, such
        /// as the templates deactivated in Init if they sit there. playerEntry is reset so that the
        /// next build picks its scroll target afresh.
        /// </summary>
        public void Clear()
        {
            playerEntry = null;
            LockedImage.SetActive(false);

            var allChildren = new List<GameObject>();
            foreach (Transform child in ContentScroll.gameObject.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    allChildren.Add(child.gameObject);
                }
            }

            foreach (var child in allChildren)
            {
                Destroy(child);
            }
        }
    }
}
