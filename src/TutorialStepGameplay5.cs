/*
 * Drives the fifth gameplay tutorial match as a single coroutine. It starts at the startup
 * screen's battle button, leading the player back from deck selection if they go there, and
 * follows them into the match. There it runs a scripted sequence of character dialogues, pointer
 * drag hints and card reveals. Each deployment phase animates a drag from a card marker to a grid
 * position, sets SnapPosition for the IUnitSnappingTutorialStep interface, and blocks until the
 * inherited waitForMessage field is cleared by the matching message. The step ends when
 * gameOverState leaves None, and it reports Incomplete if the player failed to win.
 */
using DG.Tweening;
using log4net;
using System.Collections;
using System.Collections.Generic;
using Tutorial;
using UI.Screens;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus;
using Zeus.Gameplay;
using Zeus.Simulation;
using Zeus.UI;
using System.Linq;
using static DialogueContainer;

public class TutorialStepGameplay5 : GameplayTutorialStep, IUnitSnappingTutorialStep
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(TutorialStepGameplay5));

    public const string _StepName = "Gameplay Tutorial Step 5";
    /// <summary>
    /// Set true by the battle button listener in SetupStartup; PreGameplaySetup clears it first and
    /// loops until it becomes true.
    /// </summary>
    private bool finished = false;

    /// <summary>
    /// ogreIntro, ogreOnlyTowersPrompt, backupOgrePrompt, placementPrompt and placementPrompt2 are
    /// looked up through LocalisationManager before display, while the tip fields are passed
    /// unchanged to ShowPersistentText.
    /// </summary>
    [Header("Prompts")]
    [SerializeField] string ogreIntro;
    [SerializeField] string releaseOgreTip;
    [SerializeField] string ogreOnlyTowersPrompt;
    [SerializeField] string backupOgrePrompt;
    [SerializeField] string deployArcherTip;
    [SerializeField] string placementPrompt;
    [SerializeField] string placementPrompt2;
    [SerializeField] string deployBomberTip;
    [SerializeField] string destroyCastleTip;

    [Header("Unit Snapping")]
    [SerializeField] Vector2 ogreBruteSnapPoint = new Vector2(425, 380);
    [SerializeField] Vector2 rangerSnapPoint = new Vector2(400, 380);
    [SerializeField] Vector2 goblinBomberSnapPoint = new Vector2(425, 380);
    [SerializeField] int GoblinBomberCardId = 23;   // Card ID for a bomber
    /// <summary>
    /// Passed to SetCardToResumeGame before the pause that precedes the archer deployment;
    /// GoblinBomberCardId plays the same role before the bomber.
    /// </summary>
    [SerializeField] int RangersCardId = 28;
    /// <summary>
    /// Exposed through IUnitSnappingTutorialStep; each assignment in Execute follows a
    /// ForceSpawnPoint tutorial message to the game manager.
    /// </summary>
    public Vector2 SnapPosition { get; private set; }

    /// <summary>
    /// The deploy positions are grid coordinates that ShowAndAnimatePointer converts to world space
    /// as the drag end point; dragCurve shapes the drag, and the marker prefab is shown as the card
    /// being dragged.
    /// </summary>
    [Header("Pointer Targeting")]
    [SerializeField] AnimationCurve dragCurve;
    [SerializeField] Vector2 deployOgrePosition;
    [SerializeField] Vector2 deployArcherPosition;
    [SerializeField] Vector2 deployBomberPosition;
    [SerializeField] GameObject cardDraggedMarkerPrefab;

    /// <summary>
    /// Offset applied when the pointer taps the startup battle button.
    /// </summary>
    protected readonly Vector3 DuelButtonOffset = new Vector3(-20f, -0.08f);

    public override string StepName
    {
        get { return _StepName; }
    }

    public override IEnumerator Execute(System.Action earlyComplete)
    {
        // Initial Setup
        Result = TutorialController.StepResult.Completed;
        // Result starts as Completed and is only changed to Incomplete in WaitForGameOver;
        // gameOverState is reset so an earlier match's outcome cannot end this step.
        gameOverState = GameOverState.None;
        var pointerInstance = FindObjectOfType<TutorialPointer>();
        Destroy(pointerInstance);
        pointerInstance = null;
        if (pointerInstance == null)
        {
            pointerInstance = Instantiate(pointerPrefab);
            pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
        }
        // Order matters: the startup flow must finish before waiting for the GameLauncher scene,
        // and Game5Setup waits for GameStarted before any gameplay UI is looked up below.
        yield return PreGameplaySetup(pointerInstance);
        yield return PreGame5Setup();
        yield return Game5Setup();

        // Variable management
        var gameplayUI = FindObjectOfType<Zeus.UI.GameplayUI>();
        // A separate pointer parented under the gameplay UI; it is destroyed after each deployment
        // and created again for the next one.
        var pointer = CreatePointer(gameplayUI.transform, pointerPrefab);

        // Extra child placement
        TutorialController.Instance.tutorialGameplayUI.transform.SetParent(gameplayUI.transform, false);

        var gameManager = FindObjectOfType<GameManager>();
        SetElixirMultipliers(gameManager);

        gameManager.SendTutorialMessage(GameManager.TutorialMessage.SetupTutorial5DeckOrder);

        gameplayUI.BringInCardPanel();
        SetupFlippedCards();

        // All three guards block input at the start; the card guard is lifted only around each
        // expected deployment, the bottom-three guard after the bomber, and the hero power guard
        // near the end.
        gameplayUI.EnableBottom3CardButtonGuard();
        gameplayUI.EnableHeroPowerButtonGuard();
        gameplayUI.EnableCardButtonGuard();

        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);
        SnapPosition = ogreBruteSnapPoint;
        var characterName = LocalisationManager.Instance.LookupString("new.tutorial.highcrest");
        var characterText = LocalisationManager.Instance.LookupString(ogreIntro);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(
            characterText, characterName,
            true, DialogueType.EnterFromRight, true, true);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.OgreExplanation), null);

        // Waits for a tap to dismiss the intro, then gives the outro 1.2 seconds before the card
        // guard is lifted.
        yield return WaitForTap();
        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
        yield return new WaitForSeconds(1.2f);

        // To deploy ogre
        gameplayUI.DisableCardButtonGuard();
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(releaseOgreTip, false);
        var flippableCards = GetFlippableCards();
        // Index 3 is the fourth flippable card, the ogre; the other cards stay face down.
        flippableCards[3].SetTrigger("FlipUp");
        // Declared before it is assigned so the lambda can unsubscribe itself: the first time a
        // card returns to the deck it re-enables the card guard and then detaches.
        System.Action<int> cardPlayedEvent = null;
        cardPlayedEvent = (int cardid) =>
        {
            gameplayUI.EnableCardButtonGuard();
            gameplayUI.onReturnCardToDeck -= cardPlayedEvent;
        };
        gameplayUI.onReturnCardToDeck += cardPlayedEvent;

        // Wait for card UI animations to play
        yield return new WaitForSeconds(0.4f);
        // A cardIndex of 3 picks the fourth active pointer marker as the drag origin.
        ShowAndAnimatePointer(pointer, new GridVector(deployOgrePosition.x, deployOgrePosition.y), 3);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.OgreDeployPrompt), null);

        // Step 1 - Deploy the ogre (4th card on the left)
        waitForMessage = "CardPlayed";
        // Polls each frame until waitForMessage is set back to null when the awaited message is
        // received.
        while (waitForMessage != null) { yield return null; }
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.OgreDeployed), null);
        Destroy(pointer.gameObject);
        yield return new WaitForSeconds(0.5f);

        // Setup for dynamic snap point
        Tutorial.TutorialController.SetCardToResumeGame(RangersCardId);
        // Registers the rangers card with the controller and moves SnapPosition to rangerSnapPoint
        // before toggling the pause for the dialogue.
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);
        SnapPosition = rangerSnapPoint;
        gameplayUI.ToggleGameplayPause();

        // End of step 1 - explain the ogre strategy, then ask for archers as backup
        pointer = CreatePointer(gameplayUI.transform, pointerPrefab);
        characterText = LocalisationManager.Instance.LookupString(ogreOnlyTowersPrompt);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(
            characterText, characterName,
            true, DialogueType.EnterFromRight, true, true);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.OgreStrategyExplained), null);

        // Each prompt stays up for at least 0.6 seconds before a tap is awaited.
        yield return new WaitForSeconds(0.6f);
        yield return WaitForTap();
        characterText = LocalisationManager.Instance.LookupString(backupOgrePrompt);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(
            characterText, characterName,
            true, DialogueType.EnterFromRight, true, true);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.ArcherDeployPrompt), null);

        yield return new WaitForSeconds(0.6f);
        yield return WaitForTap();
        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);

        // Deploy archer
        yield return new WaitForSeconds(0.4f);
        // The handler removed itself after the ogre, so it is subscribed again to restore the card
        // guard once the archer card returns.
        gameplayUI.onReturnCardToDeck += cardPlayedEvent;
        gameplayUI.DisableCardButtonGuard();
        ShowAndAnimatePointer(pointer, new GridVector(deployArcherPosition.x, deployArcherPosition.y), 3);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(deployArcherTip, false);
        waitForMessage = "CardPlayed";
        while (waitForMessage != null) { yield return null; }
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.ArcherDeployed), null);
        Destroy(pointer.gameObject);

        // Hide the card panel while goblins charge
        gameplayUI.HideCardPanel();
        // SpawnGoblins starts the goblin charge; the step then waits for a TowerDestroyed message
        // before the placement lesson.
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.SpawnGoblins);
        yield return new WaitForSeconds(3f); //no busy lock, add some wait to avoid showPersistent message - which triggers busy lock
        TutorialController.Instance.tutorialGameplayUI.HidePersistentText();
        waitForMessage = "TowerDestroyed";
        while (waitForMessage != null) { yield return null; }

        // Show prompt for troop placement
        characterText = LocalisationManager.Instance.LookupString(placementPrompt);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(
            characterText, characterName,
            true, DialogueType.EnterFromRight, true, true);

        // New troop Deployment
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.KillOwnTroops);
        yield return new WaitForSeconds(0.5f);  // no busylock from code, add some wait to avoid showPersistent from code - which triggers busy lock

        // Same pattern as the rangers: the bomber card id is registered, then the pause is toggled
        // while the two placement prompts are read.
        Tutorial.TutorialController.SetCardToResumeGame(GoblinBomberCardId);

        gameplayUI.ToggleGameplayPause();
        yield return WaitForTap();
        characterText = LocalisationManager.Instance.LookupString(placementPrompt2);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(
            characterText, characterName,
            true, DialogueType.EnterFromRight, true, true);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.TroopPlacementExplained), null);

        yield return new WaitForSeconds(0.5f);
        yield return WaitForTap();
        // SnapPosition moves to the bomber point after ForceSpawnPoint, and SpawnGoblins2 is sent
        // before the hand is revealed.
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);
        SnapPosition = goblinBomberSnapPoint;
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.SpawnGoblins2);
        yield return new WaitForSeconds(1f); // no busylock from code, add some wait to avoid ShowChacterText from code - which triggers busy lock
        
        // Fade out and reveal the hand
        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);

        // Delay the card selection
        gameplayUI.RevealHand();
        yield return new WaitForSeconds(1f);
        gameplayUI.DisableCardButtonGuard();
        // The cards are set face down again and the list is re-read before only the fourth card,
        // the bomber, is flipped up.
        SetupFlippedCards();
        flippableCards = GetFlippableCards();
        flippableCards[3].SetTrigger("FlipUp");

        yield return new WaitForSeconds(0.4f);
        // A new pointer is needed because the archer pointer was destroyed.
        pointer = CreatePointer(gameplayUI.transform, pointerPrefab);
        ShowAndAnimatePointer(pointer, new GridVector(deployBomberPosition.x, deployBomberPosition.y), 3);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(deployBomberTip, false);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GoblinBomberDeployPrompt), null);

        // Waiting for the user to deploy the bomber
        waitForMessage = "CardPlayed";
        while (waitForMessage != null) { yield return null; }
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GoblinBomberDeployed), null);
        Destroy(pointer.gameObject);
        TutorialController.Instance.tutorialGameplayUI.HidePersistentText();

        // Reveal the CardPanel
        gameplayUI.DisableBottom3CardButtonGuard();
        flippableCards = GetFlippableCards();
        // Flips the remaining three cards from right to left, 0.3 seconds apart.
        flippableCards[2].SetTrigger("FlipUp");
        yield return new WaitForSeconds(0.3f);
        flippableCards[1].SetTrigger("FlipUp");
        yield return new WaitForSeconds(0.3f);
        flippableCards[0].SetTrigger("FlipUp");

        // The hero power appears 5 seconds after the last card flips, and the castle tip 3 seconds
        // after that.
        yield return new WaitForSeconds(5f);
        gameplayUI.ShowHeroPower();
        gameplayUI.DisableHeroPowerButtonGuard();

        yield return new WaitForSeconds(3f);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(destroyCastleTip, false);
        
        // Wait for the game to end
        yield return WaitForGameOver(TutorialController.Instance.tutorialGameplayUI);
    }

    /// <summary>
    /// Blocks until gameOverState leaves None, stops the timed prompter and shows the bot name; a
    /// PlayerFailedToWin result marks the step Incomplete, while any other outcome sends the
    /// Game5Won event and clears PlayedAnimation.
    /// </summary>
    private IEnumerator WaitForGameOver(GameplayTutorialUI tutorialGameplayUI)
    {
        while (gameOverState == GameOverState.None) { yield return null; }
        tutorialGameplayUI.EndTimedPrompter();

        yield return ShowBotNameOnGameOver();

        if (gameOverState == GameOverState.PlayerFailedToWin)
        {
            Result = TutorialController.StepResult.Incomplete;
        }
        else
        {
            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game5Won), null);
            TutorialProgressController.PlayedAnimation = false;
            yield return null;
        }
    }

    /// <summary>
    /// Polls every frame until a UIManager exists. From the startup screen it prompts the battle
    /// button, then loops until the battle click sets finished, running SetupDeck whenever the
    /// player lands on deck selection; from any other screen it goes straight to hiding the
    /// pointer.
    /// </summary>
    public IEnumerator PreGameplaySetup(TutorialPointer pointerInstance)
    {
        finished = false;
        UIManager uiManager = null;
        while (uiManager == null)
        {
            uiManager = FindObjectOfType<UIManager>();
            yield return null;
        }

        if (uiManager.currentScreen == "NewStartupUI")
        {
            yield return SetupStartup(pointerInstance);
            while (!finished)
            {
                if (uiManager.currentScreen == "DeckSelectionUI")
                {
                    yield return SetupDeck(uiManager);
                }
                yield return new WaitForEndOfFrame();
            }
        }

        pointerInstance.State = TutorialPointer.States.None;
    }

    /// <summary>
    /// Points at the navbar Home button until the startup screen returns, then prompts the battle
    /// button again. The pointer hides while a popup is open and restarts its tap when the popup
    /// closes; the popup flag makes each change happen only once.
    /// </summary>
    private IEnumerator SetupDeck(UIManager uiManager)
    {
        var popup = false;
        var pointerInstance = FindObjectOfType<TutorialPointer>();
        if (pointerInstance == null)
        {
            pointerInstance = Instantiate(pointerPrefab);
            pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
        }
        pointerInstance.State = TutorialPointer.States.None;

        yield return new WaitForSeconds(0.2f);

        var homeButton = FindObjectOfType<NavbarController>().transform.Find("Home");
        pointerInstance.StartTapAnimation(homeButton, TutorialPointer.States.UpRight, default(Vector3));

        yield return null;

        while (uiManager.currentScreen != "NewStartupUI")
        {
            if (!popup && PopupManager.Instance.CurrentPopup != null)
            {
                popup = true;
                pointerInstance.State = TutorialPointer.States.None;
            }
            else if (popup && PopupManager.Instance.CurrentPopup == null)
            {
                popup = false;
                pointerInstance.StartTapAnimation(homeButton, TutorialPointer.States.UpRight, default(Vector3));
            }

            yield return null;
        }

        yield return SetupStartup(pointerInstance);
    }

    /// <summary>
    /// The button stays disabled during the 1 second delay and is enabled only after the listener
    /// is attached, so no click can land without setting finished. The listener removes itself,
    /// sends the pressed event and disables the button again.
    /// </summary>
    private IEnumerator SetupStartup(TutorialPointer pointerInstance)
    {
        pointerInstance.State = TutorialPointer.States.None;
        var button = FindObjectOfType<StartupUI>().BattleButton;
        button.interactable = false;

        yield return new WaitForSeconds(1f);
        UnityEngine.Events.UnityAction onBattleClicked = null;
        onBattleClicked = () =>
        {
            button.onClick.RemoveListener(onBattleClicked);
            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game5BattlePressed), null);
            finished = true;
            button.interactable = false;
        };
        button.onClick.AddListener(onBattleClicked);

        // When no pointer was passed in, a new one is created and scaled to 0.1 after a short
        // wait.
        if (pointerInstance == null)
        {
            pointerInstance = Instantiate(pointerPrefab);
            yield return new WaitForSeconds(0.1f);
            pointerInstance.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        }

        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game5BattlePrompted), null);
        pointerInstance.StartTapAnimation(button.transform, TutorialPointer.States.UpRight, DuelButtonOffset);
        button.interactable = true;
    }

    /// <summary>
    /// Resets gameOverState and waits for the GameStarted message, then adds a 2 second pause
    /// before the caller continues.
    /// </summary>
    private IEnumerator Game5Setup()
    {
        gameOverState = GameOverState.None;
        waitForMessage = "GameStarted";
        while (waitForMessage != null) { yield return null; }        
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game5BattleStarted), null);
        yield return new WaitForSeconds(2f);
    }

    /// <summary>
    /// Polls every 0.1 seconds until the GameLauncher scene reports loaded, then shows the bot
    /// name.
    /// </summary>
    private IEnumerator PreGame5Setup()
    {
        while (!SceneManager.GetSceneByName("GameLauncher").isLoaded)
        {
            yield return new WaitForSeconds(0.1f);
        }
        yield return ShowBotNameOnGameStart();
    }

    /// <summary>
    /// Only active markers are kept, so cardIndex counts visible markers; with 3 the fourth is
    /// used. The pointer is attached to that marker and a hidden dragged-card marker is parented
    /// under it. The pointer then lerps over 1.5 seconds from the marker to the grid target's world
    /// position along dragCurve.
    /// </summary>
    void ShowAndAnimatePointer(TutorialPointer pointer, GridVector targetPosition, int cardIndex)
    {
        pointer.gameObject.SetActive(true);
        var allMarkers = FindObjectsOfType<TutorialPointerMarker>().
            Where((i) => { return i.gameObject.activeSelf; }).ToArray();
        var movableMarker = allMarkers[cardIndex];
        pointer.SetToMarker(movableMarker);
        var startPos = movableMarker.transform.position;
        var endPos = MapHelper.GridToWorldPosition(targetPosition, false);
        var draggedCardMarkerInstance = Instantiate<GameObject>(cardDraggedMarkerPrefab,
            movableMarker.transform.position, Quaternion.identity, movableMarker.transform);
        draggedCardMarkerInstance.transform.localScale = Vector3.one;
        draggedCardMarkerInstance.SetActive(false);
        pointer.DraggedCard = draggedCardMarkerInstance;
        pointer.StartLerpAnimation(startPos, endPos, 1.5f, true, dragCurve);
        pointer.State = TutorialPointer.States.UpLeft;
    }
}
