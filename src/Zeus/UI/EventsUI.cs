/*
 * Shows one of four event panels at a time. It switches the tab sprites and the active panel by
 * index, and it loads only the chosen panel's data after clearing the others. StartScreen
 * initialises each panel, subscribes to league updates and opens DEFAULT_TAB_IX, and StopScreen
 * unsubscribes. A league update reloads the leagues panel only while its tab is shown. The daily
 * quest panel may be unassigned and is then skipped.
 */
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;

namespace Zeus.UI
{
    /// <summary>
    /// The events screen ("SocialTabs/EventsUI", the navbar's "Event" item): one tab each for the events'
    /// panels (the player's league on tab 0, the season with the global leaderboard on tab 1, the friends'
    /// leaderboard on tab 2, the daily quests on tab 3). Callers open it and then pick a tab.
    /// </summary>
    public class EventsUI : ScreenBase
    {
        /// <summary>
        /// These indexes are also positions in Tabs, Panels and both sprite arrays.
        /// </summary>
        public const int LEAGUES_TAB_IX = 0;
        public const int SEASONS_TAB_IX = 1;
        public const int FRIENDS_TAB_IX = 2;
        public const int QUESTS_TAB_IX = 3;

        [Header("Tabs")]
        [SerializeField]
        private Image[] Tabs;

        [SerializeField]
        private Sprite[] InnactiveTabSprites;

        [SerializeField]
        private Sprite[] ActiveTabSprites;

        [Space(10)]
        [Header("Content")]
        [SerializeField]
        private GameObject[] Panels; // one per tab

        [SerializeField]
        private LeaguesUI leaguesPanel;

        [SerializeField]
        private SeasonPanel seasonPanel;

        [SerializeField]
        private FriendsLeaderboard friendsLeaderboardPanel;

        [SerializeField]
        private DailyQuestPanel dailyQuestPanel;

        [SerializeField]
        private int DEFAULT_TAB_IX;

        /// <summary>
        /// Starts at -1 so that the first OnTabSelected, even for tab 0, passes the same-tab check.
        /// </summary>
        private int CurrentTabIndex = -1;

        public override void StartScreen()
        {
            base.StartScreen();

            // This is paired with the removal in StopScreen; without that removal a stopped screen
            // would keep handling league updates.
            LeaguesManager.Instance.LeaguesUpdated += OnLeaguesUpdated;
            leaguesPanel.Init();
            seasonPanel.Init();
            friendsLeaderboardPanel.Init();
            if (dailyQuestPanel != null)
            {
                dailyQuestPanel.Init();
            }

            OnTabSelected(DEFAULT_TAB_IX);
        }

        public override void StopScreen(bool clearRenderBuffer)
        {
            base.StopScreen(clearRenderBuffer);
            LeaguesManager.Instance.LeaguesUpdated -= OnLeaguesUpdated;
        }

        private void OnLeaguesUpdated()
        {
            if (CurrentTabIndex == LEAGUES_TAB_IX)
            {
                leaguesPanel.Clear();
                // The first argument is true while the profile's leagues are locked, and the
                // second is true while there is no active league.
                leaguesPanel.LoadLeagueData(!MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeaguesUnlocked, LeaguesManager.Instance.ActiveLeague == null);
            }
        }

        public void OnTabSelected(int index)
        {
            // Selecting the tab that is already shown reloads nothing.
            if (index == CurrentTabIndex)
            {
                return;
            }

            if (Tabs != null)
            {
                for (int i = 0; i < Tabs.Length; i++)
                {
                    bool active = i == index;
                    Sprite[] sprites = active ? ActiveTabSprites : InnactiveTabSprites;
                    // A sprite array shorter than Tabs leaves the extra tabs' sprites as they
                    // were: with four tabs and three active sprites, selecting tab 3 changes no
                    // sprite on it.
                    if (Tabs[i] != null && sprites != null && i < sprites.Length)
                    {
                        Tabs[i].overrideSprite = sprites[i];
                    }
                }
            }

            if (Panels != null)
            {
                for (int i = 0; i < Panels.Length; i++)
                {
                    if (Panels[i] != null)
                    {
                        // An index outside Panels leaves every panel hidden.
                        Panels[i].SetActive(i == index);
                    }
                }
            }

            CurrentTabIndex = index;

            bool lockedState = !MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeaguesUnlocked;
            ContextMenuPopup.ClosePopup();
            // The daily quest panel is never cleared here, and an index that matches no case only
            // clears the other panels.
            leaguesPanel.Clear();
            seasonPanel.Clear();
            friendsLeaderboardPanel.Clear();
            switch (index)
            {
                case LEAGUES_TAB_IX:
                    leaguesPanel.LoadLeagueData(lockedState, LeaguesManager.Instance.ActiveLeague == null);
                    break;
                case SEASONS_TAB_IX:
                    seasonPanel.LoadGlobalLeaderboard(lockedState);
                    break;
                case FRIENDS_TAB_IX:
                    friendsLeaderboardPanel.LoadFriendsLeaderboard();
                    break;
                case QUESTS_TAB_IX:
                    if (dailyQuestPanel != null)
                    {
                        dailyQuestPanel.show();
                    }
                    break;
            }
        }
    }
}
