/*
 * Drives the season screen: a leaderboard list plus a left panel with season time left, current
 * and next tier chests and chip progress. LoadGlobalLeaderboard either reuses cached
 * ProfileManager data or requests it, then builds rows from templates, parents them under the
 * scroll content, scrolls to the player's row and updates the left panel. A static timestamp
 * shared by all panels throttles refetches, and a per-instance flag blocks overlapping requests.
 * Clear destroys built rows and forgets the player row before a rebuild.
 */
using System.Collections.Generic;
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Screens
{
    [RequireComponent(typeof(Animator))]
    public class SeasonPanel : MonoBehaviour
    {

        private static readonly ILog Logger = LogManager.GetLogger(typeof(SeasonPanel));

        [SerializeField] private GameObject ContentScroll;
        [SerializeField] private ScrollRect ContentScrollRect;
        [SerializeField] private GlobalLeaderboardItem GlobalLeaderBoardItemTemplate;
        [SerializeField] private BlankLeaderboardItem BlankLeaderBoardItemTemplate;
        [SerializeField] private GameObject Spinner;
        [SerializeField] private GameObject LockedImage;
        [SerializeField] private TextMeshProUGUI ReachXToUnlockLabel;

        [Space(19)]
        [Header("Left Panel")]
        [SerializeField] private TextMeshProUGUI timeLeftText;
        [SerializeField] private Image timeLeftBar;
        [SerializeField] private TextMeshProUGUI currentChestTitle;
        [SerializeField] private ChestAttachPoint currentChestAttachPoint;
        [SerializeField] private Image currentChipsBar;
        [SerializeField] private TextMeshProUGUI currentChipsLabel;
        [SerializeField] private ChestAttachPoint nextChestThumbnail;
        [SerializeField] private TextMeshProUGUI nextChestReq;

        [Space(19)]
        [Header("Settings")]
        [SerializeField] private float minRefreshDelay = 30f;

        /// <summary>
        /// True from sending a request until its callback runs.
        /// </summary>
        private bool loadingLeaderboard;

        /// <summary>
        /// Static, so every panel shares the throttle; the negative start makes the first elapsed
        /// time at least 42 seconds, above the default 30-second delay, so the first load fetches.
        /// </summary>
        private static float lastUpdateTime = -42f;
        
        /// <summary>
        /// Row to scroll to after a build: the player's row when one is built, with
        /// GenerateLeaderboard falling back to the first row; only Clear resets it.
        /// </summary>
        private GameObject playerEntry;
        private Animator animator;

        private void Awake()
        {
            // RequireComponent guarantees this Animator exists.
            animator = gameObject.GetComponent<Animator>();
        }

        public void Init()
        {
            // Templates are hidden so only clones appear, once FillGlobalLeaderboard activates
            // them.
            GlobalLeaderBoardItemTemplate.gameObject.SetActive(false);
            BlankLeaderBoardItemTemplate.gameObject.SetActive(false);
            LockedImage.gameObject.SetActive(false);
        }

        public void LoadGlobalLeaderboard(bool lockedState)
        {
            LockedImage.SetActive(lockedState);
            ReachXToUnlockLabel.text = LocalisationManager.Instance.LookupString("leaderboards.locked.text", new object[]
            {
                MetaConstsManager.metaConsts.minArenaForLeaderboards,
            });
            // A locked panel stops here and never fetches; the unlock text above is still written.
            if (lockedState)
            {
                return;
            }

            float secondsSinceLastUpdate = Time.realtimeSinceStartup - lastUpdateTime;

            // An in-flight request blocks new ones only for twice the refresh delay since the last
            // success; after that a new request goes out even if the old callback never came.
            if (loadingLeaderboard && secondsSinceLastUpdate < minRefreshDelay * 2f)
            {
                Logger.InfoFormat("The global leaderboard is already loading...");
                return;
            }

            // Within the delay and with cached data, the list is rebuilt from the cache without a
            // fade.
            if (secondsSinceLastUpdate < minRefreshDelay && MonoSingletonAuto<ProfileManager>.Instance.LBGlobal != null)
            {
                OnLeaderboardDataReceived(false);
                return;
            }

            loadingLeaderboard = true;

            Logger.InfoFormat("Loading the global leaderboard ... last updated {0} seconds ago", secondsSinceLastUpdate);
            Spinner.SetActive(true);
            // The callback may arrive after the panel is destroyed; Unity's overloaded null check
            // on this guards the UI calls.
            MonoSingletonAuto<ProfileManager>.Instance.RequestGlobalLB((error) =>
            {
                loadingLeaderboard = false;
                if (error)
                {
                    Logger.Warn("Failed to fetch leaderboards");
                    if (this != null && Spinner != null)
                    {
                        Spinner.SetActive(false);
                    }
                }
                else
                {
                    // Stored before the destroyed check, so a later panel still reuses this result
                    // through the shared timestamp.
                    lastUpdateTime = Time.realtimeSinceStartup;
                    if (this == null || gameObject == null)
                    {
                        return;
                    }

                    Spinner.SetActive(false);
                    OnLeaderboardDataReceived(true);
                }
            });
        }

        private void OnLeaderboardDataReceived(bool playFadeInAnimation = false)
        {
            // Guards both the cached and fresh paths against missing data.
            if (MonoSingletonAuto<ProfileManager>.Instance.LBGlobal == null)
            {
                Logger.Warn("Failed to fetch leaderboards");
                return;
            }

            // With a fade the list starts transparent; only SnapTo sets the FadeIn flag, and it
            // runs only when a player row exists and the panel is active.
            ContentScroll.GetComponent<CanvasGroup>().alpha = playFadeInAnimation ? 0f : 1f;
            FillGlobalLeaderboard(GenerateLeaderboard());

            if (playerEntry != null && gameObject.activeInHierarchy)
            {
                StartCoroutine(SnapTo(playerEntry.GetComponent<RectTransform>(), playFadeInAnimation));
            }

            UpdateLeftPanel();
        }

        /// <summary>
        /// Builds the list from the personal leaderboard; ranks come from array positions rather
        /// than entry data, and no fade or left-panel update follows.
        /// </summary>
        private void LoadGlobalLeaderboardEPS()
        {
            Spinner.SetActive(true);
            MonoSingletonAuto<ProfileManager>.Instance.RequestPersonalLB("TR", (error) =>
            {
                Spinner.SetActive(false);
                if (error || MonoSingletonAuto<ProfileManager>.Instance.LBPersonal.TopN == null)
                {
                    Logger.Warn("Failed to fetch leaderboards");
                    return;
                }

                FillGlobalLeaderboard(GenerateLeaderboardEPS());

                if (playerEntry != null && gameObject.activeInHierarchy)
                {
                    StartCoroutine(SnapTo(playerEntry.GetComponent<RectTransform>(), false));
                }
            });
        }

        private List<GameObject> GenerateLeaderboard()
        {
            List<GameObject> result = new List<GameObject>();

            GlobalLeaderboard gb = MonoSingletonAuto<ProfileManager>.Instance.LBGlobal;

            // Top rows come first; OurPosition marks the player's row by rank.
            result.AddRange(ToLeaderboardUIEntries(gb.TopN, gb.OurPosition));

            //must have a gap between the top N and our positions (ranks)
            if (gb.AroundUs.Length > 0)
            {
                // Ranks hidden between the top list and the first nearby rank. Example: 10 top
                // entries and nearby ranks starting at 50 give 50 - 10 - 1 = 39, one blank row for
                // ranks 11 to 49; overlap or adjacency gives 0 and no blank.
                int rankGap = Mathf.Max(0, gb.AroundUs[0].Rank - gb.TopN.Length - 1);
                if (rankGap > 0)
                {
                    BlankLeaderboardItem blankItem = Instantiate(BlankLeaderBoardItemTemplate);
                    blankItem.Init(rankGap);
                    result.Add(blankItem.gameObject);
                }

                // Passing TopN.Length skips nearby entries whose rank is already in the top list,
                // so overlapping ranks aren't shown twice.
                result.AddRange(ToLeaderboardUIEntries(gb.AroundUs, gb.OurPosition, gb.TopN.Length));
            }

            // If no row matched the player, scrolling targets the first row.
            if (playerEntry == null && result.Count > 0)
            {
                playerEntry = result[0];
            }

            return result;
        }

        private List<GameObject> ToLeaderboardUIEntries(LeaderboardEntry[] entries, int ourPosition, int skipBefore = 0)
        {
            // A missing array yields no rows rather than an exception.
            if (entries == null)
            {
                return new List<GameObject>(0);
            }

            var result = new List<GameObject>();

            foreach (var entry in entries)
            {
                // Ranks at or below skipBefore are skipped; with the default 0 every positive rank
                // is kept.
                if (entry.Rank <= skipBefore)
                {
                    continue;
                }

                GlobalLeaderboardItem item = Instantiate(GlobalLeaderBoardItemTemplate);

                // The player is recognised by rank equal to ourPosition, not by id.
                var isMe = entry.Rank == ourPosition;
                // Icon names become paths under Avatars/, and honour is cast to long for the
                // entry.
                item.Init(new LeaderboardUIEntry(
                    item.gameObject,
                    entry.Rank,
                    entry.PlayerEncodedName,
                    "Avatars/" + entry.PlayerIcon,
                    entry.PlayerAdminID,
                    (long)entry.PlayerHonor,
                    isMe
                    ));
                result.Add(item.gameObject);

                if (isMe)
                {
                    playerEntry = item.gameObject;
                }
            }

            return result;
        }

        private List<GameObject> GenerateLeaderboardEPS()
        {
            List<GameObject> result = new List<GameObject>();

            MetaPersonalLB personal = MonoSingletonAuto<ProfileManager>
                .Instance
                .LBPersonal;

            // Ranks are index + 1, and OurPosition is compared to the zero-based index here and as
            // OurPosition + 1 below, so it is treated as a zero-based position.
            for (int index = 0; index < personal.TopN.Length; index++)
            {
                GlobalLeaderboardItem item = Instantiate(GlobalLeaderBoardItemTemplate);
                item.Init(new LeaderboardUIEntry(item.gameObject, index + 1, personal.TopN[index].Name,
                    personal.TopN[index].Avatar != null ? personal.TopN[index].Avatar.ToString() : null,
                    personal.TopN[index].ProfileID, personal.TopN[index].Value, index == personal.OurPosition));
                result.Add(item.gameObject);

                if (index == personal.OurPosition)
                {
                    playerEntry = item.gameObject;
                }
            }

            // When the player falls outside the top list, a blank row and then a window of nearby
            // rows around the player's rank follow.
            if (personal.OurPosition + 1 > personal.TopN.Length)
            {
                // The window starts half its length above the player's rank. Example: OurPosition
                // 49 (rank 50) with 5 nearby entries gives 50 - 2 = 48, so rows show ranks 48 to
                // 52 and rank 50 is marked as the player.
                int startIndex = personal.OurPosition + 1 - personal.AroundUs.Length / 2;

                BlankLeaderboardItem blankItem = Instantiate(BlankLeaderBoardItemTemplate);
                // The blank row gets startIndex minus the top count; with 10 top entries and a
                // start of 48 that is 38.
                blankItem.Init(startIndex - personal.TopN.Length);
                result.Add(blankItem.gameObject);

                for (int index = 0; index < personal.AroundUs.Length; index++)
                {
                    GlobalLeaderboardItem item = Instantiate(GlobalLeaderBoardItemTemplate);

                    item.Init(new LeaderboardUIEntry(
                        item.gameObject,
                        startIndex,
                        personal.AroundUs[index].Name,
                        personal.AroundUs[index].Avatar != null ? personal.AroundUs[index].Avatar.ToString() : null,
                        personal.AroundUs[index].ProfileID,
                        personal.AroundUs[index].Value,
                        startIndex == (personal.OurPosition + 1)));
                    result.Add(item.gameObject);

                    if (startIndex == (personal.OurPosition + 1))
                    {
                        playerEntry = item.gameObject;
                    }

                    // Ranks are assigned by counting up from startIndex, not read from the
                    // entries.
                    ++startIndex;
                }
            }

            return result;
        }

        private void FillGlobalLeaderboard(List<GameObject> entries)
        {
            foreach (var entry in entries)
            {
                // Clones copy the inactive template state, so each is activated here;
                // worldPositionStays false keeps local placement for the layout.
                entry.gameObject.SetActive(true);
                entry.transform.SetParent(ContentScroll.gameObject.transform, false);
            }
        }

        private System.Collections.IEnumerator SnapTo(RectTransform target, bool playFadeInAnimation = false)
        {
            // The moved rect is the scroll content; target is the row to bring into view.
            RectTransform _target = ContentScroll.GetComponent<RectTransform>();
            if (target == null || _target == null)
            {
                yield break;
            }

            // Elasticity is zeroed while the content position is set directly, then set to 0.1
            // afterwards regardless of its earlier value.
            ContentScrollRect.elasticity = 0f;

            // Layout is flushed first so the row and content positions read below are current.
            Canvas.ForceUpdateCanvases();

            Vector3 position = _target.anchoredPosition;
            // The content's y becomes the vertical distance between content and row in the scroll
            // rect's local space, less half the scroll rect's height.
            position.y = ContentScrollRect.transform.InverseTransformPoint(_target.transform.position).y -
                ContentScrollRect.transform.InverseTransformPoint(target.transform.position).y;
            position.y -= ContentScrollRect.GetComponent<RectTransform>().rect.height / 2.0f;
            _target.anchoredPosition = position;

            Canvas.ForceUpdateCanvases();

            ContentScrollRect.elasticity = 0.1f;

            // With no yield after the guard, the whole coroutine, including this trigger, runs
            // within the StartCoroutine call.
            if (playFadeInAnimation)
            {
                PlayAnimation();
            }
        }

        public void OpenProfile(GlobalLeaderboardItem item)
        {
            // Both public overloads pass the row's entry, context menu anchors and button to the
            // shared private overload.
            OpenProfile(item.entry, item.contextMenuParent, item.contextMenuContainer, item.button);
        }

        public void OpenProfile(FriendLeaderboardItem item)
        {
            OpenProfile(item.entry, item.contextMenuParent, item.contextMenuContainer, item.button);
        }

        private void OpenProfile(LeaderboardUIEntry entry, RectTransform contextMenuParent, RectTransform contextMenuContainer,
            Button button)
        {
            //EPS - don't show your own profile
            if (MonoSingletonAuto<ProfileManager>.Instance.GetAnalID() != entry.playerId)
            {
                // Touch 0's screen position is converted through the main camera to place the
                // context menu at the tap.
                Vector3 position = Camera.main.ScreenToWorldPoint(MonoSingletonAuto<ZALVATIA.InputManager>.Instance.TouchPosition(0));
                // The button stays disabled while the menu is open; the closing callback
                // re-enables it, or it is re-enabled at once when DisplayPopup returns false.
                button.interactable = false;

                DefaultContextDesc desc = new DefaultContextDesc();
                desc.container = contextMenuContainer;
                desc.parent = contextMenuParent;
                desc.desiredPosition = position;
                desc.visibleOptions = ContextVisibleOptions.Default;
                desc.targetMember = new MetaID(entry.playerId);
                desc.targetName = entry.playerName;
                if (!ContextMenuPopup.DisplayPopup(
                        desc,
                    (AbstractPopupController.popupClosing)(() =>
                    {
                        button.interactable = true;
                    })))
                {
                    button.interactable = true;
                }
            }
        }

        public void Clear()
        {
            // Forgetting the player row makes the next build choose again.
            playerEntry = null;
            LockedImage.SetActive(false);
            List<GameObject> toClear = new List<GameObject>();

            foreach (Transform child in ContentScroll.gameObject.transform)
            {
                // Only active children are collected and destroyed; inactive children stay.
                if (child.gameObject.activeSelf)
                {
                    toClear.Add(child.gameObject);
                }
            }

            foreach (var obj in toClear)
            {
                Object.Destroy(obj);
            }
        }

        private void PlayAnimation()
        {
            animator.SetBool("FadeIn", true);
        }

        /// <summary>
        /// Builds a profile preview from the entry's name, icon and trophy count; the card list and
        /// other stats are fixed literals, with HighestChips copied from the trophy count.
        /// </summary>
        private MetaProfilePeek ToProfileStub(LeaderboardUIEntry item)
        {
            return new MetaProfilePeek()
            {
                Name = item.playerName,
                Avatar = item.playerIcon,
                ChipCount = item.trophiesCount,
                Cards = new[]
                {
                    "heroFireElf_0"
                    , "towerArtillery_0"
                    , "towerBow_0"
                    , "creepDarkElfRanger_0"
                    , "creepOgreLord_0"
                    , "creepSmartBomb_0"
                    , "creepGoblinSaboteurs_0"
                    , "creepOrcBerserker_0"
                    , "creepWyvern_0"
                    , "creepGoblinFlyer_0"
                    , "creepGoblinSwarm_0"
                },
                Stats = new Profile.ProfileStats()
                {
                    PlayerWinCount = 17,
                    PlayerGamesPlayed = 23,
                    FavouriteCard = 8,
                    WinStreak = 3,
                    HighestChips = (int)item.trophiesCount,
                    CardsFound = 14,
                    TotalChipWinnings = 17L
                }
            };
        }

        private void UpdateLeftPanel()
        {
            System.TimeSpan remainingSeasonTime = SeasonsManager.Instance.CurrentSeasonEndTime.SpanToServer();
            timeLeftText.text = LocalisationManager.Instance.MakeTimeMissleading(remainingSeasonTime);
            System.TimeSpan duration = SeasonsManager.Instance.seasonInfo.SeasonEndDate.Time() - SeasonsManager.Instance.seasonInfo.SeasonStartDate.Time();
            // Fills with the remaining fraction of the season. Example: a 30-day season with 6
            // days left gives 0.2.
            timeLeftBar.fillAmount = (float)(remainingSeasonTime.TotalMilliseconds / duration.TotalMilliseconds);

            //config currentChestTitle and currentChestAttachTithe & currentChipsBar, currentChipsLabel
            SeasonsManager.SeasonDefinitions.Tier currentTier = null;
            // -1 means no tier reached, so no current chest is shown and progress starts from 0
            // chips.
            if (SeasonsManager.Instance.currentTier != -1)
            {
                currentTier = SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier];
            }

            if (currentTier != null)
            {
                ChestCardDefinition chestDef =
                    MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(currentTier.reward);
                currentChestTitle.text = LocalisationManager.Instance.LookupString(chestDef.localisedName);
                currentChestAttachPoint.AttachChest(chestDef);
            }
            else
            {
                currentChestTitle.text = string.Empty;
                 currentChestAttachPoint.Clear();
            }


            //set up chips at whatever state, default to 0/0 when no tiers are unlocked yet
            SeasonsManager.SeasonDefinitions.Tier nextTier = null;
            // currentTier + 1 is the next tier; on the last tier it stays null.
            if (SeasonsManager.Instance.definition.tiers.Length > SeasonsManager.Instance.currentTier + 1)
            {
                nextTier = SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier + 1];
            }

            currentChipsLabel.text = LocalisationManager.Instance.FormatIntToString(SeasonsManager.Instance.seasonInfo.CurrentHighScore, false);
            
            if (nextTier == null )
            {
                    // Nothing is left to unlock, so the next chest and its requirement are blanked
                    // and the bar shows full.
                    nextChestThumbnail.Clear();
                    nextChestReq.text = string.Empty;
                    currentChipsBar.fillAmount= 1.0f;
            }
            else
            {
            

                int reqChips = currentTier != null ? currentTier.reqChips : 0;
                // Progress within the band between the current and next requirements, with no 0.1
                // floor here. Example: 1000 and 2000 with a high score of 1250 give 0.25.
                float chipProgress = (SeasonsManager.Instance.seasonInfo.CurrentHighScore - (float)reqChips)/(nextTier.reqChips - (float)reqChips);
                currentChipsBar.fillAmount = chipProgress;


                ChestCardDefinition chestDef =
                    MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(nextTier.reward);

                nextChestThumbnail.AttachChest(chestDef);
                nextChestReq.text = LocalisationManager.Instance.LookupString("wagering.seasons.upgraderequirement",
                    new object[] {
                        LocalisationManager.Instance.FormatIntToString(nextTier.reqChips,false)}
                );

            }

           
        }
      

        public void SeeSeasonInfo()
        {
            // Launch only instantiates the popup; Init fills the tier rows before PopupManager
            // shows it.
            SeasonInfoPopup popup = SeasonInfoPopup.Launch();
            popup.Init();
            PopupManager.LaunchPopup(popup);
        }

        public void Update()
        {

            System.TimeSpan remainingSeasonTime = SeasonsManager.Instance.CurrentSeasonEndTime.SpanToServer();
            timeLeftText.text = LocalisationManager.Instance.MakeTimeMissleading(remainingSeasonTime);

            System.TimeSpan duration = SeasonsManager.Instance.seasonInfo.SeasonEndDate.Time() - SeasonsManager.Instance.seasonInfo.SeasonStartDate.Time();
            // Fills with the elapsed fraction, every frame. Example: a 30-day season with 6 days
            // left gives 1 - 0.2 = 0.8.
            timeLeftBar.fillAmount = (1 - (float)(remainingSeasonTime.TotalHours / duration.TotalHours)); 
        }
    }
}
