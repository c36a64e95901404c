using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zeus;
using Zeus.Simulation;
using Zeus.Messaging;
using GridVector = Zeus.Simulation.GridVector;
using UnityEngine.UI;
using Tutorial;
using Zeus.Gameplay;
using Zeus.UI;

public class TutorialStepGameplay1 : GameplayTutorialStep, IBotInjectorStep, IUnitSnappingTutorialStep
{
    /// <summary>
    /// The text that appears as the welcome message at the start of the first game
    /// </summary>
    public string step1Text;

    /// <summary>
    /// The text that introduces the star objective
    /// </summary>
    public string step2Text;

    public GameObject cardDraggedMarkerPrefab;

    [Header("Highlight Parameters")]
    public AnimationCurve pulseFlashCurve;

    public Color pulseFlashColour;

    /// <summary>
    /// The amount of time that the hero tower flashes for (in seconds)
    /// </summary>
    [Tooltip("The amount of time that the hero tower flashes for (in seconds)")]
    [SerializeField] private float heroTowerFlash = 5.0f;

    [Header("Messages")]
    public string promptDeployTroop;
    public string promptDeployAndDestroy;
    public string promptGetCastleExposed;
    public string promptDeployWarCannon;
    public string promptCustleVulnerable;
    public string promptDestroyCastle;


    [Header("Pointer Targeting")]
    [SerializeField] private AnimationCurve dragCurve;
    [SerializeField] private Vector2 firstTargetSimulationPosition;
    [SerializeField] private Vector2 secondTargetSimulationPosition;

    public float flashEndDelay = 2f;
    private List<SimTowerView> flashingTowers = new List<SimTowerView>();

    [Header("Unit Snapping")]
    [SerializeField] private Vector2 firstUnitSnapPoint = new Vector2(425f, 380f);
    [SerializeField] private Vector2 warCannonSnapPoint = new Vector2(575f, 380f);

    [Header("Timing controls")]
    [SerializeField] private float initialWaitSeconds = 1f;
    [SerializeField] private float postWelcomeWaitSeconds = 1f;
    [SerializeField] private float highlightToHandRevealTimeSeconds = 1f;

    public TutorialStepGameplay1()
    {
        StateFlags = TutorialController.StateFlags.PreventFrontendLoad | TutorialController.StateFlags.HideGameUI | TutorialController.StateFlags.HideTimer | TutorialController.StateFlags.HideHand | TutorialController.StateFlags.HideHeroAbility | TutorialController.StateFlags.NoTimeLimit | TutorialController.StateFlags.BotBattle1;
    }

    public override string StepName { get { return "Gameplay Tutorial Step 1"; } }

    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(TutorialStepGameplay1));

    [Header("Bot Injection")]
    [SerializeField] private string CardToInject = "creepWarWagon_4";
    /// <summary>
    /// Card handed back when play resumes after the first tower falls.
    /// </summary>
    [SerializeField] private int WarWagonCardId = 85;
    /// <summary>
    /// One-indexed, so 4 means the fourth card.
    /// </summary>
    [Tooltip("Position is one-indexed, the 4th card is actually the 4th card.")]
    [SerializeField] private int PositionToInject = 4;

    /// <inheritdoc />
    public string GetInjectedCard { get { return CardToInject; } }

    /// <inheritdoc />
    public int GetCardPosition { get { return PositionToInject; } }

    /// <inheritdoc />
    public Vector2 SnapPosition { get; private set; }

    /// <inheritdoc />
    public override IEnumerator Execute(System.Action earlyComplete)
    {
        // Stays Completed unless the game ends with PlayerFailedToWin.
        Result = TutorialController.StepResult.Completed;
        // Reset so the final wait depends only on this run's game-over.
        gameOverState = GameOverState.None;

        // First, wait for the game to be ready
        waitForMessage = "GameStarted";
        // Polls once per frame until waitForMessage is set back to null.
        while (waitForMessage != null)
        {
            yield return null;
        }

        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game1Started));

        GameplayUI gameplayUI = FindObjectOfType<GameplayUI>();
        // false keeps the tutorial UI's local layout under its new parent.
        TutorialController.Instance.tutorialGameplayUI.transform.SetParent(gameplayUI.transform, false);

        GameManager gameManager = FindObjectOfType<GameManager>();
        // Removed only once the step reaches its end.
        gameManager.onTowerDestroyed += TutorialController.Instance.tutorialGameplayUI.DisableMarker;
        var gameState = gameManager.State;

        TutorialPointer pointer = CreatePointer(gameplayUI.transform, pointerPrefab);
        // The list is a field, so views left over from an earlier run are dropped.
        flashingTowers.Clear();

        // Set to slow elixir mode for the tutorial
        SetElixirMultipliers(gameManager);

        yield return new WaitForSeconds(initialWaitSeconds);

        // Show squire and welcome prompt wait to continue
        string characterName = LocalisationManager.Instance.LookupString("new.tutorial.highcrest");
        string characterText = LocalisationManager.Instance.LookupString(step1Text);

        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, inDialogueShape: false, inDialogueType: DialogueContainer.DialogueType.EnterFromLeft);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.HighcrestIntroShown));
        yield return new WaitForSeconds(0.5f); // Delay the underline movement so that it occurs once the highcrest sprite starts to appear
        // Highlight objective
        HighlightObjectives(gameState);

        // Wait for tap
        yield return WaitForTap();

        // Return focus on to the game
        HideGameObjectives(gameState);
        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
        yield return new WaitForSeconds(highlightToHandRevealTimeSeconds);
        // Guards go up before the hand is revealed so no card can be played during the deal
        // animation.
        gameplayUI.EnableCardButtonGuard();
        gameplayUI.EnableBottom3CardButtonGuard();
        // Uncover hand
        gameplayUI.RevealHand();
        //Set the cards to be flippable
        var flippableCards = SetupFlippedCards();

        // Wait for card deal out animation
        yield return new WaitForSeconds(2.6f);

        // Play the right card first
        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);
        // Set straight after ForceSpawnPoint so snapping uses the first troop's point.
        SnapPosition = firstUnitSnapPoint;

        gameplayUI.DisableCardButtonGuard();

        // Draw circle from right card to a spawn grid point in front of a troop
        pointer.transform.localScale = new Vector3(1, 1, 1);

        // Card index 3 picks from FindObjectsOfType, so which card is used depends on the order
        // that call returns.
        ShowAndAnimatePointer(pointer, new GridVector(firstTargetSimulationPosition.x, firstTargetSimulationPosition.y), 3);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.FirstCardPlayPrompted));

        // Prompt with persistent line (wait for player to drop card)
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptDeployTroop);

        // Wait for player to drop the card
        waitForMessage = "CardPlayed";
        while (waitForMessage != null)
        {
            yield return null;
        }

        // Stop prompting, remove pointer
        TutorialController.Instance.tutorialGameplayUI.HidePersistentText();
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.FirstCardPlayed));
        Destroy(pointer.gameObject);

        // Flip the next cards up
        flippableCards[2].SetTrigger("FlipUp");
        yield return new WaitForSeconds(0.1f);
        flippableCards[1].SetTrigger("FlipUp");
        yield return new WaitForSeconds(0.3f);
        // Swaps guards so only the newly flipped cards can be played.
        gameplayUI.EnableBottom1CardButtonGuard();
        gameplayUI.DisableBottom3CardButtonGuard();
        yield return new WaitForSeconds(0.5f);

        // Prompt with persistent line (wait for player to destroy a tower)
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptDeployAndDestroy);

        // Wait for tutorial tower to be destroyed
        waitForMessage = "TowerDestroyed";
        while (waitForMessage != null)
        {
            yield return null;
        }

        TutorialController.Instance.tutorialGameplayUI.HidePersistentText();

        // Set to normal elixir mode for rest of the tutorial
        yield return new WaitForSeconds(0.5f);
        // Explicit multipliers for this phase; the parameterless calls before and after use the
        // method's defaults.
        SetElixirMultipliers(gameManager, 100f,1f);
        yield return new WaitForSeconds(0.5f);

        //set card to be given to player when the game resumes
        TutorialController.SetCardToResumeGame(WarWagonCardId);

        // Come out of pause
        gameplayUI.ToggleGameplayPause();

        characterText = LocalisationManager.Instance.LookupString(promptGetCastleExposed);
        //Reveal castle (wait for user taps)
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, inDialogueShape: false, inDialogueType: DialogueContainer.DialogueType.EnterFromLeft);
        yield return new WaitForSeconds(0.5f); // Delay the underline movement so that it occurs once the highcrest sprite starts to appear
        yield return WaitForTap();
        yield return new WaitForSeconds(0.5f);
        gameplayUI.EnableCardButtonGuard();

        //Inform the player they need a tower arsenal
        characterText = LocalisationManager.Instance.LookupString(step2Text);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(characterText, characterName, inDialogueShape: false, inDialogueType: DialogueContainer.DialogueType.EnterFromLeft);
        yield return new WaitForSeconds(0.5f); // Delay the underline movement so that it occurs once the highcrest sprite starts to appear
        yield return WaitForTap();
        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);
        yield return new WaitForSeconds(1.2f);

        gameManager.SendTutorialMessage(GameManager.TutorialMessage.ForceSpawnPoint);
        // The second forced spawn snaps to the war cannon point instead of the first troop's.
        SnapPosition = warCannonSnapPoint;

        // Flip up the last card
        flippableCards[0].SetTrigger("FlipUp");
        // Now only the last flipped card can be played; the top three are guarded.
        gameplayUI.DisableBottom1CardsButtonGuard();
        gameplayUI.EnableTop3CardButtonGuard();

        //point to the optimal spawn
        //restart the pointer
        pointer = CreatePointer(gameplayUI.transform, pointerPrefab);
        pointer.transform.localScale = new Vector3(1, 1, 1);

        //find a free spot behind the castle
        var plots = gameState.EnemyPlots;
        GridVector spawnspot = new GridVector(secondTargetSimulationPosition.x, secondTargetSimulationPosition.y);
        foreach (var plot in plots)
        {
            var tower = gameState.Towers.Find(towerLite => (towerLite.IdOfPlot == plot.Id));
            if (tower == null)
            {
                spawnspot = plot.GetPosition();
                // Moves the target 100 grid units along x, e.g. a plot at x 600 gives 500.
                spawnspot.x -= 100; //this is so we aren't painting on the castle for the first card played
                break;
            }
        }
        // Card index 0 here, again an index into FindObjectsOfType results.
        ShowAndAnimatePointer(pointer, spawnspot,0);


        // Play second card
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptDeployWarCannon);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.DeployWarCannonShown));
        gameplayUI.DisableCardButtonGuard();
        // Wait for player to drop the card
        waitForMessage = "CardPlayed";
        while (waitForMessage != null)
        {
            yield return null;
        }
        TutorialController.Instance.tutorialGameplayUI.HidePersistentText();

        // Set the elixir multipliers back to their defaults
        SetElixirMultipliers(gameManager);
        MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.DeployedWarCannon));
        gameplayUI.DisableTop3CardButtonGuard();

        Destroy(pointer.gameObject);

        // Wait-ish for the creep to walk out
        yield return new WaitForSeconds(1.2f);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptDestroyCastle);

        // Now wait for one of the enemy's back towers to fall
        while (gameState.SpawnRules.IsBackBottomTowerAlive(Faction.Player2) && gameState.SpawnRules.IsBackTopTowerAlive(Faction.Player2))
        {
            waitForMessage = "TowerDestroyed";
            while (waitForMessage != null)
            {
                yield return null;
            }
        }

        // Tap to continue
        string castleText = LocalisationManager.Instance.LookupString(promptCustleVulnerable);
        TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(castleText, characterName, inDialogueShape: false, inDialogueType: DialogueContainer.DialogueType.EnterFromLeft);
        // Continues after a tap or after 3 seconds, whichever comes first.
        yield return WaitForTapOrTimeout(3f);
        TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro(true);

        yield return new WaitForSeconds(1.2f);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptDestroyCastle);
        TutorialController.Instance.tutorialGameplayUI.ShowPersistentText(promptDeployAndDestroy);

        //Additional prompt to make sure the player is playing the right cards
        gameplayUI.DisableBottom3CardButtonGuard();
        // End is called right after Begin with heroTowerFlash (5 seconds by default), the flash
        // time its tooltip gives.
        SimObstacleView castleView = gameState.GetEnemyCastle().OnGetView();
        castleView.BeginFlashPulse(pulseFlashCurve,pulseFlashColour);
        castleView.EndFlashPulse(heroTowerFlash);

        TutorialController.Instance.tutorialGameplayUI.StartTimedPrompter(cardDraggedMarkerPrefab, pointerPrefab, gameplayUI);
        // Only another writer of gameOverState ends this wait.
        while (gameOverState == GameOverState.None)
        {
            yield return null;
        }

        TutorialController.Instance.tutorialGameplayUI.EndTimedPrompter();
        TutorialController.Instance.tutorialGameplayUI.HidePersistentText();

        yield return ShowBotNameOnGameOver();

        // If the end of the tutorial was not reached by the player then show incomplete results (replay the tutorial)
        if (gameOverState == GameOverState.PlayerFailedToWin)
        {
            Result = TutorialController.StepResult.Incomplete;

            yield return ShowBotNameOnGameOver();
        }
        // otherwise the player is finished with this step and we can move on to the next one
        else
        {
            MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(FunnelEvents.Game1Won));

            yield return ShowBotNameOnGameOver();

            // wait for the chest to present
            waitForMessage = "ChestPresented";
            while (waitForMessage != null)
            {
                yield return null;
            }

            // wait for player to hit the continue button
            waitForMessage = "ContinuePressed";
            while (waitForMessage != null)
            {
                yield return null;
            }
        }

        // Skipped if the coroutine is stopped early, leaving the handler on onTowerDestroyed.
        gameManager.onTowerDestroyed -= TutorialController.Instance.tutorialGameplayUI.DisableMarker;

        yield return null;
    }    

    /// <summary>
    /// Enables every card animator found and shows the first three face down; fewer than three
    /// throws.
    /// </summary>
    private List<Animator> SetupFlippedCards()
    {
        UnitSelectionButton[] cardButtons = FindObjectsOfType<UnitSelectionButton>();
        List<Animator> flippableCards = new List<Animator>();
        foreach (var cardButton in cardButtons)
        {
            Animator cardAnimator = cardButton.GetCardAnimator();
            if (cardAnimator != null)
            {
                flippableCards.Add(cardAnimator);
                cardAnimator.enabled = true;
            }
        }

        flippableCards[0].Play("FaceDown");
        flippableCards[1].Play("FaceDown");
        flippableCards[2].Play("FaceDown");

        return flippableCards;
    }

    /// <summary>
    /// Show and animate the marker to the target location from the item mapped to cardIndex.
    /// </summary>
    /// <param name="pointer"></param>
    /// <param name="targetPosition"></param>
    /// <param name="cardIndex">the index of the card to start the anim from (see code to check mapping to the markers)</param>
    private void ShowAndAnimatePointer(TutorialPointer pointer, GridVector targetPosition, int cardIndex)
    {
        pointer.gameObject.SetActive(true);

        TutorialPointerMarker[] markers = FindObjectsOfType<TutorialPointerMarker>();
        // cardIndex must be below the marker count or this throws.
        TutorialPointerMarker donorCardMarker = markers[cardIndex];
        pointer.SetToMarker(donorCardMarker);

        Vector3 sourcePosition = donorCardMarker.transform.position;

        // The target is assumed to be on the map so we need to convert to world space
        Vector3 destPosition = MapHelper.GridToWorldPosition(targetPosition, false);

        // Spawned at the marker and parented to it, then kept inactive and handed to the pointer.
        GameObject draggedCard = Instantiate(cardDraggedMarkerPrefab, donorCardMarker.transform.position, Quaternion.identity, donorCardMarker.transform);
        draggedCard.transform.localScale = Vector3.one;
        draggedCard.SetActive(false);

        pointer.DraggedCard = draggedCard;

        // Prime the lerping timer and start
        pointer.StartLerpAnimation(sourcePosition, destPosition, 1.5f, true, dragCurve);

        pointer.State = TutorialPointer.States.UpLeft;
    }

    private void HighlightObjectives(ClientState gameState)
    {
        FlashCastle(gameState);
    }

    private void FlashCastle(ClientState gameState)
    {
        SimObstacleView enemyCastleView = gameState.GetEnemyCastle().OnGetView();
        enemyCastleView.BeginFlashPulse(pulseFlashCurve, pulseFlashColour);
    }

    /// <summary>
    /// Each view flashed here is recorded so StopTowerFlashing can end it.
    /// </summary>
    private void FlashTowers(ClientState gameState)
    {
        foreach (var plot in gameState.EnemyPlots)
        {
            ObstacleData.Type obstacleType = plot.Data.ObstacleType;
            var tower = gameState.Towers.Find((towerLite) =>
            {
                return (towerLite.IdOfPlot == plot.Id);
            });
            if (tower != null)
            {
                var view = tower.GetView();
                if (view != null)
                {
                    view.BeginFlashPulse(pulseFlashCurve, pulseFlashColour);
                    // Only towers with a view are recorded, so nothing null is ended later.
                    flashingTowers.Add(view);
                }
            }
        }
    }

    private void HideGameObjectives(ClientState gameState)
    {
        StopCastleFlashing(gameState);
        StopTowerFlashing();
    }

    private void StopCastleFlashing(ClientState gameState)
    {
        SimObstacleView enemyCastleView = gameState.GetEnemyCastle().OnGetView();
        enemyCastleView.EndFlashPulse(flashEndDelay);
    }

    private void StopTowerFlashing()
    {
        foreach (var view in flashingTowers)
        {
            view.EndFlashPulse(flashEndDelay);
        }
        // Cleared after ending so the same views are not ended twice.
        flashingTowers.Clear();
    }
}
