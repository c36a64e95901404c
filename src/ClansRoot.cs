/*
 * Hosts the three clan panels inside one container and switches between them by tab index.
 * StartScreen resets the navbar title, creates the member-clan, search and leaderboard panels from
 * their templates and stretches each over MainContainer. It then either delays a kicked-from-clan
 * popup or opens the default tab. Last, it loads the leaderboard with a lock flag taken from the
 * leagues unlock. OnTabSelected swaps the tab sprites, shows one panel and reloads its data. A
 * rank gate and CurrentTabIndex block user selections unless the call is forced.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;
using Object = UnityEngine.Object;

//Manages all the panels and handles user input

public class ClansRoot : ScreenBase
{

#pragma warning disable 0649

    [Header("Tabs")]
    [SerializeField] Image[] Tabs;
    /// <summary>
    /// Both sprite arrays are indexed by the same tab index as Tabs, so each needs at least as many
    /// entries as Tabs.
    /// </summary>
    [SerializeField] Sprite[] InnactiveTabSprites;
    [SerializeField] Sprite[] ActiveTabSprites;
    /// <summary>
    /// OnTabSelected and the panel callbacks use the literal values 0, 1 and 2 rather than these
    /// names.
    /// </summary>
    public const int USER_CLAN = 0, CLANS_LEADERBOARD = 1, CLANS_SEARCH = 2, CLANS_REQUESTS = 3;
    /// <summary>
    /// Opened with forceReload at start, so the rank gate and the same-tab check are both bypassed.
    /// </summary>
    [SerializeField] int DEFAULT_TAB_IX;

    [Space(10)]
    [Header("Templates")]
    [SerializeField] UI.Screens.ClansUI ClansPanelTemplate;
    [SerializeField] UI.Screens.ClanLeaderboardUI ClansLeaderboardPanelTemplate;
    [SerializeField] ClansSearchWindow ClansSearchPanelTemplate;

    [Space(10)]
    [Header("Content")]
    [SerializeField] RectTransform MainContainer;

#pragma warning restore 0649

    private UI.Screens.ClansUI userClanWindow;
    private ClansSearchWindow searchWindow;
    private UI.Screens.ClanLeaderboardUI leaderboardWindow;

    /// <summary>
    /// Starts at -1 so the first selection never matches the current tab.
    /// </summary>
    private int CurrentTabIndex = -1;

    public override void StartScreen()
    {
        base.StartScreen();

        //Change title back to social (as clan root is a UI within SocialUI)
        System.Action<string> updateNavbar = (System.Action<string>) state.FetchHandler(UIState.EventKeys.UpdateNavbar);
        updateNavbar("Social");

        userClanWindow = Instantiate<UI.Screens.ClansUI>(ClansPanelTemplate);
        // The member panel uses its own stretch helper, while the other two panels go through this
        // class's SetAndStretchToParentSize.
        userClanWindow.SetAndStretchToParentSize(MainContainer);
        userClanWindow.Init(this);

        searchWindow = Instantiate<ClansSearchWindow>(ClansSearchPanelTemplate);
        SetAndStretchToParentSize(MainContainer, searchWindow.gameObject);

        leaderboardWindow = Instantiate<UI.Screens.ClanLeaderboardUI>(ClansLeaderboardPanelTemplate);
        SetAndStretchToParentSize(MainContainer, leaderboardWindow.gameObject);

        leaderboardWindow.Init();

        // When a kick message is pending, no tab is selected here and the popup appears one second
        // later.
        if (ClansManager.Instance.KickedMessageReceived())
        {
            StartCoroutine(LaunchKickedPopup());
        }
        else
        {
            OnTabSelected(DEFAULT_TAB_IX, true);
        }

        bool isLocked = !MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LeaguesUnlocked;
        // The lock here comes from LeaguesUnlocked with reload false, while the tab path uses the
        // player rank and reload true.
        leaderboardWindow.LoadClanLeaderboard(isLocked, false);

    }

    IEnumerator LaunchKickedPopup()
    {
        yield return new WaitForSeconds(1.0f);
        System.Action showKickedPopup = ClansManager.Instance.GetKickedPopupAction();
        if (showKickedPopup != null)
        {
            showKickedPopup();
        }
    }

    public override void StopScreen(bool clearRenderBuffer)
    {
        base.StopScreen(clearRenderBuffer);
        // Clears the static logout delegate when the screen stops.
        EPSFacebookManager.LogoutDel = null;
    }

    public void OnTabSelected(int index)
    {
        // Not forced, so the rank gate applies and reselecting the current tab does nothing.
        OnTabSelected(index, false);
    }

    private void OnTabSelected(int index, bool forceReload)
    {
        // Below the clan rank, user tab clicks are ignored entirely; for example rank 4 against
        // rankForClans 5 returns here, but ShowAndLoadMyClanData still opens tab 0.
        if(MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank < MetaConstsManager.metaConsts.rankForClans && !forceReload)
            return;

        if (CurrentTabIndex == index && !forceReload)
            return;

        // Render tabs inactive/active
        for (int i = 0; i < Tabs.Length; ++i)
        {
            Image img = Tabs[i];
            img.overrideSprite = InnactiveTabSprites[i];
        }

        // index must be valid for Tabs and both sprite arrays, or the array access throws.
        Tabs[index].overrideSprite = ActiveTabSprites[index];
        // Only indices 0 to 2 show a panel; any other index hides all three.
        this.userClanWindow.gameObject.SetActive(index == 0);
        this.searchWindow.gameObject.SetActive(index == 2);
        this.leaderboardWindow.gameObject.SetActive(index == 1);

        bool isLocked = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank < MetaConstsManager.metaConsts.rankForClans;

        // Only the member-clan panel is cleared before the selected panel reloads.
        Clear();
        switch (index)
        {
            case 0:
                userClanWindow.LoadData();
                break;
            case 1:
                leaderboardWindow.Init();
                leaderboardWindow.LoadClanLeaderboard(isLocked, true);
                break;
            case 2:
                searchWindow.Init(isLocked);
                break;
        }

        // Recorded after the load calls, so a forced reload of the same tab still runs them.
        CurrentTabIndex = index;
    }


    private void Clear()
    {
        userClanWindow.Clear();
    }


    public void SetAndStretchToParentSize(RectTransform parent, GameObject child)
    {
        // Reparents with worldPositionStays false, then anchors the rect to the parent's corners
        // with zero offsets so it fills the parent exactly.
        child.transform.SetParent(parent, false);
        RectTransform rect = child.GetComponent<RectTransform>();
        rect.anchorMin = new Vector2(0, 0);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition3D = Vector3.zero;
        rect.offsetMax = Vector2.zero;
        rect.offsetMin = Vector2.zero;
    }

    // Events from UI elements
    public void ShowAndLoadMyClanData()
    {
        // Forced, so it reloads even when tab 0 is already shown and ignores the rank gate.
        OnTabSelected(0, true);
    }


    public void ShowAndLoadSearch()
    {
        // Not forced, so the rank gate and the same-tab check apply.
        OnTabSelected(2, false);
    }

    static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(ClansRoot));
}
