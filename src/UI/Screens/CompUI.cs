/*
 * Drives the competition screen: four tabs for the leagues, friends, global and clan leaderboards,
 * plus a season panel with the time left, the current and next reward chests, and chip progress.
 * StartScreen subscribes to LeaguesUpdated (StopScreen removes the handler), initialises every
 * panel, shows tabs and panels according to the meta-config flags, and opens a start tab.
 * OnTabSelected shows one panel, clears all enabled panels and asks the chosen one to load. A
 * leagues update reloads only while the leagues tab is current. RequestProfileUpdate redraws the
 * season panel, and Update refreshes the countdown every frame.
 */
namespace UI.Screens
{
    using System;
    using DG.Tweening;
    using log4net;
    using Zeus.UI;
    using UnityEngine;
    using UnityEngine.UI;
    using Zeus;
    using TMPro;

    public class CompUI : ScreenBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CompUI));

        [Header("Tabs")]
        [SerializeField]
        private Image[] Tabs;

        [SerializeField]
        private Sprite[] InnactiveTabSprites;

        [SerializeField]
        private Sprite[] ActiveTabSprites;

        [SerializeField]
        private Color ActiveTabTextColor;

        [SerializeField]
        private Color InactiveTabTextColor;
		
        [Space(10)]
        [Header("Content")]
        [SerializeField]
        private LeaderboardsUI leaderboardsPanel;

        [SerializeField]
        private FriendsLeaderboard friendsLeaderboardPanel;

        [SerializeField]
        private LeaguesUI leaguesPanel;

        [SerializeField]
        private ClanLeaderboardUI clansPanel;

        [Space(10)]
        [Header("Seasons")]
        [SerializeField]
        private TextMeshProUGUI timeLeftText;

        [SerializeField]
        private Image timeLeftBar;

        [SerializeField]
        private TextMeshProUGUI currentChestTitle;

        [SerializeField]
        private ChestAttachPoint currentChestAttachPoint;

        [SerializeField]
        private Image currentChipsBar;

        [SerializeField]
        private TextMeshProUGUI currentChipsLabel;

        [SerializeField]
        private ChestAttachPoint nextChestThumbnail;

        [SerializeField]
        private TextMeshProUGUI nextChestReq;

        /// <summary>
        /// Indices into Tabs and both sprite arrays. The switch in OnTabSelected uses the same
        /// values as literals.
        /// </summary>
        private const int LEAGUES_TAB_IX = 0;
        private const int FRIENDS_TAB_IX = 1;
        private const int GLOBAL_LB_TAB_IX = 2;
        private const int CLANS_TAB_IX = 3;

        public const string PROFILE_NOT_FOUND_ERR = "profile_not_found";
        public const string AVATARS_PREFIX = "Avatars/";
        private float triggeredExpiryPoll;
        /// <summary>
        /// Starts at -1 so the first OnTabSelected call is never skipped as a repeat.
        /// </summary>
        private int CurrentTabIndex = -1;

        public override void StartScreen()
        {
            base.StartScreen();

            LeaguesManager.Instance.LeaguesUpdated += OnLeaguesUpdated;

            // The handler stored under UpdateNavbar is cast directly to Action<string>, so a
            // handler of any other type throws here.
            var updateNavbar = (Action<string>)state.FetchHandler(UIState.EventKeys.UpdateNavbar);
            updateNavbar("Comp");
            
            // Panels are initialised before any tab is selected, because OnTabSelected calls their
            // Clear and load methods.
            leaderboardsPanel.Init();
            friendsLeaderboardPanel.Init();
			leaguesPanel.Init();
            clansPanel.Init();
            
            // The clans panel is not deactivated here, but OnTabSelected below sets the active
            // state of all four panels.
            Tabs[LEAGUES_TAB_IX].gameObject.SetActive(MetaConstsManager.metaConsts.leaguesEnabled);
            Tabs[FRIENDS_TAB_IX].gameObject.SetActive(MetaConstsManager.metaConsts.friendsLBEnabled);
            Tabs[GLOBAL_LB_TAB_IX].gameObject.SetActive(MetaConstsManager.metaConsts.globalLBEnabled);
            Tabs[CLANS_TAB_IX].gameObject.SetActive(MetaConstsManager.metaConsts.clansLBEnabled);
            
            leaguesPanel.gameObject.SetActive(MetaConstsManager.metaConsts.leaguesEnabled);
            friendsLeaderboardPanel.gameObject.SetActive(MetaConstsManager.metaConsts.friendsLBEnabled);
            leaderboardsPanel.gameObject.SetActive(MetaConstsManager.metaConsts.globalLBEnabled);

            // Leagues is the default. With leagues off, the global tab comes next, and with both
            // off the friends tab opens even if its own flag is also off.
            int startTabIndex = LEAGUES_TAB_IX;
            if (!MetaConstsManager.metaConsts.leaguesEnabled && MetaConstsManager.metaConsts.globalLBEnabled)
            {
                startTabIndex = GLOBAL_LB_TAB_IX;
            }

            if (!MetaConstsManager.metaConsts.leaguesEnabled && !MetaConstsManager.metaConsts.globalLBEnabled)
            {
                startTabIndex = FRIENDS_TAB_IX;
            }

            OnTabSelected(startTabIndex);

            RequestProfileUpdate();
        }

        public override void RequestProfileUpdate()
        {
            base.RequestProfileUpdate();
            
            TimeSpan left = SeasonsManager.Instance.CurrentSeasonEndTime.SpanToServer();
            timeLeftText.text = LocalisationManager.Instance.MakeTimeMissleading(left);
            
            TimeSpan seasonLength = SeasonsManager.Instance.seasonInfo.SeasonEndDate.Time() - SeasonsManager.Instance.seasonInfo.SeasonStartDate.Time();
            // The fill is the fraction of the season still remaining; for example, 6 days left of
            // 30 gives 0.2. Update recomputes this bar every frame with its own formula.
            timeLeftBar.fillAmount = (float)(left.TotalMilliseconds / seasonLength.TotalMilliseconds);
            
            SeasonsManager.SeasonDefinitions.Tier currentTier = null;
            // A currentTier of -1 means no tier has been reached, which leaves currentTier null.
            if (SeasonsManager.Instance.currentTier != -1)
            {
                currentTier =
                    SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier];
            }

            if (currentTier != null)
            {
                ChestCardDefinition currentChest = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(currentTier.reward);
                currentChestTitle.text = LocalisationManager.Instance.LookupString(currentChest.localisedName);
                currentChestAttachPoint.AttachChest(currentChest, false);
            }
            else
            {
                currentChestTitle.text = string.Empty;
                currentChestAttachPoint.Clear();
            }

            // The next tier is at index currentTier + 1, so with no tier reached it is tiers[0].
            // Past the last tier it is null.
            SeasonsManager.SeasonDefinitions.Tier nextTier =
                SeasonsManager.Instance.definition.tiers.Length > SeasonsManager.Instance.currentTier + 1
                    ? SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier + 1]
                    : null;


            currentChipsLabel.text =
                LocalisationManager.Instance.FormatIntToString(SeasonsManager.Instance.seasonInfo.CurrentHighScore);

            if (nextTier == null)
            {
                nextChestThumbnail.Clear();
                nextChestReq.text = string.Empty;
                // With no next tier, the chip bar is shown full.
                currentChipsBar.fillAmount = 1;
            }
            else
            {
                int reqChipsStart = currentTier != null ? currentTier.reqChips : 0;
                // Progress within the current tier band. For example, a current tier at 100 chips,
                // the next at 300 and a high score of 250 give (250 − 100) / 200 = 0.75. Without a
                // current tier, the band starts at 0.
                float barLenght = (SeasonsManager.Instance.seasonInfo.CurrentHighScore - reqChipsStart) / (float)(nextTier.reqChips - reqChipsStart);
                currentChipsBar.fillAmount = barLenght;

                ChestCardDefinition chest =
                    MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(nextTier.reward);
                nextChestThumbnail.AttachChest(chest, false);
                nextChestReq.text = LocalisationManager.Instance.LookupString(
                    "wagering.seasons.upgraderequirement",
                    LocalisationManager.Instance.FormatIntToString(nextTier.reqChips));
            }
        }
		
        /// <summary>
        /// Runs every frame, refreshing the countdown text and setting the time bar to the elapsed
        /// share. For example, 10 days left of 40 gives 1 − 0.25 = 0.75.
        /// </summary>
        public void Update()
        {
            TimeSpan left = SeasonsManager.Instance.CurrentSeasonEndTime.SpanToServer();
            timeLeftText.text = LocalisationManager.Instance.MakeTimeMissleading(left);
            
            TimeSpan seasonLength =
              SeasonsManager.Instance.seasonInfo.SeasonEndDate.Time() -
              SeasonsManager.Instance.seasonInfo.SeasonStartDate.Time();
              timeLeftBar.fillAmount = 1f - (float)(left.TotalHours / seasonLength.TotalHours);
        }
            
        public override void StopScreen(bool clearRenderBuffer)
        {
            base.StopScreen(clearRenderBuffer);
            // Removes the handler added in StartScreen, so a stopped screen no longer reacts to
            // league updates.
            LeaguesManager.Instance.LeaguesUpdated -= OnLeaguesUpdated;
        }

        private void OnLeaguesUpdated()
        {
            // Only the leagues tab reacts; on the other tabs the update is ignored.
            switch (CurrentTabIndex)
            {
                case LEAGUES_TAB_IX:
                    Clear();
                    
                    bool lockedState = !MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeaguesUnlocked;
                    bool noActiveLeague = LeaguesManager.Instance.ActiveLeague == null;
                    leaguesPanel.LoadLeagueData(lockedState, noActiveLeague);
                    break;
            }
        }

        public void OnTabSelected(int index)
        {
            // Selecting the current tab again is ignored, so its panel is not cleared and
            // reloaded.
            if (index == CurrentTabIndex)
            {
                return;
            }

            // Tabs, InnactiveTabSprites and ActiveTabSprites are indexed in parallel, so both
            // sprite arrays need at least as many entries as Tabs.
            for (int i = 0; i < Tabs.Length; i++)
            {
                var tab = Tabs[i];
                tab.overrideSprite = InnactiveTabSprites[i];
            }

            Tabs[index].overrideSprite = ActiveTabSprites[index];

            // The leagues unlock flag also serves as the locked state for the global and clan
            // tabs.
            var lockedState = !MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeaguesUnlocked;
            var noActiveLeague = LeaguesManager.Instance.ActiveLeague == null;
            leaderboardsPanel.gameObject.SetActive(index == 2);
            friendsLeaderboardPanel.gameObject.SetActive(index == 1);
            leaguesPanel.gameObject.SetActive(index == 0);
            clansPanel.gameObject.SetActive(index == 3);
            // Clear runs after the visibility switch and before the load, so the chosen panel
            // starts empty.
            Clear();
            switch (index)
            {
                case 0:
                    leaguesPanel.LoadLeagueData(lockedState, noActiveLeague);
                    break;
                case 1:
                    friendsLeaderboardPanel.LoadFriendsLeaderboard();
                    break;
                case 2:
                    leaderboardsPanel.LoadGlobalLeaderboard(lockedState);
                    break;
                case 3: 
                    clansPanel.LoadClanLeaderboard(lockedState);
                    break;
            }

            CurrentTabIndex = index;
        }

        /// <summary>
        /// Closes any open context menu, then clears only the panels whose feature flags are on.
        /// </summary>
        private void Clear()
        {
            ContextMenuPopup.ClosePopup();
            if (MetaConstsManager.metaConsts.globalLBEnabled)
            {
                leaderboardsPanel.Clear();
            }
            if (MetaConstsManager.metaConsts.leaguesEnabled)
            {
                leaguesPanel.Clear();
            }

            if (MetaConstsManager.metaConsts.friendsLBEnabled)
            {
                friendsLeaderboardPanel.Clear();
            }

            if (MetaConstsManager.metaConsts.clansLBEnabled)
            {
                clansPanel.Clear();
            }
        }
    }
}
