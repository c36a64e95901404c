// The scene table: which root objects each of the game's scenes holds, as the Unity scenes did. Scene 0 is "Boot",
// 1 the frontend (the tutorial, the popups, the screens' UIManager, the top bar and the navbar); "GameLauncher" and
// "Gameplay" are loaded additively for a battle. The frontend's screens are prefabs under "UIScreensTemp/"; the
// prefabs the battle loads by path (troops, towers, castles, missiles, arenas) are blank placeholders holding their
// view components.
using System.IO;
using System.Linq;
using System.Reflection;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus;
using Zeus.Gameplay;
using Zeus.UI;

namespace Player
{
    public static class SceneTable
    {
        public static void Register()
        {
            Resources.RegisterPrefab("UnitPrefabs/", typeof(SimTroopView));
            Resources.RegisterPrefab("TowerPrefabs/", typeof(SimTowerView));
            Resources.RegisterPrefab("LevelParts/", typeof(SimCastleView));
            Resources.RegisterPrefab("Missiles/", typeof(SimMissileView));
            Resources.RegisterPrefab("Assets/Art/Arenas/", typeof(Zeus.Views.ArenaView), typeof(SpriteRenderer));
            Resources.RegisterPrefab("Assets/Art/Units/", typeof(Dravetor.Animation2D.SpriteAnimator), typeof(SpriteRenderer));
            Resources.RegisterPrefab("Assets/Art/Realtime/Heroes/Prefabs/", typeof(Animator));
            Resources.RegisterPrefab("Assets/Prefabs/Spells/Fireball", typeof(FireballSpellView));
            Resources.RegisterPrefab("Assets/Art/Realtime/Towers/Prefabs/", typeof(Zeus.Views.CogTurretView), typeof(Animator));
            Resources.RegisterPrefab("Chests/Prefabs/", typeof(Zeus.Views.ChestView), typeof(Animator));
            // The frontend's screens, by the names UIManager shows them under.
            Resources.RegisterPrefab("UIScreensTemp/NewStartupUI", typeof(UI.Screens.StartupUI));
            Resources.RegisterPrefab("UIScreensTemp/Store UI", typeof(StoreUI));
            Resources.RegisterPrefab("UIScreensTemp/DeckSelectionUI", typeof(UI.Screens.DeckSelectionUI));
            Resources.RegisterPrefab("UIScreensTemp/SocialTabs/FriendsScreenRoot", typeof(UI.Screens.SocialUI));
            Resources.RegisterPrefab("UIScreensTemp/SocialTabs/EventsUI", typeof(EventsUI));
            Resources.RegisterPrefab("UIScreensTemp/ClansUI", typeof(ClansRoot));
            Resources.RegisterPrefab("UIScreensTemp/Popup/Clans/ClansUnlockedTutorial", typeof(ClanUnlockTutorialUI));
            Resources.RegisterPrefab("UIScreensTemp/Popup/Clans/EventsUnlockedTutorial", typeof(EventsUnlockTutorialUI));
            Resources.RegisterPrefab("UIScreensTemp/GachaScreenUI", typeof(Zeus.UI.GachaScreenUI));
            Resources.RegisterPrefab("UIScreensTemp/Popup/Deck_CardPopup", typeof(Deck_CardStatsPopup));
            Resources.RegisterPrefab("UIScreensTemp/Popup/Deck_HeroPopup", typeof(Deck_HeroStatsPopup));
            Resources.RegisterPrefab("UIScreensTemp/CardUpgradeUI", typeof(CardUpgradeUI));
            Resources.RegisterPrefab("UIScreensTemp/ArenaSelectUI", typeof(ArenaSelectUI));
            Resources.RegisterPrefab("UIScreensTemp/MatchmakingUI", typeof(MatchmakingUIController), typeof(NewMatchmakingController), typeof(GameOverController));
            Resources.RegisterPrefab("StoreAssets/Prefabs/Category/BlackMarket", typeof(BlackMarketRenderer));
            Resources.RegisterPrefab("StoreAssets/Prefabs/Category/SpecialOffers", typeof(CategoryRenderer), typeof(OfferTimer));
            Resources.RegisterPrefab("StoreAssets/Prefabs/Item/SpecialOfferItem", typeof(SpecialOfferRenderer));

            // The card art map holds no art, only its fallback (a blank sprite).
            var cardSprites = ScriptableObject.CreateInstance<SpriteAtlasMap>();
            SetField(cardSprites, "spriteKeys", new[] { "CardFallback" });
            SetField(cardSprites, "spriteVals", new[] { Resources.Load<Sprite>("CardFallback") });
            cardSprites.OnAfterDeserialize();
            Resources.RegisterAsset(cardSprites);

            // The store's currency and offer items tell no chest's value; an item's added value sits in a badge of its own.
            Resources.Load<ItemRenderer>("StoreAssets/Prefabs/Item/Currency").ChestValueText = null;
            Resources.Load<ItemRenderer>("StoreAssets/Prefabs/Item/SpecialOfferItem").ChestValueText = null;
            foreach (string style in new[] { "Currency", "ChestItem", "SpecialOfferItem" })
            {
                var item = Resources.Load<ItemRenderer>("StoreAssets/Prefabs/Item/" + style);
                var badge = new GameObject("AddedValueBadge");
                badge.transform.SetParent(item.transform, false);
                item.AddedValue.transform.SetParent(badge.transform, false);
            }

            // The matchmaking screen shows the versus names and fills the wager's gold pot, whose coins fly in (its animation's
            // event, StartGoldPotAnimation, is `call`ed).
            SetField(Resources.Load<GameOverController>("UIScreensTemp/MatchmakingUI"), "animatedCoinPrefab", Resources.Load<Zeus.Views.AnimatedCoin>("Gameplay/Coin").gameObject);

            // The store's currency ceremony plays on its animator (whose events, StartCurrencyStream and OnCeremonyFinished, are `call`ed).
            ((Component)GetField(Resources.Load<StoreUI>("UIScreensTemp/Store UI"), "currencyPurchaseCeremony")).gameObject.AddComponent<Animator>();

            // The tutorial's speech bubbles change a shown text on their animator (its event, TextSwap, is `call`ed).
            foreach (string bubble in new[] { "Tutorial/DialogueFromLeft", "Tutorial/DialogueFromRight" })
            {
                Resources.Load<TutorialCharacterAndText>(bubble).gameObject.AddComponent<Animator>();
            }

            // The black market card popup fans out five cards, each turned by its AnimatedCardRot.
            var bmCardPopup = Resources.Load<BlackMarketCardPurchasePopup>("UIScreensTemp/Popup/BlackMarketCardPurchasePopup");
            var fannedCards = Enumerable.Range(0, 5).Select(i => new GameObject("Card" + i).AddComponent<Image>()).ToArray();
            foreach (Image card in fannedCards)
            {
                card.transform.SetParent(bmCardPopup.transform, false);
            }
            SetField(bmCardPopup, "Cards", fannedCards);
            SetField(bmCardPopup, "AnimatedCards", fannedCards.Select(card => card.gameObject.AddComponent<AnimatedCardRot>()).ToArray());

            // The social, events and clans screens have four tabs each, with their sprites; the progress bars of their lists'
            // items hold their parts.
            foreach (string tabbed in new[] { "UIScreensTemp/SocialTabs/FriendsScreenRoot", "UIScreensTemp/SocialTabs/EventsUI", "UIScreensTemp/ClansUI" })
            {
                GameObject screen = Resources.Load<GameObject>(tabbed);
                foreach (ProgressBar bar in screen.GetComponentsInChildren<ProgressBar>(true))
                {
                    Resources.WireBlankFields(bar);
                }
                var tabs = Enumerable.Range(0, 4).Select(i => new GameObject("Tab" + i).AddComponent<Image>()).ToArray();
                foreach (Image tab in tabs)
                {
                    tab.transform.SetParent(screen.transform, false);
                }
                Component screenBase = screen.GetComponent<ScreenBase>();
                SetField(screenBase, "Tabs", tabs);
                SetField(screenBase, "InnactiveTabSprites", tabs.Select(tab => Resources.Load<Sprite>("TabInactive")).ToArray());
                SetField(screenBase, "ActiveTabSprites", tabs.Select(tab => Resources.Load<Sprite>("TabActive")).ToArray());
            }

            // The events screen's shield chest quest shows no random reward; a daily quest shows its reward (a chest, or
            // an image with the gold or gems) and amount.
            var questPanel = Resources.Load<GameObject>("UIScreensTemp/SocialTabs/EventsUI").GetComponentInChildren<DailyQuestPanel>(true);
            SetField(GetField(questPanel, "chestQuestItem"), "questRandomReward", null);
            foreach (string quest in new[] { "goldenQuestItem", "dailyQuestItem" })
            {
                var item = (DailyQuestItem)GetField(questPanel, quest);
                var rewardImage = new GameObject("rewardImage").AddComponent<ChestAttachPoint>();
                rewardImage.transform.SetParent(item.transform, false);
                new GameObject("image").AddComponent<Image>().transform.SetParent(rewardImage.transform, false);
                var rewardAmount = new GameObject("rewardAmount").AddComponent<TMPro.TextMeshProUGUI>();
                rewardAmount.transform.SetParent(item.transform, false);
                SetField(item.getRandomReward(), "rewardImage", rewardImage);
                SetField(item.getRandomReward(), "rewardAmount", rewardAmount);
            }

            // The quest panel's texts: the quest chest's quests left (or its collection), the time to the next quests; the
            // replace popup's price.
            SetField(questPanel, "completeQuestsKey", "quest.chest.remaining");
            SetField(questPanel, "collectedQuestChestKey", "quest.chest.collected");
            SetField(questPanel, "RefreshKey", "quest.refresh.timer");
            var questRefresh = Resources.Load<QuestRefreshPopup>("UIScreensTemp/Popup/QuestRefreshPopup");
            SetField(questRefresh, "keyFreeReplace", "quest.replace.free");
            SetField(questRefresh, "keyCostReplace", "quest.replace.cost");

            // The events screen's tabs show its panels: the league, the season, the friends' leaderboard and the quests. The
            // league's, the season's and the friends' lists fade in on their canvas groups; the league panel has an icon per league.
            var eventsScreen = Resources.Load<EventsUI>("UIScreensTemp/SocialTabs/EventsUI");
            var leaguesPanel = (UI.Screens.LeaguesUI)GetField(eventsScreen, "leaguesPanel");
            ((GameObject)GetField(leaguesPanel, "ContentLeaguesScroll")).AddComponent<CanvasGroup>();
            ((GameObject)GetField(leaguesPanel, "PlayerList")).AddComponent<Animator>();
            SetField(leaguesPanel, "LeagueIconsSmall", Enumerable.Range(0, 4).Select(i => Resources.Load<Sprite>("LeagueIcon")).ToArray());
            var seasonPanel = (UI.Screens.SeasonPanel)GetField(eventsScreen, "seasonPanel");
            ((GameObject)GetField(seasonPanel, "ContentScroll")).AddComponent<CanvasGroup>();
            var friendsBoard = (UI.Screens.FriendsLeaderboard)GetField(eventsScreen, "friendsLeaderboardPanel");
            ((Component)GetField(friendsBoard, "ContentScrollRect")).gameObject.AddComponent<CanvasGroup>();
            SetField(eventsScreen, "Panels", new[] { leaguesPanel.gameObject, seasonPanel.gameObject, friendsBoard.gameObject, questPanel.gameObject });
            // (the league's and the season's "reach arena n" text is on their locked image)
            Inside(leaguesPanel, "ReachXToUnlockLabel", "LockedImage");
            Inside(seasonPanel, "ReachXToUnlockLabel", "LockedImage");

            // The clans screen's windows are made from its templates, which are not shown. Its leaderboard lists its clans in
            // its scroll's content, which fades in on its canvas group.
            var clansScreen = Resources.Load<ClansRoot>("UIScreensTemp/ClansUI");
            foreach (string template in new[] { "ClansPanelTemplate", "ClansLeaderboardPanelTemplate", "ClansSearchPanelTemplate" })
            {
                ((Component)GetField(clansScreen, template)).gameObject.SetActive(false);
            }
            foreach (string window in new[] { "ClansPanelTemplate", "ClansSearchPanelTemplate" })
            {
                // the clan's feed and the clan search list their entries in their scrolls' contents
                var scroll = (ScrollRect)GetField(GetField(clansScreen, window), "ContentScrollRect");
                scroll.content = ((GameObject)GetField(GetField(clansScreen, window), "ContentScroll")).AddComponent<RectTransform>();
            }
            var clanBoardScroll = (ScrollRect)GetField(GetField(clansScreen, "ClansLeaderboardPanelTemplate"), "ContentScrollRect");
            Inside(GetField(clansScreen, "ClansLeaderboardPanelTemplate"), "ReachXToUnlockLabel", "LockedImage");
            clanBoardScroll.content = new GameObject("Content").AddComponent<RectTransform>();
            clanBoardScroll.content.SetParent(clanBoardScroll.transform, false);
            clanBoardScroll.content.gameObject.AddComponent<CanvasGroup>();
            // The clan info popup's buttons show their state on their images.
            foreach (string name in new[] { "JoinButton", "LeaveButton", "EditButton", "ApplyButton" })
            {
                var button = (Button)GetField(Resources.Load<ClanMemberInfoPopup>("UIScreensTemp/Popup/Clans/ClanMemberInfoPopup"), name);
                button.targetGraphic = button.gameObject.AddComponent<Image>();
            }
            // The clans and events unlock tutorials' speech bubbles are prefabs holding the character and its text.
            foreach (string unlocked in new[] { "UIScreensTemp/Popup/Clans/ClansUnlockedTutorial", "UIScreensTemp/Popup/Clans/EventsUnlockedTutorial" })
            {
                var dialogue = Resources.Load<GameObject>(unlocked).GetComponentInChildren<DialogueContainer>(true);
                SetField(dialogue, "enterFromLeftPrefab", Resources.Load<TutorialCharacterAndText>("Tutorial/DialogueFromLeft").gameObject);
                SetField(dialogue, "enterFromRightPrefab", Resources.Load<TutorialCharacterAndText>("Tutorial/DialogueFromRight").gameObject);
            }

            // The home screen: its first child is the main menu (the others are shown over it), whose battle button is "MainButton".
            // Its news button's first child is the button's badge; the tutorial's progress bar has its animator. Its four
            // chest slots are buttons, whose chest and its tap have their animators.
            GameObject home = Resources.Load<GameObject>("UIScreensTemp/NewStartupUI");
            var startup = home.GetComponent<UI.Screens.StartupUI>();
            var menu = new GameObject("MainMenu");
            menu.transform.SetParent(home.transform, false);
            foreach (Transform child in home.transform.Cast<Transform>().Where(child => child != menu.transform).ToArray())
            {
                child.SetParent(menu.transform, false);
            }
            startup.BattleButton.name = "MainButton";
            startup.RegularChests = Enumerable.Range(1, 4).Select(slot => ChestSlot(menu, "Chest" + slot)).ToArray();
            startup.tutorialProgressController.gameObject.AddComponent<Animator>();
            // Its finished quest's button shows the quest's reward in an image.
            var questReward = (Component)GetField(GetField(startup.QuestToClaimButton, "questRandomReward"), "rewardImage");
            new GameObject("image").AddComponent<Image>().transform.SetParent(questReward.transform, false);
            Badge(((Component)GetField(startup, "newsButton")).gameObject, "Badge");

            // The offers' timers, in the store's offer category and the home screen's offer box, tell the time left.
            var offerBoxTimer = ((GameObject)GetField(startup, "OfferBox")).AddComponent<OfferTimer>();
            Resources.WireBlankFields(offerBoxTimer);
            foreach (OfferTimer timer in new[] { offerBoxTimer, Resources.Load<OfferTimer>("StoreAssets/Prefabs/Category/SpecialOffers") })
            {
                SetField(timer, "keyText", "store.offer.timer");
            }

            // The gacha screen's summary shows each card drawn as the deck's card, with the animator of its summary.
            var chestViewer = Resources.Load<GameObject>("UIScreensTemp/GachaScreenUI").GetComponentInChildren<ChestViewerUI>(true);
            var deckCard = Resources.Load<UI.DeckCardController>("UIScreensTemp/DeckCard").gameObject;
            deckCard.AddComponent<Animator>();
            SetField(GetField(chestViewer, "cardPrefabLink"), "prefabLink", deckCard);
            // So do the card and hero stats popups' cards; the popups have a close button.
            foreach (string statsPopup in new[] { "UIScreensTemp/Popup/Deck_CardPopup", "UIScreensTemp/Popup/Deck_HeroPopup" })
            {
                SetField(GetField(Resources.Load<GameObject>(statsPopup).GetComponent<Deck_CardStatsPopup>(), "cardControllerLink"), "prefabLink", deckCard);
                new GameObject("CloseButton").AddComponent<Button>().transform.SetParent(Resources.Load<GameObject>(statsPopup).transform, false);
            }

            // The deck screen's library scrolls: its content is in the scroll view that is the first child of "Library".
            var deckScreen = Resources.Load<GameObject>("UIScreensTemp/DeckSelectionUI");
            var library = new GameObject("Library");
            library.transform.SetParent(deckScreen.transform, false);
            var libraryScroll = new GameObject("LibraryScroll").AddComponent<ScrollRect>();
            libraryScroll.transform.SetParent(library.transform, false);
            libraryScroll.content = (RectTransform)GetField(deckScreen.GetComponent<UI.Screens.DeckSelectionUI>(), "libraryContent");
            libraryScroll.content.SetParent(libraryScroll.transform, false);

            // The arena screen has a header and a name sprite for each arena (eight at most); its arenas' scroll view has its
            // content, which lays the arenas in a row, and sits right of the screen's centre by the screen's centering offset
            // (120), so that the arena it slides to stands at the centre.
            var arenaSelect = Resources.Load<GameObject>("UIScreensTemp/ArenaSelectUI").GetComponent<ArenaSelectUI>();
            var arenaScroll = (ScrollRect)GetField(arenaSelect, "ContentScrollRect");
            arenaScroll.transform.localPosition = new Vector3(120f, 0f, 0f);
            arenaScroll.content = new GameObject("Content").AddComponent<RectTransform>();
            arenaScroll.content.gameObject.AddComponent<HorizontalLayoutGroup>();
            arenaScroll.content.SetParent(arenaScroll.transform, false);
            ((Component)GetField(arenaSelect, "ArenaItemTemplate")).gameObject.AddComponent<RectTransform>();
            SetField(arenaSelect, "ArenaHeaderSprites", Enumerable.Range(0, 8).Select(a => Resources.Load<Sprite>("ArenaHeader")).ToArray());
            SetField(arenaSelect, "ArenaNameSprites", Enumerable.Range(0, 8).Select(a => Resources.Load<Sprite>("ArenaName")).ToArray());

            // The card upgrade screen has a level badge for each rarity and three stat panels.
            var cardUpgrade = Resources.Load<GameObject>("UIScreensTemp/CardUpgradeUI").GetComponent<CardUpgradeUI>();
            cardUpgrade.LevelIndicatorRarities = Enumerable.Range(0, 4).Select(rarity => Resources.Load<Sprite>("LevelIndicator")).ToArray();
            cardUpgrade.StatPanelItems = Enumerable.Range(0, 3).Select(i =>
            {
                var panel = new GameObject("Stat" + i);
                panel.transform.SetParent(cardUpgrade.transform, false);
                panel.AddComponent<CanvasGroup>();
                var item = panel.AddComponent<StatPanelItem>();
                Resources.WireBlankFields(item);
                return item;
            }).ToArray();

            // The achievements popup's entry: its animator, its progress bar in a frame of its own, three medals (each
            // holding its medal's image) and a collect button with its animator.
            var achievement = (AchievementEntityController)GetField(Resources.Load<AchievementPopupController>("UIScreensTemp/Popup/AchievementsPopup"), "AchievementEntityPrefab");
            achievement.gameObject.AddComponent<Animator>();
            var progressFrame = new GameObject("ProgressFrame");
            progressFrame.transform.SetParent(achievement.transform, false);
            ((Component)GetField(achievement, "ProgressBar")).transform.SetParent(progressFrame.transform, false);
            SetField(achievement, "MedalIcons", Enumerable.Range(0, 3).Select(i =>
            {
                var medal = new GameObject("Medal" + i);
                medal.transform.SetParent(achievement.transform, false);
                new GameObject("image").AddComponent<Image>().transform.SetParent(medal.transform, false);
                return medal;
            }).ToArray());
            SetField(achievement, "MedalImages", Enumerable.Range(0, 3).Select(i => Resources.Load<Sprite>("Medal")).ToArray());
            var collect = (GameObject)GetField(achievement, "CollectButton");
            collect.AddComponent<Button>();
            collect.AddComponent<Animator>();

            // The enemy's castle prefab is the one on the second player's side of the field.
            SetField(Resources.Load<GameObject>("LevelParts/Castle - Enemy").GetComponent<SimCastleView>(), "isSecondPlayer", true);

            AccountPopups();
            ClanPopups();
            InfoPopups();

            SceneManager.RegisterScene("Boot", () =>
            {
                new GameObject("BootManager").AddComponent<Boot.BootManager>();
                new GameObject("EPSUnitySocialHelper").AddComponent<EPSUnitySocialHelper>();
                // the local and push notifications' managers, kept for the whole game (the push one's type is internal)
                var notifications = new GameObject("Notifications");
                notifications.AddComponent<LocalNotificationsManager>();
                notifications.AddComponent(typeof(LocalNotificationsManager).Assembly.GetType("RemoteNotificationsManager"));
            });

            SceneManager.RegisterScene("Frontend", () =>
            {
                var tutorial = new GameObject("TutorialController");
                tutorial.SetActive(false);
                var controller = tutorial.AddComponent<TutorialController>();
                controller.Steps = TutorialAssets.LoadSteps(Path.Combine(Folders.Data(), "Tutorial.json"));
                var tutorialUI = Resources.Load<GameplayTutorialUI>("Tutorial/GameplayTutorialUI");
                // The speech bubbles are prefabs holding the character and its text.
                SetField(tutorialUI.dialogueContainer, "enterFromLeftPrefab", Resources.Load<TutorialCharacterAndText>("Tutorial/DialogueFromLeft").gameObject);
                SetField(tutorialUI.dialogueContainer, "enterFromRightPrefab", Resources.Load<TutorialCharacterAndText>("Tutorial/DialogueFromRight").gameObject);
                controller.tutorialUIObject = tutorialUI.gameObject;
                tutorial.SetActive(true);

                // The popups' darkening overlay: a tap on it is a tap outside the open popup.
                var popups = new GameObject("PopupManager").AddComponent<PopupManager>();
                popups.Overlay = new GameObject("Overlay");
                popups.Overlay.transform.SetParent(popups.transform, false);
                popups.Overlay.SetActive(false);
                popups.Overlay.AddComponent<Button>().onClick.AddListener(() => popups.CurrentPopup.OverlayPressed());
                // The screens' root is the frontend's Canvas (its plane distance places a screen's centre in the world).
                var uiRoot = new GameObject("UIManager");
                uiRoot.AddComponent<Canvas>();
                var uiManager = uiRoot.AddComponent<UIManager>();
                // The camera of the UI's world-space effects (a card stream), off until one plays.
                uiManager.UIWorldCamera = new GameObject("UI World Camera").AddComponent<Camera>();
                uiManager.UIWorldCamera.gameObject.SetActive(false);
                // The frontend's camera; the battle's draws over it.
                new GameObject("Frontend Camera") { tag = "MainCamera" }.AddComponent<Camera>();

                // The top bar: the player's gold, gems, trophies, name and avatar.
                var topBar = new GameObject("GlobalMenu");
                topBar.AddComponent<Canvas>();
                var globalMenu = topBar.AddComponent<GlobalMenuController>();
                globalMenu.uiManager = uiManager;
                SetField(globalMenu, "newsButton", BadgedButton<NewsButtonController>(topBar, "NewsButton"));
                SetField(globalMenu, "achievementButton", BadgedButton<AchievementButtonController>(topBar, "AchievementButton"));
                Resources.WireBlankFields(globalMenu);
                // (its quest notification's progress bar has its filling part, deeper than the blank fields go)
                Resources.WireBlankFields(((QuestNotificaton)GetField(GetField(globalMenu, "notificationController"), "questNotificaton")).progressBar);
                // (its message's text is in its message, the quest's title, progress and bar in the quest's; each hidden
                // until a notification shows it)
                Inside(GetField(globalMenu, "notificationController"), "NotifText", "NotifObject");
                foreach (string part in new[] { "titleText", "progressText", "progressBar" })
                {
                    Inside(GetField(GetField(globalMenu, "notificationController"), "questNotificaton"), part, "notificationObject");
                }
                ((GameObject)GetField(GetField(globalMenu, "notificationController"), "NotifObject")).SetActive(false);
                ((GameObject)GetField(GetField(GetField(globalMenu, "notificationController"), "questNotificaton"), "notificationObject")).SetActive(false);
                TopBarButtons(globalMenu);

                // The navbar: a button for each top-level screen, in the order its code counts them; badges on the buttons.
                var navbarObject = new GameObject("Navbar");
                navbarObject.AddComponent<CanvasGroup>();
                var navbar = navbarObject.AddComponent<NavbarController>();
                navbar.uiManager = uiManager;
                uiManager.Navbar = navbarObject;
                var items = new[] { "Shop", "Deck", "Home", "Social", "Event" };
                var screens = new[] { "Store UI", "DeckSelectionUI", UIManager.HomeScreenName, "ClansUI", "SocialTabs/EventsUI" };
                var buttons = new GameObject[items.Length];
                for (int i = 0; i < items.Length; i++)
                {
                    buttons[i] = new GameObject(items[i]);
                    buttons[i].transform.SetParent(navbarObject.transform, false);
                    var button = buttons[i].AddComponent<Button>();
                    button.targetGraphic = buttons[i].AddComponent<Image>();
                    new GameObject("Image").AddComponent<Image>().transform.SetParent(buttons[i].transform, false);
                    string screen = screens[i];
                    button.onClick.AddListener(() => navbar.Navigate(screen));
                }
                buttons[2].tag = "DefaultButton";
                navbar.DeckNewIcon = Badge(buttons[1], "NewIcon");
                navbar.DeckUpgradeIcon = Badge(buttons[1], "UpgradeIcon");
                navbar.ShopNotificationIcon = Badge(buttons[0], "NotificationIcon");
                navbar.SocialNotificationIcon = Badge(buttons[3], "NotificationIcon");
                navbar.CardStreamDestination = buttons[1].transform;
                navbar.NotificationBadges = new GameObject[0];
            });

            SceneManager.RegisterScene("GameLauncher", () =>
            {
                new GameObject("GameLaunchFlowController").AddComponent<GameLaunchFlowController>();
            });

            SceneManager.RegisterScene("Gameplay", () =>
            {
                // The camera looks at the battlefield's middle; a tap's screen point becomes a ray into the lane.
                var camera = new GameObject("Gameplay Camera");
                camera.tag = "MainCamera";
                camera.transform.position = new Vector3(0, 0, -10);
                camera.AddComponent<Camera>().orthographic = true;
                camera.GetComponent<Camera>().depth = 1;
                camera.AddComponent<ScaleWithCamera>();

                // The lane: the whole battlefield, where a tap (or a dragged card) lands.
                var lane = new GameObject("Lane");
                lane.SetActive(false);
                var box = lane.AddComponent<BoxCollider>();
                box.size = new Vector3(MapHelper.enemyX - MapHelper.friendlyX, MapHelper.topY - MapHelper.bottomY, 1f);
                box.center = new Vector3(0, (MapHelper.topY + MapHelper.bottomY) / 2f, 0);
                var inputLane = lane.AddComponent<Lane>();

                var game = new GameObject("GameManager");
                game.SetActive(false);
                var manager = game.AddComponent<GameManager>(); // with its ViewManager and BeamManager
                var views = game.GetComponent<ViewManager>();
                views.inputLane = inputLane;
                SetField(views, "shieldPrefab", Resources.Load<Zeus.Views.ShieldCollectionView>("Gameplay/Shield").gameObject);
                SetField(views, "bridgeViewPrefab", Resources.Load<Zeus.Views.BridgeView>("Gameplay/Bridges").gameObject);
                SetField(views, "islandClashFX", Resources.Load<ParticleSystem>("Gameplay/IslandClash").gameObject);

                // The HUD: hand, elixir, timer, towers.
                var hud = new GameObject("GameplayUI");
                hud.SetActive(false);
                hud.AddComponent<Canvas>();
                hud.AddComponent<GameTimerUI>();
                var gameplayUI = hud.AddComponent<GameplayUI>();
                gameplayUI.viewManager = views;
                SetField(manager, "gameplayUI", gameplayUI);
                // The game over screen is a canvas of its own: the HUD goes when it comes.
                var gameOver = new GameObject("GameOverUI");
                gameOver.SetActive(false);
                gameplayUI.gameOverUi = gameOver.AddComponent<GameOverUIController>();
                // The hero's card art and its power's ready effect, by hero id (the design data's heroes).
                gameplayUI.HeroCards = new[] { "HeroCards/Hero-0", "HeroCards/Hero-1" };
                SetField(gameplayUI, "HeroPowerReadyPrefabs", new[] { Resources.Load<ParticleSystem>("Gameplay/HeroPowerReady").gameObject, Resources.Load<ParticleSystem>("Gameplay/HeroPowerReady").gameObject });
                SetField(gameplayUI, "SpellCastUIPrefab", Resources.Load<SpellUI>("Gameplay/SpellCastUI").gameObject);

                // The two heroes of the versus screen, that the game over screen shows again.
                var heroes = new[] { VSScreenHeroController.hero1Tag, VSScreenHeroController.hero2Tag }.Select(name => new GameObject(name)).ToArray();
                foreach (GameObject hero in heroes)
                {
                    hero.SetActive(false);
                    hero.AddComponent<VSScreenHeroController>();
                    hero.AddComponent<Animator>();
                }

                foreach (GameObject root in heroes.Concat(new[] { lane, game, hud, gameOver }))
                {
                    foreach (Component component in root.GetComponents<Component>())
                    {
                        Resources.WireBlankFields(component);
                    }
                }
                // The tutorial's guards over the hand and the hero power are hidden until a step shows them.
                foreach (string guard in new[] { "cardButtonGuard", "heroPowerButtonGuard", "bottom3CardGuard", "bottom1CardGuard", "top3CardGuard" })
                {
                    ((GameObject)GetField(gameplayUI, guard)).SetActive(false);
                }
                // The game over screen's gold layer pays the pot out (its animation's event, StartGoldPotAnimation, is `call`ed).
                var payout = gameplayUI.gameOverUi.infrontGameLayer.AddComponent<GameOverController>();
                Resources.WireBlankFields(payout);
                SetField(payout, "animatedCoinPrefab", Resources.Load<Zeus.Views.AnimatedCoin>("Gameplay/Coin").gameObject);
                // The hero's card is the hero power's button.
                gameplayUI.HeroCard.transform.SetParent(((GameObject)GetField(gameplayUI, "HeroPower")).transform, false);
                gameplayUI.HeroCard.gameObject.AddComponent<CardDragHandler>();
                // The hand's card: the template each card of the hand is copied from.
                gameplayUI.unitSelectionTemplateButton.AddComponent<CardDragHandler>();
                gameplayUI.unitSelectionTemplateButton.AddComponent<TutorialPointerMarker>();
                Resources.WireBlankFields(gameplayUI.unitSelectionTemplateButton.GetComponent<UnitSelectionButton>());
                // The elixir bar's ten flashes.
                for (int i = 0; i < 10; i++)
                {
                    var flash = new GameObject("Flash" + i);
                    flash.transform.SetParent(gameplayUI.FlashHolder.transform, false);
                    flash.AddComponent<UnityEngine.UI.Image>();
                }
                foreach (GameObject root in heroes.Concat(new[] { lane, game, hud }))
                {
                    root.SetActive(true);
                }
            });
        }

        /// <summary>A button's badge, with its count.</summary>
        private static GameObject Badge(GameObject button, string name)
        {
            var badge = new GameObject(name);
            badge.transform.SetParent(button.transform, false);
            new GameObject("Count").AddComponent<TMPro.TextMeshProUGUI>().transform.SetParent(badge.transform, false);
            return badge;
        }

        /// <summary>A button whose first child is its badge.</summary>
        private static T BadgedButton<T>(GameObject parent, string name) where T : Component
        {
            var button = new GameObject(name);
            button.transform.SetParent(parent.transform, false);
            Badge(button, "Badge");
            return button.AddComponent<T>();
        }

        /// <summary>A chest slot of the home screen.</summary>
        private static RegularChestController ChestSlot(GameObject parent, string name)
        {
            var slot = new GameObject(name);
            slot.transform.SetParent(parent.transform, false);
            slot.AddComponent<Button>();
            var chest = slot.AddComponent<RegularChestController>();
            Resources.WireBlankFields(chest);
            chest.TopBarUnlockImage.AddComponent<Animator>();
            chest.ChestIconAttachPoint.gameObject.AddComponent<Animator>();
            return chest;
        }

        /// <summary>
        /// The account's popups: the options (its title), the name entry (the names it proposes), the terms (their
        /// header and text), the update notice and the link code entry's wrong-code section (their texts), each a
        /// label of the prefab.
        /// </summary>
        private static void AccountPopups()
        {
            Label(Resources.Load<OptionsUIPopupController>("UIScreensTemp/Popup/OptionsPopup").gameObject, "Title", "options.title");
            var nameEntry = Resources.Load<NameEntryPopup>("UIScreensTemp/Popup/NameEntryPopup");
            Label(nameEntry.gameObject, "Title", "name.entry.title");
            SetField(nameEntry, "randomUserNames", new[] { "Warlord", "Ranger", "Berserker" });
            // (its field's value change, the text the code sets too, is wired to OnNameFieldChanged)
            UnityEditor.Events.UnityEventTools.AddPersistentListener(nameEntry.input.onValueChanged, nameEntry.OnNameFieldChanged);
            // (the tutorial's pointer at the name field, then at the accept button)
            var accept = new GameObject("AcceptButton").AddComponent<RectTransform>();
            accept.SetParent(nameEntry.transform, false);
            SetField(nameEntry, "tutorialDesc", new NameEntryTutorialDesc { desc1 = new TutorialPointerDesc { pointAt = nameEntry.input.GetComponent<RectTransform>() ?? nameEntry.input.gameObject.AddComponent<RectTransform>() }, desc2 = new TutorialPointerDesc { pointAt = accept } });
            var terms = Resources.Load<GDPRPopupController>("UIScreensTemp/Popup/GDPRPopup");
            foreach (string part in new[] { "Header", "Body" })
            {
                var text = (LocalisationDesc)GetField(terms, "newPlayer" + part);
                text.key = "terms.new." + part.ToLowerInvariant();
                text.textMeshPro.name = part;
            }
            // (shown before the texts are loaded: its own)
            var update = Resources.Load<UpdateRequiredPopupController>("UIScreensTemp/Popup/UpdateRequiredPopup").gameObject;
            Label(update, "title", null).text = "Update required";
            Label(update, "body", null).text = "A new version of the game is out: update it to keep playing.";
            Label(update, "button", null).text = "Update";
            var codeEntry = Resources.Load<LinkDeviceCodeEntryPopup>("UIScreensTemp/Popup/LinkDeviceCodeEntryPopup");
            Label((GameObject)GetField(codeEntry, "InvalidCodeSection"), "Text", "options.linkdevice.invalidcode");
        }

        /// <summary>
        /// The clans' popups: the card request lists the deck's cards; the badge editor's colour pickers hold a colour
        /// button each in their scrolls' contents; the region popup has a button for each region (wired to
        /// RegionButtonPressed with the region's number).
        /// </summary>
        private static void ClanPopups()
        {
            var deckCard = Resources.Load<UI.DeckCardController>("UIScreensTemp/DeckCard").gameObject;
            SetField(GetField(Resources.Load<UI.Screens.RequestCardsPopup>("UIScreensTemp/Popup/Clans/RequestCardsPopup"), "cardLink"), "prefabLink", deckCard);
            var badgePopup = Resources.Load<UI.Screens.ClanBadgeConstructPopup>("UIScreensTemp/Popup/Clans/ClanBadgeConstructPopup");
            foreach (ColorPicker picker in badgePopup.GetComponentsInChildren<ColorPicker>(true))
            {
                ((Component)GetField(picker, "colorItemTemplate")).gameObject.AddComponent<Button>();
                var scroll = (ScrollRect)GetField(picker, "Scroll");
                scroll.content = new GameObject("Content").AddComponent<RectTransform>();
                scroll.content.SetParent(scroll.transform, false);
            }
            var regionPopup = Resources.Load<RegionSelect>("UIScreensTemp/Popup/Clans/ClanRegionPopup");
            foreach (ClanRegion region in System.Enum.GetValues(typeof(ClanRegion)))
            {
                var button = new GameObject(region.ToString()).AddComponent<Button>();
                button.transform.SetParent(regionPopup.transform, false);
                Label(button.gameObject, "Label", "common.region." + region);
            }
        }

        /// <summary>
        /// The info popups: the quests' info has a header sprite, a name sprite and their colours for each arena (eight
        /// at most, as the arena screen); the black market's info and the full friends list's notice, their texts.
        /// </summary>
        private static void InfoPopups()
        {
            var marketInfo = Resources.Load<BlackMarketInfoPopup>("UIScreensTemp/Popup/BlackMarketInfoPopup").gameObject;
            Label(marketInfo, "Title", "store.blackmarket.info.title");
            Label(marketInfo, "Body", "store.blackmarket.info.body");
            Label(Resources.Load<UI.Screens.FriendListFullPopup>("UIScreensTemp/Popup/FriendListFullPopup").gameObject, "Body", "social.friends.full");
            var questInfo = Resources.Load<QuestScrollInfoPopup>("UIScreensTemp/Popup/QuestInfoScrollPopup");
            SetField(questInfo, "ArenaHeaderSprites", Enumerable.Range(0, 8).Select(a => Resources.Load<Sprite>("ArenaHeader")).ToArray());
            SetField(questInfo, "ArenaNameSprites", Enumerable.Range(0, 8).Select(a => Resources.Load<Sprite>("ArenaName")).ToArray());
            SetField(questInfo, "ArenaNameColors", Enumerable.Range(0, 8).Select(a => Color.white).ToArray());
            SetField(questInfo, "ArenaHeaderColors", Enumerable.Range(0, 8).Select(a => Color.white).ToArray());
        }

        /// <summary>The top bar's options button, and its avatar: a button that opens the player's profile.</summary>
        private static void TopBarButtons(GlobalMenuController globalMenu)
        {
            globalMenu.settingBtn.onClick.AddListener(globalMenu.OpenOptions);
            globalMenu.PlayerAvatar.gameObject.AddComponent<Button>().onClick.AddListener(globalMenu.OpenProfile);
        }

        /// <summary>A prefab's label showing its key's text.</summary>
        private static LocalisedTextMeshPro Label(GameObject parent, string name, string key)
        {
            var label = new GameObject(name).AddComponent<LocalisedTextMeshPro>();
            label.transform.SetParent(parent.transform, false);
            label.LocalisedKey = key ?? string.Empty;
            return label;
        }

        /// <summary>A text (or bar) moved into the object that the code shows and hides with it, as the prefab holds it.</summary>
        private static void Inside(object owner, string text, string panel)
        {
            ((Component)GetField(owner, text)).transform.SetParent(((GameObject)GetField(owner, panel)).transform, false);
        }

        /// <summary>A serialized field's value, as the scene or prefab file holds it.</summary>
        private static object GetField(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        /// <summary>Sets a serialized field that the scene or prefab file would set.</summary>
        private static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
