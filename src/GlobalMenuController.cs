/*
 * Drives the persistent top menu and nav bar. It fills the gold, gems, player name, avatar and
 * chip count from ProfileManager, and refreshes them whenever the UI state raises
 * UpdateBackendData. Start registers that handler and the tutorial flag listener, and OnDestroy
 * removes both. Tutorial flags hide objects and lock buttons. The menu buttons open popups or the
 * store, and DOTween slides the top options and nav bar on and off screen. The animatingChips flag
 * is shared by KillChips and the data refresh so the countdown is not overwritten.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Data;
using Zeus.Simulation;
using Zeus.UI;
using DG.Tweening;
using Tutorial;

public class GlobalMenuController : MonoSingleton<GlobalMenuController>
{
    [Header("General")]
    public TextMeshProUGUI              GoldValue, GemValue;
    [SerializeField]
    private NewsButtonController newsButton;
    [SerializeField]
    private AchievementButtonController achievementButton;

    [Header("Profile")]
    public Text                         PlayerNameSystem;
    public TextMeshProUGUI              ClanName;
    public Image                        PlayerAvatar;
    public TextMeshProUGUI              TrophyCount;

    [Header("Settings")]
    public Button                       settingBtn;

    [Header("Store Currency Targets")]
    public Transform CoinTargetTransform;
    public Transform GemTargetTransform;
    
    [Space(10)]
    public Zeus.UI.UIManager uiManager;

    [Space(10)]
    [Header("Screen Transition Animations")]
    [SerializeField]
    public RectTransform topOptions;
    [SerializeField]
    private float topOptionsOnscreenPosY = 0f;
    [SerializeField]
    private float topOptionsOffscreenPosY = 200f;

    /// <summary>
    /// Not serialized: FindNavBar looks it up again before every transition, and it keeps its
    /// previous value when no NavbarController is found.
    /// </summary>
    private RectTransform navBar;
    [SerializeField]
    private float navBarOnscreenPosX = 50;
    [SerializeField]
    private float navBarOffscreenPosX = 500;

    /// <summary>
    /// True while KillChipsRoutine runs; it blocks a second KillChips and stops
    /// UpdateBackendControlledData from writing TrophyCount mid-count.
    /// </summary>
    private bool animatingChips;

    [Space(10)]
    [Header("Tutorial")]
    [SerializeField]
    private GameObject[] HiddenInTutorial = null;

    [SerializeField]
    private Button[] DisabledInTutorial = null;

    [Header("In-game notifications")]
    [SerializeField]
    private NotificationController notificationController;

    /// <summary>
    /// Cached in Start, so RenderOverPopup does nothing if called before Start.
    /// </summary>
    private Canvas canvas;
    private bool OpeningChest;

    [Header("HelpdeskBadge")]
    [SerializeField]
    GameObject HelpdeskBadge;
    [SerializeField]
    TextMeshProUGUI HelpdeskBadgeCounter;

    [SerializeField]
    private GameObject[] NotificationBadges;


    public void UpdateHelpdeskBadging()
    {
    }

    void Start()
    {
        UpdateBackendControlledData();


        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.OnFlagsChangeSignal += OnTutorialFlagsChange;
            // Applies the current flags right away so the menu matches the tutorial state without
            // waiting for the next change signal.
            OnTutorialFlagsChange(TutorialController.Instance.GetFlags());
        }

        uiManager.state.AddHandler(UIState.EventKeys.UpdateBackendData, UpdateBackendControlledData);

        canvas = GetComponent<Canvas>();
        UpdateHelpdeskBadging();

        // Every notification badge starts hidden.
        foreach (var item in NotificationBadges)
        {
            item.SetActive(false);
        }
    }

    public NotificationController getNotificationController()
    {
        return notificationController;
    }

    private void OnTutorialFlagsChange(TutorialController.StateFlags flags)
    {
        // Only the HideFrontEndUI bit is tested, and other bits in the mask do not affect hiding.
        var active = ((flags & TutorialController.StateFlags.HideFrontEndUI) == TutorialController.StateFlags.HideFrontEndUI);
        foreach (var obj in HiddenInTutorial)
        {
            obj.SetActive(!active);
        }
        foreach (var btn in DisabledInTutorial)
        {
            if (btn != null)
            {
                btn.interactable = !active;
            }
        }

        //Currently we dont need to disable the whole header, just settings.
        var disableSettings = ((flags & TutorialController.StateFlags.DisableSettings) == TutorialController.StateFlags.DisableSettings);
        // The settings button follows its own DisableSettings bit, independent of HideFrontEndUI.
        settingBtn.interactable = !disableSettings;
    }

    public void UpdateBackendControlledData()
    {
        var currencyStats = MonoSingletonAuto<ProfileManager>.Instance.FetchCurrencyStats();
        GoldValue.text = LocalisationManager.Instance.FormatIntToString(currencyStats.Gold);
        GemValue.text = LocalisationManager.Instance.FormatIntToString(currencyStats.Gems);

        PlayerNameSystem.text = MonoSingletonAuto<ProfileManager>.Instance.GetName();
        // Names of six or more characters shrink to 64 divided by length/6: 6 characters give 64,
        // 8 give 48 and 12 give 32; shorter names keep the size set on the component.
        if (MonoSingletonAuto<ProfileManager>.Instance.GetName().Length >= 6)
        {
            PlayerNameSystem.fontSize = (int)(64f / (MonoSingletonAuto<ProfileManager>.Instance.GetName().Length / 6f));
        }
        PlayerAvatar.sprite = Resources.Load<Sprite>(MonoSingletonAuto<ProfileManager>.Instance.GetAvatarName());


        // Skipped during the chip countdown so the animation's running value is not replaced by
        // the stored commodity.
        if (!animatingChips)
        {
            TrophyCount.text = LocalisationManager.Instance.FormatIntToString(MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityBattleChip"));
        }
    }

    /// <summary>
    /// Starts a two-second count from value down to zero on TrophyCount; a call made while a count
    /// is running is ignored.
    /// </summary>
    public void KillChips( int value)
    {
        if (animatingChips)
        {
            return;
        }


        animatingChips = true;
        StartCoroutine(KillChipsRoutine(value));
    }

    private IEnumerator KillChipsRoutine(int value)
    {
        var canvas = GetComponent<Canvas>();
        canvas.sortingLayerID = SortingLayer.NameToID("Popup UI Fx");

        int startValue = value;
        // startTime is actually the end time, two seconds from now; t = 1 - remaining/2 rises from
        // 0 to 1, so with 100 chips and 0.5 s elapsed, t is 0.25 and the label shows 75.
        float startTime = Time.time + 2;

        while (Time.time < startTime)
        {
            var t = 1 - (startTime - Time.time) / 2;
            TrophyCount.text = LocalisationManager.Instance.FormatIntToString( Mathf.RoundToInt(Mathf.Lerp(startValue, 0, t)));

            yield return null;
        }

        // Set explicitly because the loop exits on time before t reaches exactly 1.
        TrophyCount.text = "0";
        canvas.sortingLayerID = SortingLayer.NameToID("UI");
        animatingChips = false;
    }

    /// <summary>
    /// A null or empty category opens the store with context "globalmenuaddbutton"; otherwise the
    /// context is the category plus "addbutton", e.g. "abc" gives "abcaddbutton".
    /// </summary>
    public void OpenShop(string category)
    {
        if (string.IsNullOrEmpty(category))
        {
            NavigateToStore(category, "globalmenuaddbutton");
        }
        else
        {
            NavigateToStore(category, category + "addbutton");
        }
    }

    public void OpenProfile( )
    {
        PopupManager.LaunchPopup(PlayerProfileUIController.Create(true, null));
    }

    public void OpenOptions()
    {
        PopupManager.LaunchPopup(OptionsUIPopupController.Create());
    }

    private void NavigateToStore(string navigationParams, string interactionContext)
    {
        // If player is already in Store
        if (uiManager.currentScreen == "Store UI")
        {
            // Already on the store: only scrolls, and StoreUI.interaction_context is left
            // unchanged.
            FindObjectOfType<StoreUI>().ScrollToCategory(navigationParams);
        }
        // If the player is in any other screen
        else
        {
            // Static context is set before the screen is shown so the store can read it when it
            // opens.
            StoreUI.interaction_context = interactionContext;
            uiManager.ShowNewScreen("Store UI",
                sceenBase =>
                {
                    // Runs after the store screen is shown; scrolling happens only when a category
                    // was given.
                    if (!string.IsNullOrEmpty(navigationParams))
                        FindObjectOfType<StoreUI>().ScrollToCategory(navigationParams);
                });
        }
    }

    /// <summary>
    /// Undoes Start's subscriptions and stops the chat feed polling that OnEnable starts.
    /// </summary>
    public override void OnDestroy()
    {
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.OnFlagsChangeSignal -= OnTutorialFlagsChange;
        }
        uiManager.state.RemoveHandler(UIState.EventKeys.UpdateBackendData, UpdateBackendControlledData);
        MonoSingletonAuto<IngameNotificationsManager>.Instance.StopChatFeedPolling();
    }

    /// <summary>
    /// Runs on every enable, restarting chat feed polling and reloading quests each time.
    /// </summary>
    private void OnEnable()
    {
        MonoSingletonAuto<IngameNotificationsManager>.Instance.StartChatFeedPolling();
        MonoSingletonAuto<QuestManager>.Instance.loadQuests();
    }


    /// <summary>
    /// True lifts the menu canvas to the "Popup UI" sorting layer so it draws over popups; false
    /// returns it to "UI".
    /// </summary>
    public void RenderOverPopup(bool value)
    {
        if (canvas != null)
        {
            if (value)
                canvas.sortingLayerName = "Popup UI";
            else
                canvas.sortingLayerName = "UI";
        }
    }

    public void OpenAchievment()
	{
        PopupManager.LaunchPopup(AchievementPopupController.Launch());
    }
    public void OpenNews()
    {
        PopupManager.LaunchPopup(NewsPopup.Launch());
        // Opening news clears both the button badge and the NewsManager waiting flag.
        newsButton.SetBadgeState(false);
        MonoSingletonAuto<NewsManager>.Instance.SetNewsWaiting(false);
    }
    public void OpenFriends()
    {
        uiManager.OpenFromNavbar("SocialTabs/FriendsScreenRoot", null);
    }

    private void FindNavBar()
    {
        // Searches the scene on every call.
        var navbarController = FindObjectOfType<NavbarController>();
        if (navbarController != null)
        {
            navBar = navbarController.transform as RectTransform;
        }
    }

    /// <summary>
    /// Both tweens start together and the method returns at once; the ease-in sine accelerates the
    /// menus off screen.
    /// </summary>
    public void Dismiss(float transitionTime)
    {
        FindNavBar();

        // Disable buff indicators when moving away
        navBar.GetComponent<NavbarController>().DisableBadges();

        DOTween.To(() => topOptions.anchoredPosition, x => topOptions.anchoredPosition = x, new Vector2(topOptions.anchoredPosition.x, topOptionsOffscreenPosY), transitionTime).SetEase(Ease.InSine);
        DOTween.To(() => navBar.anchoredPosition, x => navBar.anchoredPosition = x, new Vector2(navBarOffscreenPosX, -63f), transitionTime).SetEase(Ease.InSine);
    }

    /// <summary>
    /// Reverses Dismiss with an ease-out sine, refreshing the nav bar's data before it slides in.
    /// </summary>
    public void BringIn(float transitionTime)
    {
        FindNavBar();

        // Update everything
        navBar.GetComponent<NavbarController>().UpdateBackendControlledData();

        DOTween.To(() => topOptions.anchoredPosition, x => topOptions.anchoredPosition = x, new Vector2(topOptions.anchoredPosition.x, topOptionsOnscreenPosY), transitionTime).SetEase(Ease.OutSine);
        DOTween.To(() => navBar.anchoredPosition, x => navBar.anchoredPosition = x, new Vector2(navBarOnscreenPosX, -63f), transitionTime).SetEase(Ease.OutSine);
    }

    /// <summary>
    /// Moves only the nav bar; topOptions stays where it is.
    /// </summary>
    public void HideNavBar(float transitionTime)
    {
        FindNavBar();

        DOTween.To(() => navBar.anchoredPosition, x => navBar.anchoredPosition = x, new Vector2(navBarOffscreenPosX, -63f), transitionTime).SetEase(Ease.InSine);
    }

    public void ShowNavBar(float transitionTime)
    {
        FindNavBar();

        DOTween.To(() => navBar.anchoredPosition, x => navBar.anchoredPosition = x, new Vector2(navBarOnscreenPosX, -63f), transitionTime).SetEase(Ease.OutSine);
    }
}
