/*
 * Runs the fourth gameplay tutorial as one coroutine, from the menus through to the end of a
 * scripted match. It first guides the player to press the startup battle button, and if deck
 * selection is open it first sends them back home. It then waits for the GameLauncher scene and
 * the GameStarted message. In the match it alternates character dialogue, flipping single cards
 * up, and animated pointer drags, and it blocks on tutorial messages by polling waitForMessage
 * until it becomes null. At every such wait a PlayerFailedToWin game over sets Result to
 * Incomplete and ends the step, and SnapPosition is switched before each guided deployment.
 */
using Tutorial;
using UnityEngine;
using Zeus.Messaging;
using Zeus.Simulation;
using System.Collections;
using Zeus.UI;
using Zeus;
using Zeus.Gameplay;
using UnityEngine.SceneManagement;
using System;
using UI.Screens;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System.Linq;

public class TutorialStepGameplay4 : GameplayTutorialStep, IUnitSnappingTutorialStep
{
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(TutorialStepGameplay4));

    /// <summary>
    /// Screen offset passed with the battle button to StartTapAnimation, so the menu pointer sits
    /// beside that button instead of at its pivot.
    /// </summary>
    protected readonly Vector3 DuelButtonOffset = new Vector3(-20, -0.08f);

    [Header("Unit Snapping")]
    [SerializeField]
    private Vector2 goblinsDeploySnapPoint = new Vector2 { x = 425, y = 380 };
    [SerializeField]
    private Vector2 warCannonSnapPoint = new Vector2 { x = 575, y = 380 };
    [SerializeField]
    private int BerserkCardId = 25;

    /// <summary>
    /// magicTowerIntro, canonTowerIntro, berserkerIntro and clearPathPrompt are resolved through
    /// LocalisationManager, while deploySwarm, deployBerserkerTip and castleVulnerableTip are
    /// handed to ShowPersistentText as they are.
    /// </summary>
    [Header("Prompts")]
    [SerializeField]
    private string magicTowerIntro;
    [SerializeField]
    private string deploySwarm;
    [SerializeField]
    private string canonTowerIntro;
    [SerializeField]
    private string berserkerIntro;
    [SerializeField]
    private string deployBerserkerTip;
    [SerializeField]
    private string clearPathPrompt;
    [SerializeField]
    private string castleVulnerableTip;
    
    [Header("Pointer Targeting")]
    [SerializeField]
    private AnimationCurve dragCurve;
    [SerializeField]
    private Vector2 deployMasonPosition;
    [SerializeField]
    private Vector2 deployBerserkerPosition;
    [SerializeField]
    private GameObject cardDraggedMarkerPrefab;

    /// <summary>
    /// Set to true only by the battle button listener in SetupStartup; PreGameplaySetup keeps
    /// looping until then.
    /// </summary>
    private bool finished;

    public override string StepName
    {
        get { return "Gameplay Tutorial Step 4"; }
    }

    /// <summary>
    /// Read through IUnitSnappingTutorialStep; the value in place when a card is dropped is the one
    /// in effect for that deployment.
    /// </summary>
    public Vector2 SnapPosition { get; private set; }

    public override IEnumerator Execute(Action earlyComplete)
    {
        // Starts as Completed and is downgraded to Incomplete only when a wait sees the player
        // lose.
        Result = TutorialController.StepResult.Completed;
        gameOverState = GameOverState.None;

        // Any pointer left over is destroyed and a new one made at frontend scale, so the menu
        // guidance always starts from a fresh pointer.
        TutorialPointer pointerInstance = FindObjectOfType<TutorialPointer>();
        if (pointerInstance != null) {
            Destroy(pointerInstance.gameObject);
            pointerInstance = null;
        }

        if (pointerInstance == null)
        {
            pointerInstance = Instantiate(pointerPrefab);
            pointerInstance.ScaleTo(TutorialPointer.CommonScales.Frontend);
        }
        
        yield return PreGameplaySetup(pointerInstance);

        // Order matters: the scene must be loaded before GameStarted is awaited, and both come
        // before the gameplay objects below are looked up.
        yield return PreGame4Setup();
        yield return Game4Setup();
        
        GameplayUI gameplayUI = FindObjectOfType<GameplayUI>();
        GameManager gameManager = FindObjectOfType<GameManager>();
        ClientState gameState = gameManager.State;
        
        // A separate pointer, parented under the gameplay UI, is used for the match; the menu
        // pointer is not reused.
        TutorialPointer pointer = CreatePointer(gameplayUI.transform, pointerPrefab);

        // worldPositionStays is false, so the tutorial UI keeps its local layout when it moves
        // under the gameplay canvas.
        TutorialController.Instance.tutorialGameplayUI.transform.SetParent(gameplayUI.transform, false);

        SetElixirMultipliers(gameManager);
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.SetupTutorial4DeckOrder);
        gameplayUI.BringInCardPanel();
        SetupFlippedCards();
        // Guards on the bottom three card buttons and the hero power stay on until the berserker
        // has been placed.
        gameplayUI.EnableBottom3CardButtonGuard();
        gameplayUI.EnableHeroPowerButtonGuard();

        string characterName = LocalisationManager.Instance.LookupString("new.tutorial.highcrest");
        string characterText = LocalisationManager.Instance.LookupString(magicTowerIntro);

        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.MagicTowerExplained));
        yield return new WaitForSeconds(1);
        yield return WaitForTap();
        
        // Sent before each guided deployment, here and again before the berserker.
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);
        
        SnapPosition = goblinsDeploySnapPoint;
        /**
         * Goblin Deploy
         */
        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GoblinSwarmPrompted));
        yield return new WaitForSeconds(1.2f);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(deploySwarm);

        // Flip up card 4 and wait
        var flippableCards = GetFlippableCards();
        // Index 3 is the fourth card, the same index passed as cardIndex to ShowAndAnimatePointer
        // below.
        flippableCards[3].SetTrigger("FlipUp");

        /**
         * Wait for card 4 to have been spawned
         */
        Action<int> cardPlayedEvent = null;
        // One-shot handler: it is declared null first so the lambda can unsubscribe itself, and
        // when a card goes back to the deck it re-enables the card guard.
        cardPlayedEvent = cardid => 
        {
            gameplayUI.EnableCardButtonGuard();
            gameplayUI.onReturnCardToDeck -= cardPlayedEvent;
        };
        gameplayUI.onReturnCardToDeck += cardPlayedEvent;
        yield return new WaitForSeconds(0.4f);

        ShowAndAnimatePointer(pointer, new Zeus.Simulation.GridVector(deployMasonPosition.x, deployMasonPosition.y), 3);
        waitForMessage = GameManager.TutorialMessage.CardPlayed.ToString();
        
        // Polls once per frame until CardPlayed clears waitForMessage; a loss during the wait
        // aborts the step.
        while(waitForMessage != null)
        {
            yield return null;
            if (gameOverState == GameOverState.PlayerFailedToWin)
            {
                Result = TutorialController.StepResult.Incomplete;
                yield break;
            }    
        }

        // Card buttons are locked and the panel hidden, so nothing else can be played while the
        // player waits for the first tower to fall.
        gameplayUI.EnableCardButtonGuard();
        gameplayUI.HideCardPanel();
        
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.GoblinSwarmDeployed));

        Destroy(pointer.gameObject);

        // The tutorial resumes only after the first TowerDestroyed message, whichever tower it is.
        waitForMessage = GameManager.TutorialMessage.TowerDestroyed.ToString();
        while(waitForMessage != null)
        {
            yield return null;
            if (gameOverState == GameOverState.PlayerFailedToWin)
            {
                Result = TutorialController.StepResult.Incomplete;
                yield break;
            }    
        }

        TutorialController.Instance.tutorialGameplayUI.HidePersistentText();
        yield return new WaitForSeconds(2f);

        TutorialController.SetCardToResumeGame(BerserkCardId);
        // The resume card is set before pausing, so the pause is tied to the berserker card.
        gameplayUI.ToggleGameplayPause();
     
        characterText = LocalisationManager.Instance.LookupString(canonTowerIntro);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName);
        yield return WaitForTap();

        characterText = LocalisationManager.Instance.LookupString(berserkerIntro);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.BerserkerPrompted));
        yield return WaitForTap();

        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
        yield return new WaitForSeconds(1.2f);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(deployBerserkerTip);

        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);

        SnapPosition = warCannonSnapPoint;

        gameplayUI.BringInCardPanel();
        SetupFlippedCards();
        yield return new WaitForSeconds(0.5f);
        SetupFlippedCards();

        flippableCards = GetFlippableCards();
        // The card guard is disabled here, unlike the first deployment, where only the one-shot
        // handler touched it.
        flippableCards[3].SetTrigger("FlipUp");
        gameplayUI.DisableCardButtonGuard();
        yield return new WaitForSeconds(0.4f);

        // A new pointer is needed because the first one was destroyed after the goblin deployment.
        pointer = CreatePointer(gameplayUI.transform, pointerPrefab);
        ShowAndAnimatePointer(pointer, new Zeus.Simulation.GridVector(deployBerserkerPosition.x, deployBerserkerPosition.y), 3);
        waitForMessage = GameManager.TutorialMessage.CardPlayed.ToString();

        while(waitForMessage != null)
        {
            yield return null;
            if (gameOverState == GameOverState.PlayerFailedToWin)
            {
                Result = TutorialController.StepResult.Incomplete;
                yield break;
            }    
        }

        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.BerserkerPlaced));

        Destroy(pointer.gameObject);

        // From here the guards are lifted and the timer shown, so play is free apart from prompts.
        gameplayUI.DisableBottom3CardButtonGuard();
        gameplayUI.DisableHeroPowerButtonGuard();
        gameplayUI.ShowTimer();

        /**
         * Deploy the rest of the cards 0, 1, and 2
         */
        flippableCards = GetFlippableCards();
        // Cards are flipped from index 2 down to 0, with 0.3 seconds between each.
        flippableCards[2].SetTrigger("FlipUp");
        yield return new WaitForSeconds(0.3f);
        flippableCards[1].SetTrigger("FlipUp");
        yield return new WaitForSeconds(0.3f);
        flippableCards[0].SetTrigger("FlipUp");

        /**
         * Wait for 1 towers to be destroyed
         */
        while(gameState.SpawnRules.IsBackBottomTowerAlive(Faction.Player2) && gameState.SpawnRules.IsBackTopTowerAlive(Faction.Player2))
        {
            waitForMessage = GameManager.TutorialMessage.TowerDestroyed.ToString();
            while(waitForMessage != null)
            {
                yield return null;
                if (gameOverState == GameOverState.PlayerFailedToWin)
                {
                    Result = TutorialController.StepResult.Incomplete;
                    yield break;
                }    
            }
        }
        
        /**
         * Prompt the player to clear the other king tower path
         */
        characterText = LocalisationManager.Instance.LookupString(clearPathPrompt);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName);
        // Uses tap-or-timeout because the match is live, so the dialogue cannot hold the player
        // indefinitely.
        yield return WaitForTapOrTimeout(3f);

        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
        yield return WaitForTapOrTimeout(1.5f);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(castleVulnerableTip);
        // The timed prompter keeps nudging the player until WaitForGameOver ends it.
        TutorialController.Instance.tutorialGameplayUI.StartTimedPrompter(cardDraggedMarkerPrefab, pointerPrefab, gameplayUI);
        yield return WaitForGameOver(TutorialController.Instance.tutorialGameplayUI);
    }

    /// <summary>
    /// Picks the cardIndex-th active TutorialPointerMarker, parks the pointer there, and attaches a
    /// hidden dragged-card copy under that marker. It then starts a 1.5 second lerp to the world
    /// position of the grid target using dragCurve.
    /// </summary>
    private void ShowAndAnimatePointer(TutorialPointer pointer, Zeus.Simulation.GridVector targetPosition, int cardIndex)
    {
        pointer.gameObject.SetActive(true);
        // Inactive markers are filtered out first, so cardIndex counts only active ones.
        TutorialPointerMarker[] markers = FindObjectsOfType<TutorialPointerMarker>().Where(i => i.gameObject.activeSelf).ToArray();
        TutorialPointerMarker marker = markers[cardIndex];
        pointer.SetToMarker(marker);
        Vector3 startingPosition = marker.transform.position;
        Vector3 endingPosition = MapHelper.GridToWorldPosition(targetPosition);

        GameObject cardDragged = Instantiate(cardDraggedMarkerPrefab, marker.transform.position, Quaternion.identity, marker.transform);
        cardDragged.transform.localScale = Vector3.one;
        cardDragged.SetActive(false);
        pointer.DraggedCard = cardDragged;
        
        pointer.StartLerpAnimation(startingPosition, endingPosition, 1.5f, true, dragCurve);
        pointer.State = TutorialPointer.States.UpLeft;
    }

    /// <summary>
    /// Waits for any game over state, stops the prompter, shows the bot name, and then marks the
    /// result or reports the win.
    /// </summary>
    private IEnumerator WaitForGameOver(GameplayTutorialUI tutorialGameplayUI)
    {
        while (gameOverState == GameOverState.None)
        {
            yield return null;
        }
        tutorialGameplayUI.EndTimedPrompter();
        
        yield return ShowBotNameOnGameOver();

        if (gameOverState == GameOverState.PlayerFailedToWin)
        {
            Result = TutorialController.StepResult.Incomplete;
        }
        else
        {
            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game4Won));
            // Cleared only on a win.
            TutorialProgressController.PlayedAnimation = false;

            yield return null;
        }
    }

    /// <summary>
    /// Polls each frame until a UIManager exists. Menu guidance runs only when the current screen
    /// is NewStartupUI. Otherwise the pointer is just reset to no state.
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

            // Checked once per end of frame; entering DeckSelectionUI before battle is pressed
            // runs SetupDeck, which ends by setting up the startup screen again.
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

    private IEnumerator SetupDeck(UIManager uiManager)
    {
        // Tracks whether a popup hid the pointer, so the home tap animation restarts only when
        // that popup closes, not every frame.
        bool popup = false;

        TutorialPointer pointerInstance = FindObjectOfType<TutorialPointer>();
        if (pointerInstance == null)
        {
            pointerInstance = Instantiate(pointerPrefab);
            pointerInstance.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        }

        
        pointerInstance.State = TutorialPointer.States.None;
        yield return new WaitForSeconds(0.2f);

        // The pointer taps the navbar's Home child to lead the player back to the startup screen.
        Transform homeButton = FindObjectOfType<NavbarController>().transform.Find("Home");
        pointerInstance.StartTapAnimation(homeButton, TutorialPointer.States.UpRight);

        yield return null;

        //Wait for the player to return to the splash screen
        while (uiManager.currentScreen != "NewStartupUI")
        {
            //If there is stale data, show an alert about it and disable the tap prompt
            if (!popup && PopupManager.Instance.CurrentPopup != null)
            {
                popup = true;
                pointerInstance.State = TutorialPointer.States.None;
            }
            //If the player follows the process, show the ui prompt
            else if (popup && PopupManager.Instance.CurrentPopup == null)
            {
                popup = false;
                pointerInstance.StartTapAnimation(homeButton, TutorialPointer.States.UpRight);
            }

            yield return null;
        }

        yield return SetupStartup(pointerInstance);
    }


    /// <summary>
    /// Locks the battle button for one second, attaches a self-removing click listener, and then
    /// points at the button and unlocks it.
    /// </summary>
    private IEnumerator SetupStartup(TutorialPointer pointerInstance)
    {
        pointerInstance.State = TutorialPointer.States.None;
        StartupUI startupUI = FindObjectOfType<StartupUI>();

        Button button = startupUI.BattleButton;
        
        button.interactable = false;
        yield return new WaitForSeconds(1f);

        UnityAction onBattleClicked = null;
        // The listener removes itself, sets finished for PreGameplaySetup, and locks the button
        // again, so a second press is not counted.
        onBattleClicked = () =>
        {
            button.onClick.RemoveListener(onBattleClicked);
            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game4BattlePressed));
            finished = true;
            button.interactable = false;
        };
        button.onClick.AddListener(onBattleClicked);

        // A pointer created here is given 0.1 scale after a 0.1 second delay.
        if (pointerInstance == null)
        {
            pointerInstance = Instantiate(pointerPrefab);
            yield return new WaitForSeconds(0.1f);
            pointerInstance.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
        }
        
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game4BattlePrompted));
        pointerInstance.StartTapAnimation(button.transform, TutorialPointer.States.UpRight, DuelButtonOffset);
        button.interactable = true;
    }

    /// <summary>
    /// Resets gameOverState and blocks until the GameStarted message clears waitForMessage, then
    /// allows two seconds before the match script continues.
    /// </summary>
    private IEnumerator Game4Setup()
    {
        gameOverState = GameOverState.None;
        waitForMessage = GameManager.TutorialMessage.GameStarted.ToString();

        while (waitForMessage != null)
        {
            yield return null;
        }

        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game4BattleStarted));
        yield return new WaitForSeconds(2f);
    }

    private IEnumerator PreGame4Setup()
    {
        // Polls every 0.1 seconds until the GameLauncher scene reports loaded, then shows the bot
        // name.
        while (!SceneManager.GetSceneByName("GameLauncher").isLoaded)
        {
            yield return new WaitForSeconds(0.1f);
        }

        yield return ShowBotNameOnGameStart();
    }
}
