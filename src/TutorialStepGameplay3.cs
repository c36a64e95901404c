/*
 * Runs the third gameplay tutorial as one long coroutine. Execute first guides the player to the
 * battle button on the startup screen, or walks them back there from deck selection through the
 * home button. It then waits for the launcher scene and the game start, and runs the scripted
 * match. That match mixes character dialogue, tap waits, tutorial messages to the game manager,
 * card flips and animated drag pointers. Each wait sets the inherited waitForMessage field to a
 * message name and polls until it is null again. SnapPosition is switched before each guided
 * deployment, and the step ends only after gameOverState leaves None.
 */
using System;
using System.Collections;
using log4net;
using System.Linq;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Zeus;
using Zeus.Gameplay;
using Zeus.UI;
using Zeus.Simulation;
using Random = UnityEngine.Random;
using UnityEngine.SceneManagement;

/// <summary>
/// SnapPosition is the only IUnitSnappingTutorialStep member here; Execute reassigns it before each
/// guided deployment.
/// </summary>
public class TutorialStepGameplay3 : GameplayTutorialStep, IUnitSnappingTutorialStep {
    #region Edit in Unity Inspector

    /// <summary>
    /// Both ShowAndAnimatePointer overloads instantiate this as a hidden phantom card and hand it
    /// to the pointer as DraggedCard; the timed prompter at the end also receives it.
    /// </summary>
    [SerializeField]
    private GameObject cardDraggedMarkerPrefab;

    [Header("Prompts")]
    [SerializeField]
    private string heroIntroduction1; // we have to clear the dialogue by hand 

    [SerializeField]
    private string heroIntroduction2; // we have to clear the dialogue by hand

    /// <summary>
    /// Unlike the hero introduction keys, this value goes straight to ShowPersistentText without a
    /// LocalisationManager lookup, as do goalMessage1, goalMessage2, supportHeroPrompt2 and
    /// promptDeployAndDestroy.
    /// </summary>
    [SerializeField]
    private string promptText1;

    [SerializeField]
    private string promptText3;

    [SerializeField]
    private string supportHeroPrompt;

    [SerializeField]
    private string supportHeroPrompt2;

    [SerializeField]
    private string promptDeployAndDestroy;

    /// <summary>
    /// Looked up as a localisation key and shown twice: once by PostHeroPowerFlow, then again by
    /// Execute right after that flow returns.
    /// </summary>
    [SerializeField]
    private string postPowerUseText;

    [Header("Goal Messages")]
    public string goalMessage1;

    public string goalMessage2;

    [Header("Unit Snapping")]
    [SerializeField]
    private Vector2 masonDeploySnapPoint = new Vector2(425.0f, 380.0f);

    [SerializeField]
    private Vector2 supportDeploySnapPoint = new Vector2(400.0f, 380.0f);

    /// <summary>
    /// Passed to TutorialController.SetCardToResumeGame in the support-hero phase, just before
    /// gameplay pause is toggled.
    /// </summary>
    [SerializeField]
    private int RangersCardId = 28;

    [Header("Pointer Targeting")]
    [SerializeField]
    private AnimationCurve dragCurve;

    [SerializeField]
    private Vector2 deployTargetSimulationPosition;
        
    [Header("Pointer Targeting")]
    [SerializeField]
    private Vector2 heroPowerTargetPosition;
    #endregion

    #region state
    /// <summary>
    /// Cleared at the start of PreGameplaySetup and set only by the battle button listener; the
    /// front-end loop exits on it.
    /// </summary>
    private bool finished;
    #endregion

    #region Constants
    /// <summary>
    /// Declared with new, so it hides a base-class member of the same name; code typed as the base
    /// class still reads the base value.
    /// </summary>
    protected new readonly Vector3 ArenaOffset = new Vector3(1.47f, -22.13f);
    /// <summary>
    /// Offset for the tap animation on the battle button; the home button tap in SetupDeck uses the
    /// default offset instead.
    /// </summary>
    protected readonly Vector3 DuelButtonOffset = new Vector3(-20, -0.08f);
    #endregion

    #region internal state
    public const string _StepName = "Gameplay Tutorial Step 3";
    private static readonly ILog logger = LogManager.GetLogger(typeof(TutorialStepGameplay3));
    #endregion

    #region properties
    public override string StepName { get { return _StepName; } }
    #endregion

    /// <summary>
    /// Initial pre-battle setup and transition from startup screen to faction/deck selection screen.
    /// </summary>
    public IEnumerator PreGameplaySetup(TutorialPointer pointerInstance) {
        // Reset so a repeated run waits for a fresh battle press instead of leaving the front-end
        // loop at once.
        this.finished = false;
        Zeus.UI.UIManager uiManager = null;
        // Polls once per frame until a UIManager exists; if none ever appears the coroutine never
        // moves on.
        while (uiManager == null) {
            uiManager = FindObjectOfType<Zeus.UI.UIManager>();
            yield return null;
        }

        // If the current screen is not the startup screen, the whole front-end flow is skipped and
        // only the pointer is hidden.
        if (uiManager.currentScreen == "NewStartupUI") {
            yield return SetupStartup(pointerInstance);

            // Checked at the end of each frame. If the player enters deck selection before
            // pressing battle, SetupDeck brings them back and runs SetupStartup again, so the loop
            // ends only when a battle listener sets finished.
            while (!finished) {
                if (uiManager.currentScreen == "DeckSelectionUI") {
                    yield return SetupDeck(uiManager);
                }
                yield return new WaitForEndOfFrame();
            }
        }

        pointerInstance.State = TutorialPointer.States.None;
    }

    private IEnumerator SetupDeck(UIManager uiManager) {
        // Remembers whether the pointer was hidden for a popup, so the pointer is toggled once per
        // popup open or close rather than every frame.
        var popup = false;
        var pointerInstance = FindObjectOfType<TutorialPointer>();
        if (pointerInstance == null) {
            pointerInstance = Instantiate(pointerPrefab);
            pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
        }
        pointerInstance.State = TutorialPointer.States.None;
        yield return new WaitForSeconds(0.2f);

        var homeButton = FindObjectOfType<NavbarController>().transform.Find("Home");
        pointerInstance.StartTapAnimation(homeButton, TutorialPointer.States.UpRight); // default offset is intentional
        yield return null;

        // Keeps pointing at the home button until the startup screen is current again, hiding the
        // pointer while any popup is open.
        while (uiManager.currentScreen != "NewStartupUI") {
            if (!popup && PopupManager.Instance.CurrentPopup != null) {
                popup = true;
                pointerInstance.State = TutorialPointer.States.None;
            }
            else if (popup && PopupManager.Instance.CurrentPopup == null) {
                popup = false;
                pointerInstance.StartTapAnimation(homeButton, TutorialPointer.States.UpRight); // default offset is intentional
            }
            yield return null;
        }

        yield return SetupStartup(pointerInstance);
    }

    private IEnumerator SetupStartup(TutorialPointer pointerInstance) {
        // pointer setup
        pointerInstance.State = TutorialPointer.States.None;

        // The button stays non-interactable for the one second before the listener is attached,
        // and is re-enabled only if both pointer and button are non-null.
        var button = FindObjectOfType<StartupUI>().BattleButton;
        button.interactable = false;

        yield return new WaitForSeconds(1f);
        // Hook into the button to make it invisible and continue the tutorial.
        UnityEngine.Events.UnityAction onBattleClicked = null;
        // The listener removes itself on its first call, so one press sends the analytics event
        // and sets finished once; it is declared null first so the lambda can refer to itself.
        onBattleClicked = () => {
            button.onClick.RemoveListener(onBattleClicked);
            Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game3BattlePressed));
            finished = true;
            button.interactable = false;
        };
        button.onClick.AddListener(onBattleClicked);

        if (pointerInstance == null) {
            pointerInstance = Instantiate(pointerPrefab);
            yield return new WaitForSeconds(0.1f); // wait until Start(); is called from the prefab
            pointerInstance.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        }
        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game3BattlePrompted));

        // point the pointer at the button
        if (pointerInstance != null && button != null) {
            pointerInstance.StartTapAnimation(button.transform, TutorialPointer.States.UpRight, DuelButtonOffset);
            button.interactable = true;
        }
    }

    public override IEnumerator Execute(Action earlyComplete) {
        // The step assumes success; only WaitForGameOver lowers Result, to Incomplete, when the
        // player fails to win.
        Result = Tutorial.TutorialController.StepResult.Completed;
        gameOverState = GameOverState.None;

        var pointerInstance = FindObjectOfType<TutorialPointer>();

        if (pointerInstance == null) {
            pointerInstance = Instantiate(pointerPrefab);
            pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
        }

        // Order matters: front-end navigation, then the launcher scene and bot name, then game
        // start, then the scripted match.
        yield return PreGameplaySetup(pointerInstance);

        yield return PreGame3Setup();

        yield return Game3Setup();

        var gameplayUI = FindObjectOfType<GameplayUI>();

        // With worldPositionStays false, the tutorial UI keeps its local position, rotation and
        // scale under the gameplay UI.
        Tutorial.TutorialController.Instance.tutorialGameplayUI.transform.SetParent(gameplayUI.transform, false);
        var pointer = CreatePointer(gameplayUI.transform, pointerPrefab);

        var gameManager = FindObjectOfType<Zeus.GameManager>();
        var gameState = gameManager.State;

        gameplayUI.BringInCardPanel();
        SetElixirMultipliers(gameManager);

        SetupFlippedCards();

        // All card and hero-power input guards go up for the introduction; later steps lift them
        // selectively, first for the bottom cards and then for the rest.
        gameplayUI.EnableCardButtonGuard();
        gameplayUI.EnableHeroPowerButtonGuard();
        gameplayUI.HideHeroPower();

        //START INTRODUCING SKIRK
        var characterName = LocalisationManager.Instance.LookupString("new.tutorial.highcrest");
        var characterText = LocalisationManager.Instance.LookupString(heroIntroduction1);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, true,
            DialogueContainer.DialogueType.EnterFromRight, false);
        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.AbilityExplained));

        yield return new WaitForSeconds(0.5f); // this wait is to ensure the autoPause happened
        // this wait accounts for the Constants.Gameplay.DIALOGUE_PAUSE_DURATION

        yield return WaitForTap();

        characterText = LocalisationManager.Instance.LookupString(heroIntroduction2);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, true,
            DialogueContainer.DialogueType.EnterFromRight, false);

        gameplayUI.ShowHeroPower();

        yield return new WaitForSeconds(0.5f);
        yield return WaitForTap();

        // The deck order message comes before the second SetupFlippedCards call, so the flipped
        // cards are set up again after the reorder.
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.FullyChargeHeroPower);

        gameManager.SendTutorialMessage(GameManager.TutorialMessage.SetupTutorial3DeckOrder);
        SetupFlippedCards();

        yield return PlayDialogueIntroducingHeroPower(gameManager, Tutorial.TutorialController.Instance.tutorialGameplayUI);
        // The same in-game pointer serves this hero-power drag and is later reactivated for the
        // first hero deployment drag.
        yield return RevealHeroPowerAndWaitForUse(gameplayUI, pointer, gameState);
        yield return PostHeroPowerFlow(gameManager);

        characterText = LocalisationManager.Instance.LookupString(postPowerUseText);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, true,
            DialogueContainer.DialogueType.EnterFromRight, false);
        yield return WaitForTap();

        yield return PlayDialogueToDeployHeroes(gameManager, Tutorial.TutorialController.Instance.tutorialGameplayUI);
        //END OF SKIRK INTRODUCTION


        // CAUSE THE ENEMIES TO TAUNT SKIRK
        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.HeroDeployPrompt));
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ShowTauntGoblins2);
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);
        // Set before the card is flipped and the drag shown, so the snapping point is ready when
        // the player plays the card.
        SnapPosition = masonDeploySnapPoint;

        // BEGIN HERO PLAYING
        var flippableCards = GetFlippableCards();
        // The four flippable cards are used by index: 3 is revealed first for the hero, then 2, 1
        // and 0 with short delays for the support phase.
        flippableCards[3].SetTrigger("FlipUp");

        gameplayUI.EnableBottom3CardButtonGuard();
        gameplayUI.EnableHeroPowerButtonGuard();
        gameplayUI.DisableCardButtonGuard();

        yield return new WaitForSeconds(0.3f);
        ShowAndAnimatePointer(pointer, new GridVector(deployTargetSimulationPosition.x, deployTargetSimulationPosition.y), 3);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptText1);

        // Blocks until the field is set back to null, once the expected "CardPlayed" message is
        // handled.
        waitForMessage = "CardPlayed";
        while (waitForMessage != null) {
            yield return null;
        }

        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.HeroDeployed));
        // Destroyed rather than hidden; the second deployment drag creates a fresh pointer.
        Destroy(pointer.gameObject);

        gameplayUI.DisableBottom3CardButtonGuard();

        gameplayUI.DisableHeroPowerButtonGuard();
        gameplayUI.ShowTimer();

        gameManager.SendTutorialMessage(GameManager.TutorialMessage.StartTimer);

        // FIRST SUPPORT-HERO ANIMATION HERE
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(goalMessage2);
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);
        SnapPosition = supportDeploySnapPoint;

        characterText = LocalisationManager.Instance.LookupString(supportHeroPrompt);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, true,
            DialogueContainer.DialogueType.EnterFromLeft, false);

        flippableCards[2].SetTrigger("FlipUp");
        yield return new WaitForSeconds(0.1f);

        flippableCards[1].SetTrigger("FlipUp");
        yield return new WaitForSeconds(0.3f);

        flippableCards[0].SetTrigger("FlipUp");
        yield return new WaitForSeconds(1f);

        // The Rangers card is registered with TutorialController before pause is toggled, while
        // the support prompt waits for a tap.
        Tutorial.TutorialController.SetCardToResumeGame(RangersCardId);
        gameplayUI.ToggleGameplayPause();

        yield return WaitForTap();
        Tutorial.TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.HidePersistentText();

        yield return new WaitForSeconds(1.2f);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(supportHeroPrompt2);
        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.HeroBackupPrompted));

        // A new pointer is needed because the previous one was destroyed after the first
        // deployment.
        pointer = CreatePointer(gameplayUI.transform, pointerPrefab);
        ShowAndAnimatePointer(pointer, new GridVector(deployTargetSimulationPosition.x, deployTargetSimulationPosition.y), 2);

        waitForMessage = "CardPlayed";
        while (waitForMessage != null) {
            yield return null;
        }

        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.HeroBackupPlaced));
        Destroy(pointer.gameObject);

        // SPAWN GOBLINS
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.SpawnGoblins);

        // The spawn text stays up for 5 seconds, then nothing is shown for 3 more, so the final
        // prompt appears 8 seconds after the goblins spawn.
        yield return new WaitForSeconds(5f);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.HidePersistentText();

        yield return new WaitForSeconds(3f);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptDeployAndDestroy);

        Tutorial.TutorialController.Instance.tutorialGameplayUI.StartTimedPrompter(cardDraggedMarkerPrefab, pointerPrefab, gameplayUI);

        // The front-end pointer is hidden, then whichever TutorialPointer FindObjectOfType returns
        // is reset to unit scale.
        if (pointerInstance != null) {
            pointerInstance.State = TutorialPointer.States.None;
            pointerInstance = FindObjectOfType<TutorialPointer>();
            pointerInstance.transform.localScale = new Vector3(1f, 1f, 1f);
        }
        yield return WaitForGameOver(Tutorial.TutorialController.Instance.tutorialGameplayUI);
    }

    /// <summary>
    /// Only active markers are considered, and cardIndex indexes that filtered array; fewer than
    /// cardIndex + 1 active markers throws IndexOutOfRangeException. The phantom card is parented
    /// to the marker at its position and hidden, and the pointer drags from the marker to the grid
    /// target.
    /// </summary>
    private void ShowAndAnimatePointer(TutorialPointer pointer, GridVector targetPosition, int cardIndex) {
        pointer.gameObject.SetActive(true);
        var markers = FindObjectsOfType<TutorialPointerMarker>().Where(i => i.gameObject.activeSelf).ToArray();
        var cardMarker = markers[cardIndex];
        pointer.SetToMarker(cardMarker);
        var start = cardMarker.transform.position;
        var end = MapHelper.GridToWorldPosition(targetPosition);

        var phantomCard = Instantiate(cardDraggedMarkerPrefab, cardMarker.transform.position, Quaternion.identity, cardMarker.transform);
        phantomCard.transform.localScale = Vector3.one;
        phantomCard.SetActive(false);

        pointer.DraggedCard = phantomCard;
        pointer.StartLerpAnimation(start, end, 1.5f, true, dragCurve);
        pointer.State = TutorialPointer.States.UpLeft;
    }

    private IEnumerator PlayDialogueToDeployHeroes(GameManager gameManager, GameplayTutorialUI tutorialGameplayUI) {
        // Plays the character outro and then waits 0.5 seconds before Execute continues.
        tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
        yield return new WaitForSeconds(0.5f);
    }

    private IEnumerator WaitForGameOver(GameplayTutorialUI tutorialGameplayUI) {
        // Polls every frame. Any state other than None and PlayerFailedToWin counts as a win; on
        // failure, Result becomes Incomplete and the chest and continue waits are skipped.
        while (gameOverState == GameOverState.None) {
            yield return null;
        }

        // The timed prompter started by Execute is stopped before the bot name is shown.
        tutorialGameplayUI.EndTimedPrompter();
        yield return ShowBotNameOnGameOver();

        if (gameOverState == GameOverState.PlayerFailedToWin) {
            Result = Tutorial.TutorialController.StepResult.Incomplete;
        }
        else {
            Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game3Won));
            waitForMessage = "ChestPresented";
            while (waitForMessage != null) {
                yield return null;
            }
            Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Chest3Presented));
            waitForMessage = "ContinuePressed";
            while (waitForMessage != null) {
                yield return null;
            }

            // Cleared only on the winning path, after "ContinuePressed" has been received.
            TutorialProgressController.PlayedAnimation = false;
        }
    }

    private IEnumerator Game3Setup() {
        // gameOverState is reset here as well as in Execute, right before waiting for
        // "GameStarted".
        gameOverState = GameOverState.None;
        waitForMessage = "GameStarted";
        while (waitForMessage != null) yield return null;

        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game3BattleStarted));
        var gameplayUI = FindObjectOfType<GameplayUI>();
        // The card panel is hidden for the 2 second wait; Execute brings it back with
        // BringInCardPanel.
        gameplayUI.HideCardPanel();
        yield return new WaitForSeconds(2f);
    }

    private IEnumerator PreGame3Setup() {
        // Checks every 0.1 seconds whether the "GameLauncher" scene has finished loading before
        // showing the bot name.
        while (!SceneManager.GetSceneByName("GameLauncher").isLoaded) {
            yield return new WaitForSeconds(0.1f);
        }

        yield return ShowBotNameOnGameStart();
    }

    private IEnumerator PostHeroPowerFlow(GameManager gameManager) {
        Tutorial.TutorialController.Instance.tutorialGameplayUI.HidePersistentText();
        // Waits 2.5 seconds after the goal text is hidden, then shows the dialogue with its last
        // flag set to true and sends KillRemainingTaunters before waiting for a tap.
        yield return new WaitForSeconds(2.5f);
        var characterName = LocalisationManager.Instance.LookupString("new.tutorial.highcrest");
        var characterText = LocalisationManager.Instance.LookupString(postPowerUseText);
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, true,
            DialogueContainer.DialogueType.EnterFromRight, true);
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.KillRemainingTaunters);
        yield return new WaitForSeconds(0.5f);
        yield return WaitForTap();
    }

    private IEnumerator RevealHeroPowerAndWaitForUse(GameplayUI gameplayUI, TutorialPointer pointerInstance,
        ClientState gameState) {
        // ShowHeroPower returns the button whose transform is the start of the drag animation.
        var heroPowerButton = gameplayUI.ShowHeroPower();
        yield return new WaitForSeconds(0.1f); // the hero power prefab needs a moment before its transform is usable
        var heroPowerTransform = heroPowerButton.gameObject.transform;
        ShowAndAnimatePointer(pointerInstance, gameState, heroPowerTransform);
        // The hero-power guard is lifted only after the pointer animation has started.
        gameplayUI.DisableHeroPowerButtonGuard();
        Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(goalMessage1);
        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.UseAbilityPrompted));

        waitForMessage = "HeroPowerPlayed";
        while (waitForMessage != null) {
            yield return null;
        }

        Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.AbilityUsed));
        // Hidden rather than destroyed because Execute reuses this pointer for the first
        // deployment drag, which reactivates it.
        pointerInstance.gameObject.SetActive(false);
    }

    private IEnumerator PlayDialogueIntroducingHeroPower(GameManager gameManager, GameplayTutorialUI tutorialGameplayUI) {
        tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
        // The outro is triggered and the taunt message sent in the same frame, with a single yield
        // before returning.
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ShowTauntGoblins);
        yield return null;
    }

    /// <summary>
    /// Unlike the card overload, this one parents the phantom card to the pointer itself at its
    /// origin, and anchors the pointer on the hero-power button instead of a marker.
    /// </summary>
    private void ShowAndAnimatePointer(TutorialPointer pointer, ClientState gameState, Transform heroPowerCardButtonTransform) {
        var phantomCard = Instantiate(cardDraggedMarkerPrefab);
        phantomCard.transform.SetParent(pointer.transform);
        phantomCard.transform.localPosition = Vector3.zero;
        phantomCard.transform.localScale = Vector3.one; 
        phantomCard.SetActive(false);
        pointer.gameObject.SetActive(true);
        pointer.SetToTransform(heroPowerCardButtonTransform, TutorialPointer.States.UpLeft);
        var start = heroPowerCardButtonTransform.transform.position;
        var end = MapHelper.GridToWorldPosition(new GridVector(heroPowerTargetPosition.x, heroPowerTargetPosition.y));

        pointer.DraggedCard = phantomCard;
        pointer.StartLerpAnimation(start, end, 1.5f, true, dragCurve);
    }

    #region IUnitSnappingTutorialStep implementations
    /// <summary>
    /// Stays at Vector2.zero until Execute assigns masonDeploySnapPoint, and later
    /// supportDeploySnapPoint.
    /// </summary>
    public Vector2 SnapPosition { get; private set; }
    #endregion
}
