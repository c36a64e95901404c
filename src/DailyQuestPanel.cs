/*
 * Drives a Unity daily-quest panel in which slot 0 of the quest array is the golden quest item,
 * the remaining slots are clones of a hidden template, and a separate item shows the shield quest.
 * Init builds these items from QuestManager and subscribes to its claim-start, claim and update
 * events, so it must run before show, and OnDestroy removes the subscriptions. Between claim start
 * and claim, updates are ignored and the player's gold or gem balance is cached, so a claim can
 * play a gacha screen or a currency-stream animation from the old balance. QuestData holds one
 * quest's raw values with its own equality, and Quest wraps it and builds the localised title and
 * subtitle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using Zeus.UI;
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using Zeus.Gameplay;
using Zeus.Views;
using UnityEngine.Analytics;
using DG.Tweening;

public class DailyQuestPanel : MonoBehaviour
{
    /// <summary>
    /// Localisation keys for the refresh countdown, the golden quest's "quests remaining" line and
    /// the line shown once the golden quest is claimed.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger (typeof(DailyQuestPanel));
    [SerializeField]
    private string RefreshKey = string.Empty;
    [SerializeField]
    private string completeQuestsKey = string.Empty;
    [SerializeField]
    private string collectedQuestChestKey = string.Empty;
    [SerializeField]
    private GameObject scrollContent;
    [SerializeField]
    private DailyQuestItem chestQuestItem = null;
    [SerializeField]
    private DailyQuestItem goldenQuestItem = null;
    [SerializeField]
    private DailyQuestItem dailyQuestItem = null;
    [SerializeField]
    private TextMeshProUGUI refreshTimer = null;
    [SerializeField]
    private TextMeshProUGUI completeQuestsLabel = null;
    [SerializeField]
    private AnimatedCoin AnimatedCoin = null;
    [SerializeField]
    private AnimatedCoin AnimatedGem = null;
    [SerializeField]
    private AnimatedCoin AnimatedBook = null;
    [SerializeField]
    private GameObject DebugOptions = null;
    [SerializeField]
    private GameObject TimerOptions = null;
    [SerializeField]
    private Transform bookTargetTransform = null;

    public static bool DisplayDebugOptions = false;

    /// <summary>
    /// Index 0 always holds goldenQuestItem, and indexes 1 and up are instantiated clones of
    /// dailyQuestItem, matched one-to-one with QuestManager.getQuests().
    /// </summary>
    private DailyQuestItem[] dailyQuests;
    /// <summary>
    /// First claimed non-golden item in array order, found by sortCompletedQuests.
    /// </summary>
    private DailyQuestItem oldestClaimedQuest;
    /// <summary>
    /// Quests whose claim has already been handled, so a repeated onClaim for the same Quest
    /// instance does nothing.
    /// </summary>
    private HashSet<Quest> claimedQuests = new HashSet<Quest>();
    private VerticalLayoutGroup verticalLayoutGroup;
    private UIManager uiManager;
    private bool ignoreUpdateQuestChest;
    /// <summary>
    /// Set by onStartClaim and cleared by onClaim, so onUpdate skips refreshes while a claim is in
    /// flight.
    /// </summary>
    private bool ignoreUpdatingQuestChest;
    /// <summary>
    /// Gold or gem balance captured by onStartClaim, used as the starting value of the currency
    /// animation in onClaim.
    /// </summary>
    private long cacheAmount;
    /// <summary>
    /// Dropdown index: 0 is all quests, 1 the golden quest, 2 the shield quest, and 3 and up map to
    /// dailyQuests[index - 2].
    /// </summary>
    private int selectedOption;
    private TMP_InputField[] timers;
    private List<string> options = new List<string> ();
    /// <summary>
    /// Text inside the first timer field, which shows the refresh timer while debug options are
    /// visible.
    /// </summary>
    private TextMeshProUGUI timer;

    private void Awake ()
    {
        // The template is only cloned, never shown, so it is hidden here.
        if (dailyQuestItem != null) {
            verticalLayoutGroup = dailyQuestItem.transform.GetComponentInParent<VerticalLayoutGroup> ();
            dailyQuestItem.gameObject.SetActive (false);
        }
    }

    /// <summary>
    /// Creates one item per quest returned by QuestManager and initialises the shield item. If
    /// getQuests returns null, dailyQuests stays null and show does nothing.
    /// </summary>
    public void Init () {
        uiManager = FindObjectOfType<UIManager> ();

        var quests = MonoSingletonAuto<QuestManager>.Instance.getQuests ();
        MonoSingletonAuto<QuestManager>.Instance.onQuestClaimedStart += onStartClaim;
        MonoSingletonAuto<QuestManager>.Instance.onQuestClaimed += onClaim;
        MonoSingletonAuto<QuestManager>.Instance.onQuestUpdated += onUpdate;
        if (quests != null) {
            dailyQuests = new DailyQuestItem[quests.Length];
            for (int i = 0; i < dailyQuests.Length; i++) {
                // The golden item is reused rather than cloned, and is initialised with its golden
                // flag set while kept inactive until show turns it on.
                if (i == 0) {
                    dailyQuests [0] = goldenQuestItem;
                } else {
                    dailyQuests[i] = Instantiate<DailyQuestItem>(dailyQuestItem, scrollContent.transform);
                }
                dailyQuests[i].gameObject.SetActive(i != 0);
                dailyQuests[i].initialise(quests[i], false, i == 0);
            }
        }
        chestQuestItem.initialise(MonoSingletonAuto<QuestManager>.Instance.getShieldQuest(), true, false);
    }

    /// <summary>
    /// Rewrites the refresh countdown every frame, and the debug timer readout while the debug
    /// panel is active.
    /// </summary>
    void Update () {
        if (refreshTimer != null) {
            refreshTimer.SetText(LocalisationManager.Instance.LookupString(RefreshKey, LocalisationManager.Instance.MakeTimeSingular(MonoSingletonAuto<QuestManager>.Instance.getRemaningRefreshTime())));
        }
        if (DebugOptions != null && DebugOptions.activeSelf) {
            updateDebugTimers ();
        }
    }

    /// <summary>
    /// Returns early until Init has built the items. UIManager is looked up again on each show.
    /// </summary>
    public void show() {
        if (dailyQuests == null) {
            return;
        }
        uiManager = FindObjectOfType<UIManager> ();
        sortCompletedQuests ();
        MonoSingletonAuto<QuestManager>.Instance.updateShieldQuestData ();
        chestQuestItem.refresh ();
        showDebugOptions ();
    }

    /// <summary>
    /// Activates and refreshes every item, sets the golden quest label, and moves claimed
    /// non-golden items to the end of the scroll list. Each claimed item is sent to last sibling in
    /// array order, so the unclaimed ones keep their order at the top and the claimed ones keep
    /// theirs below them.
    /// </summary>
    private void sortCompletedQuests() {
        List<DailyQuestItem> sorterList = new List<DailyQuestItem> ();
        for (int i = 0; i < dailyQuests.Length; i++) {
            dailyQuests [i].gameObject.SetActive (true);
            dailyQuests [i].refresh ();
            if (i == 0) {
                if (!dailyQuests[i].currentQuest.Claimed) {
                    // Shows how many quests remain for the golden quest, e.g. TargetAmount 5 and
                    // Progress 3 gives 2.
                    completeQuestsLabel.text = LocalisationManager.Instance.LookupString(completeQuestsKey, dailyQuests[i].currentQuest.TargetAmount - dailyQuests[i].currentQuest.Progress);
                } else {
                    completeQuestsLabel.text = LocalisationManager.Instance.LookupString(collectedQuestChestKey);
                }
            }
            if (i != 0 && dailyQuests[i].currentQuest != null && dailyQuests[i].currentQuest.Claimed) {
                sorterList.Add(dailyQuests[i]);
            }
        }
        oldestClaimedQuest = null;
        foreach (var quest in sorterList) {
            if (oldestClaimedQuest == null) {
                oldestClaimedQuest = quest;
            }
            quest.transform.SetAsLastSibling ();
        }
    }

    /// <summary>
    /// Same activation, refresh and label update as sortCompletedQuests, without reordering or the
    /// claimed wording, followed by a refresh of the shield quest data and its item.
    /// </summary>
    private void refresh() {
        for (int i = 0; i < dailyQuests.Length; i++) {
            dailyQuests[i].gameObject.SetActive(true);
            dailyQuests[i].refresh();
            if (i == 0) {
                completeQuestsLabel.text = LocalisationManager.Instance.LookupString(completeQuestsKey, dailyQuests[i].currentQuest.TargetAmount - dailyQuests[i].currentQuest.Progress);
            }
        }
        MonoSingletonAuto<QuestManager>.Instance.updateShieldQuestData ();
        chestQuestItem.refresh ();
    }

    /// <summary>
    /// Matches by Quest reference, checking the shield item first and then the array from index 0.
    /// Logs an error and returns null when no item holds the quest.
    /// </summary>
    private DailyQuestItem findQuestItem(Quest quest) {
        DailyQuestItem dailyQuestItem = null;
        if (chestQuestItem.currentQuest == quest) {
            dailyQuestItem = chestQuestItem;
        }
        if (dailyQuestItem == null) {
            for (int i = 0; i < dailyQuests.Length; i++) {
                if (dailyQuests [i].currentQuest == quest) {
                    dailyQuestItem = dailyQuests [i];
                    break;
                }
            }
        }
        if (dailyQuestItem == null) {
            Debug.LogError ("failed to find dailyQuestItem on claim, something went terribly wrong");
            return null;
        }
        return dailyQuestItem;
    }

    /// <summary>
    /// Refreshes the item for an updated quest, and also the remaining-count label when that item
    /// is the golden one.
    /// </summary>
    private void onUpdate (Quest quest) {
        DailyQuestItem item = findQuestItem (quest);
        if (item == null || ignoreUpdatingQuestChest) {
            return;
        }
        item.gameObject.SetActive (true);
        item.refresh ();
        if (item == goldenQuestItem) {
            completeQuestsLabel.text = LocalisationManager.Instance.LookupString(completeQuestsKey, item.currentQuest.TargetAmount - item.currentQuest.Progress);
        }
    }

    /// <summary>
    /// Any reward type other than "gold" caches the gem balance.
    /// </summary>
    private void onStartClaim(Quest quest) {
        ignoreUpdatingQuestChest = true;
        if (quest.RewardType == "gold")
            cacheAmount = MonoSingletonAuto<ProfileManager>.Instance.Gold ();
        else
            cacheAmount = MonoSingletonAuto<ProfileManager>.Instance.Gems ();
    }

    /// <summary>
    /// The in-flight flag is cleared before the guards, so updates resume even when the claim is a
    /// duplicate or unknown. The reward display then depends on which item claimed: the golden item
    /// and chest rewards open a gacha screen, the shield item opens a fixed shield chest, and gold
    /// or gem rewards stream currency to the menu counters.
    /// </summary>
    private void onClaim(Quest quest) {
        ignoreUpdatingQuestChest = false;
        if (quest == null || claimedQuests.Contains(quest)) {
            return;
        }
        claimedQuests.Add (quest);
        var dailyQuestItem = findQuestItem(quest);
        if (dailyQuestItem == null) {
            return;
        }
        dailyQuestItem.OnClaimSuccess ();
        if (dailyQuestItem == goldenQuestItem) {
            // The reward string is a format whose {0} receives the player's rank, choosing the
            // chest definition for that rank.
            displayGatcha ("quest_chest", string.Format(quest.Reward, MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank), 0, "daily_quests_complete");
        } else {
            dailyQuestItem.refresh ();
            if (dailyQuestItem == chestQuestItem) {
                displayGatcha ("shield_chest", "chestArena0Shield_1", 0, "daily_quest");
                // After each non-golden claim the golden item and its label are refreshed.
                onUpdate (goldenQuestItem.currentQuest);
            } else if (quest.RewardType == "chest") {
                displayGatcha ("chest", string.Format(quest.Reward, MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank), 0, "daily_quest");
                MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.QuestEvent.DailyQuestComplete(0, 0, quest));
                dailyQuestItem.moveToBottom ();
                onUpdate (goldenQuestItem.currentQuest);
            } else if (quest.RewardType == "gold" || quest.RewardType == "gem") {
                CurrencyStream currencyAnimation = null;
                int rewardAmount = quest.getRewardAmount ();
                string soundEventCollect = string.Empty;
                string soundEventCollectionDone = string.Empty;
                if (quest.RewardType == "gold") {
                    soundEventCollect = "ui_quests_coin";
                    soundEventCollectionDone = "ui_quests_coinTail";
                    MonoSingletonAuto<Analytics>.Instance.Send (AnalyticsEvents.QuestEvent.DailyQuestComplete(rewardAmount, 0, quest));
                    currencyAnimation = CurrencyStream.CreateStandardCurrencyStream (AnimatedCoin,
                        dailyQuestItem.getRandomReward ().getRewardTransform (),
                        MonoSingleton<GlobalMenuController>.Instance.CoinTargetTransform, cacheAmount,
                        MonoSingleton<GlobalMenuController>.Instance.GoldValue);
                } else {
                    soundEventCollect = "ui_quests_gem";
                    soundEventCollectionDone = "ui_quests_gemTail";
                    MonoSingletonAuto<Analytics>.Instance.Send (AnalyticsEvents.QuestEvent.DailyQuestComplete(0, rewardAmount, quest));
                    currencyAnimation = CurrencyStream.CreateStandardCurrencyStream (AnimatedGem,
                        dailyQuestItem.getRandomReward ().getRewardTransform (),
                        MonoSingleton<GlobalMenuController>.Instance.GemTargetTransform, cacheAmount,
                        MonoSingleton<GlobalMenuController>.Instance.GemValue);
                }
                // Smaller rewards animate with half the delay, e.g. 3 gold uses 0.5 and 4 gold
                // uses 1.
                float delay = 1;
                if (rewardAmount < 4) {
                    delay = 0.5f;
                }

                // Movement stays blocked until the animation finishes, when the handler below
                // restores it and moves the item down the list.
                uiManager.PreventMove ();
                currencyAnimation.StartAnimation (rewardAmount, delay, 1, null, null, null, true);

                Fabric.EventManager.Instance.PostEvent(soundEventCollect);
                currencyAnimation.OnAnimationFinished += delegate {
                    Fabric.EventManager.Instance.PostEvent(soundEventCollect, Fabric.EventAction.StopSound);
                    Fabric.EventManager.Instance.PostEvent(soundEventCollectionDone);
                    dailyQuestItem.moveToBottom ();
                    uiManager.RestoreMove ();
                };
                onUpdate (goldenQuestItem.currentQuest);
            } else if (quest.RewardType == "card") {
                Debug.LogError ("reward card type not implemented");
            } else {
                Debug.LogError ("Unknown reward type");
            }
        }
    }

    /// <summary>
    /// Opens the gacha screen with the reward IDs held by ProfileManager and the chest definition
    /// named by chestDefinitionString. When the profile has no rewards it only logs an error and
    /// nothing opens. Dismissing the gacha selects tab 3 of EventsUI. The method returns false in
    /// both paths.
    /// </summary>
    private bool displayGatcha(string type, string chestDefinitionString, int skippedSeconds, string context = "daily_quest", Action onGachaScreenLoaded = null) {
        var rewards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
        var chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition (chestDefinitionString) as ChestCardDefinition;
        if (rewards != null) {
            Debug.Log (string.Join (",", rewards));
            MonoSingletonAuto<Analytics>.Instance.Send (AnalyticsEvents.Metagame.ChestOpened (type, rewards, skippedSeconds, context));
            uiManager.ShowNewScreen ("GachaScreenUI", delegate(ScreenBase sceenBase) {
                var screen = FindObjectOfType<GachaScreenUI>();
                screen.StartGachaSequence(chestDef, rewards, () => {
                    screen.DismissGacha(delegate(ScreenBase screenBase) {
                        var eventsUI = FindObjectOfType<EventsUI> ();
                        eventsUI.OnTabSelected (3);
                    });
                });
                // The optional callback runs after the gacha sequence starts, and the captured
                // variable is cleared first so a second run of this delegate does not call it
                // again.
                if (onGachaScreenLoaded != null) {
                    var tempAction = onGachaScreenLoaded;
                    onGachaScreenLoaded = null;
                    tempAction ();
                }
            });
        } else {
            Debug.LogError ("Null Rewards");
        }
        return false;
    }

    public void SeeQuestInfo() {
        var popup = QuestScrollInfoPopup.Launch ();
        PopupManager.LaunchPopup (popup);
    }

    void OnDestroy() {
        MonoSingletonAuto<QuestManager>.Instance.onQuestUpdated -= onUpdate;
        MonoSingletonAuto<QuestManager>.Instance.onQuestClaimedStart -= onStartClaim;
        MonoSingletonAuto<QuestManager>.Instance.onQuestClaimed -= onClaim;
    }

    /// <summary>
    /// Shows the QuestManager refresh timer in the read-only first timer field.
    /// </summary>
    private void updateDebugTimers() {
        if (timer != null) {
            timer.SetText(MonoSingletonAuto<QuestManager>.Instance.getRefreshTimer().ToString());
        }
    }

    /// <summary>
    /// Shows or hides the debug panel according to DisplayDebugOptions, and when shown rebuilds the
    /// dropdown in the order that ResetQuests and the other debug actions rely on: "All", the
    /// golden quest's title, "shield quest", then the other quest titles.
    /// </summary>
    public void showDebugOptions() {
        if (DebugOptions == null) {
            return;
        } else {
            DebugOptions.SetActive (DisplayDebugOptions);
        }
        if (!DisplayDebugOptions) {
            return;
        }
        var dropdown = DebugOptions.GetComponentInChildren<Dropdown>();
        dropdown.ClearOptions ();
        options.Clear ();
        options.Add ("All");
        var quests = MonoSingletonAuto<QuestManager>.Instance.getQuests ();
        if (quests != null && quests.Length > 0) {
            options.Add (quests [0].Title);
        }
        options.Add ("shield quest");
        for (int i = 1; i < quests.Length; i++) {
            options.Add (quests [i].Title);
        }
        dropdown.AddOptions (options);
        dropdown.onValueChanged.AddListener (OnDropDown);

        selectedOption = dropdown.value;
        // The first input field is disabled and used as a readout, and fields 1 to 3 take hours,
        // minutes and seconds for submitNewTimer.
        timers = TimerOptions.GetComponentsInChildren<TMP_InputField> ();

        if (timers != null && timers.Length > 0) {
            timers [0].enabled = false;
            timer = timers [0].GetComponentInChildren<TextMeshProUGUI> ();
        }
    }

    /// <summary>
    /// Non-numeric text is ignored, and a parsed value is passed only in the position of the chosen
    /// unit, e.g. "2" as hours calls fakeRefreshTime(2, 0, 0).
    /// </summary>
    private void updateTime(string text, bool hour, bool minute, bool seconds) {
        int time = 0;
        if (int.TryParse (text, out time)) {
            MonoSingletonAuto<QuestManager>.Instance.fakeRefreshTime (hour ? time : 0, minute ? time : 0, seconds ? time : 0);
        }
    }

    /// <summary>
    /// Sends each of the hour, minute and second fields to QuestManager as its own separate call.
    /// </summary>
    public void submitNewTimer() {
        for (int i = 1; i < timers.Length; i++) {
            updateTime (timers [i].text, i == 1, i == 2, i == 3);
        }
    }

    void OnDropDown(int value) {
        selectedOption = value;
    }

    public void GenerateQuests() {
        MonoSingletonAuto<QuestManager>.Instance.refreshQuests ();
    }

    /// <summary>
    /// Applies a reset to the targets picked in the dropdown, e.g. option 3 resets dailyQuests[1].
    /// For "All" this loop starts at index 0 and so includes the golden quest, while the complete,
    /// increment and decrement actions start at 1.
    /// </summary>
    public void ResetQuests() {
        switch (selectedOption) {
            case 0:
                for (int i = 0; i < dailyQuests.Length; i++) {
                    dailyQuests [i].resetProgress ();
                }
                chestQuestItem.resetProgress();
                break;
            case 1:
                goldenQuestItem.resetProgress ();
                break;
            case 2:
                chestQuestItem.resetProgress();
                break;
            default:
                dailyQuests [selectedOption - 2].resetProgress ();
                break;
        }
    }

    /// <summary>
    /// For "All", completes every non-golden quest plus the shield quest. Other options map as in
    /// ResetQuests.
    /// </summary>
    public void CompleteQuests() {
        switch (selectedOption) {
            case 0:
                for (int i = 1; i < dailyQuests.Length; i++) {
                    dailyQuests [i].completeProgress ();
                }
                chestQuestItem.completeProgress ();
                break;
            case 1:
                goldenQuestItem.completeProgress ();
                break;
            case 2:
                chestQuestItem.completeProgress ();
                break;
            default:
                dailyQuests [selectedOption - 2].completeProgress ();
                break;
        }
    }

    /// <summary>
    /// For "All", raises progress on every non-golden quest and the shield quest.
    /// </summary>
    public void IncremenetQuests() {
        switch (selectedOption) {
            case 0:
                for (int i = 1; i < dailyQuests.Length; i++) {
                    dailyQuests [i].incrementProgress ();
                }
                chestQuestItem.incrementProgress ();
                break;
            case 1:
                goldenQuestItem.incrementProgress ();
                break;
            case 2:
                chestQuestItem.incrementProgress ();
                break;
            default:
                dailyQuests [selectedOption - 2].incrementProgress ();
                break;
        }
    }

    /// <summary>
    /// For "All", lowers progress on every non-golden quest and the shield quest.
    /// </summary>
    public void DecrementQuests() {
        switch (selectedOption) {
            case 0:
                for (int i = 1; i < dailyQuests.Length; i++) {
                    dailyQuests [i].decrementProgress ();
                }
                chestQuestItem.decrementProgress ();
                break;
            case 1:
                goldenQuestItem.decrementProgress ();
                break;
            case 2:
                chestQuestItem.decrementProgress ();
                break;
            default:
                dailyQuests [selectedOption - 2].decrementProgress ();
                break;
        }
    }

    /// <summary>
    /// True for a missing item, an item without a quest, or the shield item.
    /// </summary>
    public bool ignore(DailyQuestItem item) {
        return item == null || item.currentQuest == null || item == chestQuestItem;
    }

    /// <summary>
    /// Runs only when QuestManager.refreshQuests returns false, in which case it fills any empty
    /// slots among four. Slot 0 gets the golden item with a fake quest of target 20 to 29. Slots 1
    /// to 3 are cloned and take the existing quest at that index when there is one, or otherwise a
    /// fake quest of target 2 to 19. The callback is called only in this path.
    /// </summary>
    public void generateFakeQuests(Action callback) {
        if (!MonoSingletonAuto<QuestManager>.Instance.refreshQuests ()) {
            int count = 4;
            if (dailyQuests == null) {
                dailyQuests = new DailyQuestItem[count];
            }
            Quest[] oldquests = MonoSingletonAuto<QuestManager>.Instance.getQuests ();
            if (dailyQuests [0] == null) {
                goldenQuestItem.initialise (
                    new Quest (
                        new QuestData () {
                            Claimed = false,
                            Progress = 0,
                            Title = "chest",
                            TargetAmount = UnityEngine.Random.Range (20, 30),
                            SubTitle = "sub chest title message"
                        }, 0, true)
                    , false, true);
                dailyQuests [0] = goldenQuestItem;
            }
            for (int i = 1; i < count; i++) {
                if (dailyQuests[i] == null) {
                    dailyQuests[i] = Instantiate<DailyQuestItem>(dailyQuestItem, scrollContent.transform);
                    dailyQuests[i].gameObject.SetActive(true);
                    if (oldquests != null && oldquests.Length > i) {
                        dailyQuests [i].initialise (oldquests [i], false, false);
                    } else {
                        dailyQuests [i].initialise (
                            new Quest (
                                new QuestData () {
                                    Claimed = false,
                                    Progress = 0,
                                    Title = "test " + i,
                                    TargetAmount = UnityEngine.Random.Range (2, 20),
                                    SubTitle = "sub title message"
                                }, i, true)
                            , false);
                    }
                }
            }
            if (callback != null) {
                var tempCallback = callback;
                callback = null;
                tempCallback (); 
            }
        }
    }
}

/// <summary>
/// Raw values of one quest. The == operator compares more fields than Equals, so the two can
/// disagree.
/// </summary>
public struct QuestData
{
    public string        UID;                // Quest UID
    public string        Title;
    public string        SubTitle;
    public string        SubTitleSingular;
    public string        Reward;
    public string        RewardImage;
    public string        RewardType;
    public string        Type;               // Quest type
    public int           TargetAmount;
    public int           Progress;
    public bool          Claimed;
    public string        Conditions;
    public ServerTime    RefreshTime;
    public string        SubTitleParamters;
    public bool IsNotSwappable;

    /// <summary>
    /// Boxed struct values are never null, so this comparison always reaches the field check on
    /// UID, progress, claimed state, reward image and refresh time.
    /// </summary>
    public static bool operator == (QuestData compare1, QuestData compare2) {
        if (ReferenceEquals(compare1, null) && ReferenceEquals(compare2, null)) {
            return true;
        } else if (!ReferenceEquals(compare1, null) && !ReferenceEquals(compare2, null)) {
            return
                compare1.UID == compare2.UID &&
                compare1.Progress == compare2.Progress &&
                compare1.Claimed == compare2.Claimed &&
                compare1.RewardImage == compare2.RewardImage &&
                compare1.RefreshTime == compare2.RefreshTime;
        } else return false;
    }

    public static bool operator != (QuestData compare1, QuestData compare2) {
        return !(compare1 == compare2);
    }

    /// <summary>
    /// Uses only UID, progress and claimed state, the same fields GetHashCode mixes.
    /// </summary>
    public bool Equals(QuestData other) {
        return string.Equals (UID, other.UID) && Progress == other.Progress && Claimed == other.Claimed;
    }

    public override bool Equals(object obj) {
        if (ReferenceEquals (null, obj)) {
            return false;
        }
        return obj is QuestData && Equals ((QuestData)obj);
    }

    public override int GetHashCode() {
        // Overflow wraps instead of throwing, e.g. a large UID hash times 397.
        unchecked {
            int hashCode = (UID != null ? UID.GetHashCode () : 0);
            hashCode = (hashCode * 397) ^ Progress;
            hashCode = (hashCode * 397) ^ Claimed.GetHashCode ();
            return hashCode;
        }
    }
}

public class CardMessageResponseFetchQuests : CardMessageResponse
{
    public QuestData[] Quests;
    public int SwapQuestCost;
}


/// <summary>
/// Wraps QuestData with its slot index, a swap count and localised title and subtitle strings that
/// are rebuilt whenever the data changes.
/// </summary>
public class Quest {
    private QuestData questData;
    public bool fakeQuest;
    private string title = string.Empty;
    private string subTitle = string.Empty;
    private int index;
    private int swapCount;
    /// <summary>
    /// Both constructors overwrite this default.
    /// </summary>
    private int slotIndex = -1;
    public AnalyticsParameters analParams;

    public Quest(QuestData questData, int slotIndex) {
        this.questData = questData;
        this.slotIndex = slotIndex;
        updateStrings ();
    }

    /// <summary>
    /// A fake quest changes its own data in updateProgress instead of asking QuestManager to update
    /// it by UID.
    /// </summary>
    public Quest(QuestData questData, int slotIndex, bool fakeData) : this (questData, slotIndex) {
        fakeQuest = fakeData;
    }

    /// <summary>
    /// Uses QuestData's == operator, so a change only to the title or subtitle keys is not treated
    /// as an update and the strings are not rebuilt.
    /// </summary>
    public bool update(QuestData questData_) {
        if (!(this.questData == questData_)) {
            this.questData = questData_;
            updateStrings ();
            return true;
        }
        return false;
    }

    public bool isSwappable() {
        return !questData.IsNotSwappable;
    }

    public int incrementSwapCount() {
        return ++swapCount;
    }

    public int getSlotIndex() {
        return slotIndex;
    }

    private void updateStrings() {
        if (!string.IsNullOrEmpty(questData.Title)) {
            this.title = LocalisationManager.Instance.LookupString(questData.Title);
        }
        if (!string.IsNullOrEmpty(questData.Type)) {
            analParams.Type = questData.Type;
        }
        string[] stringParams = new string[] { };
        if (!string.IsNullOrEmpty(questData.SubTitleParamters)) {
            stringParams = questData.SubTitleParamters.Split(':');
            analParams.SubType = questData.SubTitleParamters.Replace(":", string.Empty);
        }
        for (int i = 0; i < stringParams.Length; i++) {
            int val = 0;
            if (int.TryParse(stringParams[i], out val)) {
                stringParams[i] = LocalisationManager.Instance.FormatIntToString(val);
            }
            if (stringParams [i].StartsWith ("@card")) {
                stringParams [i] = stringParams [i].Remove (0, 5);
                GameCardDefinition gameCardDef = null;
                if (stringParams [i].StartsWith ("creep")) {
                    var creepDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<CreepCardDefinition>(stringParams[i]);
                    gameCardDef = creepDef.GetBaseCard ();
                } else if (stringParams [i].StartsWith ("hero")) {
                    var creepDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(stringParams[i]);
                    gameCardDef = creepDef.GetBaseCard ();
                } else if (stringParams [i].StartsWith ("tower")) {
                    var creepDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<TowerCardDefinition>(stringParams[i]);
                    gameCardDef = creepDef.GetBaseCard ();
                }
                if (gameCardDef != null) {
                    stringParams [i] = LocalisationManager.Instance.LookupString(gameCardDef.friendlyName);
                }
            }
        }
        if (TargetAmount == 1) {
            var subString = localiseParams(stringParams);
            subTitle = LocalisationManager.Instance.LookupString(questData.SubTitleSingular, subString);
        } else {
            var subString = localiseParams(stringParams);
            subTitle = LocalisationManager.Instance.LookupString(questData.SubTitle, subString);
        }
    }

    /// <summary>
    /// Each parameter found in QuestManager.SubParamsLocKeys becomes its localised text. Other
    /// numeric parameters are formatted, and the rest pass through unchanged. A null list is
    /// returned as is.
    /// </summary>
    private string[] localiseParams(string[] paramList) {
        if (paramList == null) {
            return paramList;
        }
        string[] localParams = new string[paramList.Length];
        for (int i = 0; i < paramList.Length; i++) {
            if (QuestManager.SubParamsLocKeys.ContainsKey(paramList[i]))
            {
                localParams[i] = LocalisationManager.Instance.LookupString(QuestManager.SubParamsLocKeys[paramList[i]]);
            } else {
                string val = paramList [i];
                int intVal = 0;
                if (int.TryParse (paramList [i], out intVal)) {
                    val = LocalisationManager.Instance.FormatIntToString (intVal, false);
                }
                localParams [i] = val;
            }
        }
        return localParams;
    }

    public string UID {
        get { return questData.UID; }
    }

    public string Title {
        get { return title; }
    }

    public string SubTitle {
        get { return subTitle; }
    }

    public string RewardType {
        get { return questData.RewardType; }
        set { questData.RewardType = value; }
    }

    public string Reward {
        get { return questData.Reward; }
    }

    public string RewardImage {
        get { return questData.RewardImage; }
        set { questData.RewardImage = value; }
    }

    public int Progress {
        get { return questData.Progress; }
    }

    public int TargetAmount {
        get { return questData.TargetAmount; }
    }

    public bool Claimed {
        get { return questData.Claimed; }
    }

    public DateTime getRefreshTime() {
        return questData.RefreshTime.Time();
    }

    /// <summary>
    /// Refresh time minus the current server time, so it is negative once the refresh time has
    /// passed.
    /// </summary>
    public TimeSpan getRemaningRefreshTime() {
        return questData.RefreshTime.Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
    }

    /// <summary>
    /// For gold or gem rewards, reads the amount from the second colon-separated field of Reward,
    /// e.g. "x:50" gives 50. A missing or non-numeric field logs an error and gives 0, and other
    /// reward types always give 0.
    /// </summary>
    public int getRewardAmount() {
        int result = 0;
        var rewardParams = string.IsNullOrEmpty(Reward) ? null : Reward.Split(':');
        if (RewardType == "gold" || RewardType == "gem") {
            if (rewardParams == null || rewardParams.Length < 2 || !int.TryParse(rewardParams[1], out result)) {
                Debug.LogError("Failed to get reward amount");
            }
        }
        return result;
    }

    /// <summary>
    /// Real quests send the change to QuestManager by UID. Fake quests clamp progress to their own
    /// range, e.g. 35 with target 30 becomes 30, stamp the refresh time with the current server
    /// time, and then pass themselves to QuestManager.
    /// </summary>
    public void updateProgress(int progress, bool shieldQuest, int slot, bool claimed = false) {
        if (!fakeQuest) {
            MonoSingletonAuto<QuestManager>.Instance.forceUpdateQuest (questData.UID, progress, claimed, shieldQuest, slot);
        } else {
            questData.Progress = Mathf.Clamp(progress, 0, questData.TargetAmount);
            questData.Claimed = claimed;
            questData.RefreshTime = new ServerTime(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
            MonoSingletonAuto<QuestManager>.Instance.forceUpdateQuest(this);
        }
    }
}
