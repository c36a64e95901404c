using UnityEngine;
using UnityEngine.UI;

namespace Zeus.UI
{
    /// <summary>
    /// The events screen ("SocialTabs/EventsUI", the navbar's "Event" item): one tab each for the events'
    /// panels (the seasons on tab 1, the daily quests on tab 3). Callers open it and then pick a tab.
    /// </summary>
    public class EventsUI : ScreenBase
    {
        public const int SEASONS_TAB_IX = 1;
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
        private DailyQuestPanel dailyQuestPanel;

        [SerializeField]
        private int DEFAULT_TAB_IX;

        private int CurrentTabIndex = -1;

        public override void StartScreen()
        {
            base.StartScreen();

            if (dailyQuestPanel != null)
            {
                dailyQuestPanel.Init();
            }

            OnTabSelected(DEFAULT_TAB_IX);
        }

        public void OnTabSelected(int index)
        {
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
                        Panels[i].SetActive(i == index);
                    }
                }
            }

            CurrentTabIndex = index;

            if (index == QUESTS_TAB_IX && dailyQuestPanel != null)
            {
                dailyQuestPanel.show();
            }
        }
    }
}
