/*
 * Drives the post-match results screen: it reparents the two hero models, fills in names and
 * avatars, and sets animator parameters for a win, draw or loss from the tower counts.
 * SetOpponentDetails must run before ShowContent, because ShowContent reads EnemyName, EnemyAvatar
 * and, on a draw, arenaDefinition. ShowContent starts FetchCardRewards, which waits until
 * NotifyGameFinished is called, polls the server until it succeeds, sells the arena reward cards
 * and picks a chest, then OnFetchRewardsComplete spawns the chest prefab. Animator events call the
 * public methods in turn, and ContinueButtonPressed loads the launcher scene and leaves the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Fabric;
using JetBrains.Annotations;
using log4net;
using TMPro;
using UnityEngine.Rendering;
using Zeus.Messaging;
using Zeus.Views;
using Zeus.Simulation;
using Zeus;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Assertions.Must;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Sits on the results screen and keeps the shield counts, chest view and flags shared by the
/// animator callbacks and the reward coroutine.
/// </summary>
public class GameOverUIController : MonoBehaviour
{
    [Header("Animation Properties")]
    public Animator animator;

    /// <summary>
    /// These strings name animator parameters; ChestFetchedTrigger and NoChestTrigger are set with
    /// SetBool, so they must name bool parameters rather than triggers.
    /// </summary>
    [Header("Animation Triggers")]
    public string DisplayWinnerInfo = "DisplayWinnerInfo";
    public string IsWinner = "IsWin";
    public string IsLoser = "IsLoss";
    public string IsDraw = "IsDraw";
    public String ChestFetchedTrigger;
    public String NoChestTrigger;
    public String WinnerInfoFinished = "WinnerInfoFinished";
    /// <summary>
    /// When set, Start fakes a finished match so the screen animation can be previewed without
    /// playing a game.
    /// </summary>
    [SerializeField] bool animationDebugger;

    [Header("Scene References")]
    public GameObject[] PlayerShields;
    public GameObject[] OpponentShields;
    public GameObject ChestAttachPoint;
    public GameObject infrontGameLayer; // The layer of UI that we need to show if there is no chest animation
    public Image PlayerAvatar; // The Avatar of the Player
    public Image OpponentAvatar; // The Avatar of the Opponent
    public Text PlayerName; // The name of the player
    public Text OpponentName; // The name of the opponent
    public Transform PlayerHero;
    public Transform OpponentHero;
    public TextMeshProUGUI ChipTotal;

    private VSScreenHeroController PlayerHeroController;
    private VSScreenHeroController OpponentHeroController;

    [Header("Firework")]
    [SerializeField] private FireworksController fireworksPrefab;
    [SerializeField] private RectTransform FireworksContainer;
    private FireworksController fireworksInstance;

    [Header("Sound Effects")]
    [Space(10f)]

    [SerializeField]
    private String postGameMainPanelAppearsSoundId;
    [SerializeField]
    private String postGameMainPanelDisappearsSoundId;

    [SerializeField]
    private String winnerBannerAppearsSoundId;

    [Header("Prefabs")]
    private int ownShields;
    private int enemyShields;
    /// <summary>
    /// Shared slot into PlayerShields and OpponentShields, so each array needs at least as many
    /// entries as that side's starting count.
    /// </summary>
    private int index;
    bool isWinner;
    bool isDraw;
    /// <summary>
    /// Makes ContinueButtonPressed act only once, so the scene load and LeaveGame are not started
    /// twice.
    /// </summary>
    bool backButtonPressed;
    private GameLaunchFlowController.OpponentDetails opponentDetails;
    private ArenaDefinition arenaDefinition;
    private ChestCardDefinition chestDefinition;
    private ChestView chestView;
    private String EnemyName;
    private String EnemyAvatar;
    /// <summary>
    /// Set by NotifyGameFinished; FetchCardRewards does not poll the server until this is true.
    /// </summary>
    private bool gameFinished;
    [SerializeField]
    private String chestAppearSFX = "ui_postgame_chest_appear";
    int activePotStage = 2;

    /// <summary>
    /// Start - just make sure you set up the componenets in the inspector
    /// </summary>
    void Start()
    {
        // Preview path: counts, animator flags and a fixed chest definition are filled in here
        // instead of coming from ShowContent and the server.
        if (animationDebugger)
        {
            // If the animation debugger is set, then set some values so I can see the actual game result
            ownShields = 3;
            enemyShields = 3;

            // With both counts at 3 the draw branch is taken; change the two values above to
            // preview a win or a loss.
            if (ownShields > enemyShields)
            {
                animator.SetBool(IsWinner, true);
                isWinner = true;
            }
            else if (ownShields == enemyShields)
            {
                animator.SetBool(IsDraw, true);
                isDraw = true;
            }
            else
            {
                animator.SetBool(IsLoser, true);
            }
            animator.SetInteger("RemainingShields", Mathf.Max(ownShields, enemyShields));
            animator.SetBool("SkipBC", true);
            infrontGameLayer.SetActive(false);

            // ARENA 1 IS THE COMMONN/SuperDuel CHEST
            chestDefinition = new ChestCardDefinition() { arena = 1, cardType = "chest", friendlyID = "chestArena2Gold_0", view = "Gold" };

            // Skips the server polling; the chest defined above is used only when the profile has
            // finished the tutorial, otherwise the tutorial chest rules apply.
            OnFetchRewardsComplete();
        }
    }

    /// <summary>
    /// Show Content
    /// </summary>
    /// <param name="gameOver">GameOver Object</param>
    /// <param name="playersFaction">Players Faction</param>
    public void ShowContent(GameOver_v2 gameOver, Faction playersFaction)
    {
        // Runs first so the hero controllers exist before any later PlayCharacter call reaches
        // PlayHero.
        ReAttachHeroes(gameOver, playersFaction);

        // Set the Player Name - we get this from the profile manager
        string avatarName = string.Empty;
        avatarName = ProfileManager.Instance.GetAvatarName();

        if (!string.IsNullOrEmpty(avatarName))
        {
            // An empty avatar name keeps whatever sprite the Image already had.
            PlayerAvatar.sprite = Resources.Load<Sprite>(avatarName);
        }

        // Set the OpponentName
        OpponentName.text = EnemyName;
        // Names of six or more characters get the smaller 72 size, the same cut-off
        // SetOpponentDetails uses for the player name.
        if (EnemyName != null && EnemyName.Length >= 6)
        {
            OpponentName.fontSize = 72;
        }

        OpponentAvatar.sprite = Resources.Load<Sprite>(EnemyAvatar);

        // Setup correct points for the players based on their own faction
        if (playersFaction == Faction.Player1)
        {
            ownShields = gameOver.TowersPlayer2;
            enemyShields = gameOver.TowersPlayer1;
        }
        else
        {
            ownShields = gameOver.TowersPlayer1;
            enemyShields = gameOver.TowersPlayer2;
        }
        // Tutorial.TutorialController.Instance is read without a null check here, so a tutorial
        // controller must exist when ShowContent runs.
        if (Tutorial.TutorialController.Instance.CheckFlags(Tutorial.TutorialController.StateFlags.HideGold))
        {
            animator.SetBool("SkipBC", true);
            infrontGameLayer.SetActive(false);
        }

        // Outcome comes from comparing the two counts: for example 2 against 1 sets IsWin and
        // isWinner, and 1 against 1 is a draw.
        if (ownShields > enemyShields)
        {
            animator.SetBool(IsWinner, true);
            isWinner = true;
        }
        else if (ownShields == enemyShields)
        {
            animator.SetBool(IsDraw, true);
            // On a draw, arenas with index 0 or 1 skip the BC part and keep the front layer
            // hidden; index 2 and above show it.
            animator.SetBool("SkipBC", arenaDefinition.index < 2);
            infrontGameLayer.SetActive(arenaDefinition.index >= 2);
            isDraw = true;
        }
        else
        {
            animator.SetBool(IsLoser, true);
        }

        // Starts at the larger count, for example 3 when the counts are 3 and 1, and
        // ShowNextShield lowers it.
        animator.SetInteger("RemainingShields", Mathf.Max(ownShields, enemyShields));

        // Runs in the background; the chest appears only after the game-finished signal and a
        // successful reward poll.
        StartCoroutine(FetchCardRewards());
    }

    /// <summary>
    /// Set the details of the opponent
    /// </summary>
    /// <param name="opponent">Opponent details object</param>
    /// <param name="definition">Definition of the arena, required for determining chip and coin rewards</param>
    public void SetOpponentDetails(GameLaunchFlowController.OpponentDetails opponent, ArenaDefinition definition)
    {
        // Kept for the draw check in ShowContent and the chip label below.
        arenaDefinition = definition;
        opponentDetails = opponent;

        // Set the Player Name - we get this from the profile manager
        // ReSharper disable once PossibleNullReferenceException
        PlayerName.text = ProfileManager.Instance.GetName(); ;

        // Make text smaller if the string is too long
        // Totally arbitrary value, chosen purely from testing. Magic number
        // at its finest.
        if (ProfileManager.Instance.GetName().Length >= 6)
        {
            PlayerName.fontSize = 72;
        }

        // Set the EnemyName
        EnemyName = (string)opponentDetails.Name;
        EnemyAvatar = opponentDetails.Avatar;

        // Make sure chest attach point is disabled
        ChestAttachPoint.SetActive(false);

        // Update the chip amount - In arena definition
        ChipTotal.text = LocalisationManager.Instance.FormatIntToString(arenaDefinition.chipReward, false);
    }

    #region Animator functions (Public)

    /// <summary>
    /// show the next shield, called from the animator
    /// </summary>
    [PublicAPI]
    public void ShowNextShield()
    {
        // Each call reveals one shield per side at the same slot while that side has any left.
        // With 3 against 1: the first call shows both slot 0 shields and leaves 2; the second and
        // third show player slots 1 and 2 and leave 0.
        if (ownShields > 0)
        {
            // The win sound plays only for the winner's own shields.
            if (isWinner && EventManager.Instance != null)
            {
                EventManager.Instance.PostEvent("ui_postgame_win_shield");
            }

            ownShields--;
            PlayerShields[index].SetActive(true);
        }

        if (enemyShields > 0)
        {
            enemyShields--;
            OpponentShields[index].SetActive(true);
        }
        index++;

        // The animator reads this to decide whether to ask for another shield; it reaches 0 once
        // both sides are done.
        animator.SetInteger("RemainingShields", ownShields > enemyShields ? ownShields : enemyShields);
    }

    /// <summary>
    /// Drop the chest onto the game over chest spot, called from the animator 
    /// </summary>
    [PublicAPI]

    public void DropChest()
    {
        // chestView is assigned only in OnFetchRewardsComplete when a chest prefab loads, so this
        // must come after rewards have been fetched.
        ChestAttachPoint.SetActive(true);
        chestView.BringIn(false);
        EventManager.Instance.PostEvent(chestAppearSFX);
        if (Tutorial.TutorialController.Instance != null)
        {
            Tutorial.TutorialController.Instance.MessageStep("ChestPresented");
        }
    }

    /// <summary>
    /// Called from the animator - starts the firework effect - called from the animator
    /// </summary>
    /// <param name="delay">Delay in seconds until the firework effect should... well... fire</param>
    public void LaunchFireworks(float delay)
    {
        // Every call makes a new instance and overwrites the field, so ContinueButtonPressed stops
        // only the latest one.
        fireworksInstance = Instantiate(fireworksPrefab);
        fireworksInstance.SetAndStretchToParentSize(FireworksContainer);
        fireworksInstance.LaunchFireworks(delay);
    }
    [PublicAPI]
    public void PlayWinnerLoserSignAppearsSFX()
    {
        // Posts nothing when no sound id is set or the Fabric event manager is absent.
        if (!string.IsNullOrEmpty(winnerBannerAppearsSoundId) && EventManager.Instance != null)
        {
            EventManager.Instance.PostEvent(winnerBannerAppearsSoundId);
        }
    }

    [PublicAPI]
    public void PlayPostGameUIAppears()
    {
        if (!string.IsNullOrEmpty(postGameMainPanelAppearsSoundId))
        {
            EventManager.Instance.PostEvent(postGameMainPanelAppearsSoundId);
        }
    }

    [PublicAPI]
    public void PlayPostGameUIDisappears()
    {
        if (!string.IsNullOrEmpty(postGameMainPanelDisappearsSoundId) && EventManager.Instance != null)
        {
            EventManager.Instance.PostEvent(postGameMainPanelDisappearsSoundId);
        }
    }

    [PublicAPI]
    public void TriggerWinnerInfo()
    {
        // DisplayWinnerInfo and WinnerInfoFinished are fired as animator triggers, unlike the
        // bools set elsewhere.
        animator.SetTrigger(DisplayWinnerInfo);
    }

    [PublicAPI]
    public void TriggerWinnerInfoFinished()
    {
        animator.SetTrigger(WinnerInfoFinished);
    }

    [PublicAPI]
    public void ContinueButtonPressed()
    {
        // Tells the tutorial, stops any fireworks, then starts the scene return.
        if (!backButtonPressed)
        {
            if (Tutorial.TutorialController.Instance != null)
            {
                Tutorial.TutorialController.Instance.MessageStep("ContinuePressed");
            }
            backButtonPressed = true;

            if (fireworksInstance != null)
            {
                fireworksInstance.StopFireworks();
            }
            StartCoroutine(CommenceGameReturn());
        }
    }

    /// <summary>
    /// Variation of Continue without any carry-over logic etc
    /// </summary>
    [PublicAPI]
    public void RemoveHeroes()
    {
        // Destroys every child of both hero anchors, which includes the heroes moved there by
        // ReAttachHeroes.
        foreach (Transform childTransform in PlayerHero)
        {
            Destroy(childTransform.gameObject);
        }
        foreach (Transform childTransform in OpponentHero)
        {
            Destroy(childTransform.gameObject);
        }
    }

    #endregion

    #region Animator functions (Private)

    IEnumerator CommenceGameReturn()
    {
        // Additive loading keeps the results screen in place while the launcher scene loads.
        yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);

        // Looks up the launcher's flow controller only after the load finishes, because it lives
        // in the scene just loaded.
        var controller = FindObjectOfType<GameLaunchFlowController>();
        controller.LeaveGame(false);
    }

    IEnumerator FetchCardRewards()
    {
        Debug.LogFormat("FetchCardRewards()");

        var resultsPosted = false;
        Debug.Log("Waiting for GameServer GO");
        // Checks once per frame until NotifyGameFinished sets the flag.
        while (!gameFinished)
        {
            yield return null;
        }
        Debug.Log("Received GameServer GO");
        Debug.Log("Beginning Reward Polling");
        // Each pass sends one reward poll and waits for its reply; on error it waits 0.5 seconds
        // and polls again, looping until a poll succeeds.
        while (!resultsPosted)
        {
            Debug.Log("Beginning Reward Poll");
            var finished = false;
            // The callback always sets finished, but sets resultsPosted only when there was no
            // error.
            ProfileManager.Instance.RequestRewardPoll((error) =>
            {
                Debug.Log("Received response");
                finished = true;
                if (error == false)
                {
                    resultsPosted = true;
                    Debug.LogFormat("Response was not error: {0} - {1}", ServerDataManager.Instance.GetErrorType().ToString(), ServerDataManager.Instance.GetErrorString());
                }
                else
                {
                    Debug.LogFormat("Response was error: {0} - {1}", ServerDataManager.Instance.GetErrorType().ToString(), ServerDataManager.Instance.GetErrorString());
                }
            });
            Debug.Log("Waiting for response");
            // Holds the coroutine until the poll callback has run.
            while (!finished)
            {
                yield return new WaitForEndOfFrame();
            }
            if (!resultsPosted)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }
        Debug.Log("Finished fetching response");
        // Cards tagged arenaReward are sold by IID, and the reward friendly IDs in the sell
        // response are scanned for a chest.
        var cards = ProfileManager.Instance.GetCards("arenaReward");
        if (cards.Count > 0)
        {
            Debug.LogFormat("Handling {0} rewards", cards.Count);
            ProfileManager.Instance.RequestSellCards(cards.Select(c => c.IID).ToArray(), (bool error) =>
            {
                if (error == false)
                {
                    Debug.LogFormat("Handling {0} rewards: Success", cards.Count);
                    var rewards = ProfileManager.Instance.VeryRawRewards != null ? ProfileManager.Instance.VeryRawRewards.FriendlyIDs : null;
                    if (rewards != null)
                    {
                        Debug.LogFormat("Rewards: {0}", string.Join(",", rewards));
                        foreach (var reward in rewards)
                        {
                            // An entry is either an ID or an ID followed by a colon and a count;
                            // the card definition is looked up by the part before the colon.
                            var strings = reward.Split(':');
                            if (strings.Length > 0)
                            {
                                var friendlyID = strings[0];

                                var count = 1;
                                if (strings.Length == 2)
                                {
                                    int.TryParse(strings[1], out count);
                                }

                                var cardDefinition = CardDefinitionManager.Instance.CardDefinition(friendlyID);
                                if (cardDefinition != null)
                                {
                                    Debug.LogFormat("Card: {0} is type: {1}", friendlyID, cardDefinition.cardType);
                                    if (cardDefinition.cardType == "chest")
                                    {
                                        // If several chest entries are present the last one is
                                        // kept; the cast gives null when the definition is not a
                                        // ChestCardDefinition.
                                        chestDefinition = cardDefinition as ChestCardDefinition;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    Debug.LogFormat("Handling {0} rewards: Failure", cards.Count);
                }
                // Runs whether the sale succeeded or failed, so the chest step is reached either
                // way.
                OnFetchRewardsComplete();
            });
        }
        else
        {
            Debug.LogFormat("FetchCardRewards() - no rewards found");
            OnFetchRewardsComplete();
        }
    }

    #endregion

    #region helper methods

    /// <summary>
    /// Finds the hero objects by name, moves them under the screen anchors and sets their idle pose
    /// from the match result.
    /// </summary>
    private void ReAttachHeroes(GameOver_v2 gameOver, Faction playersFaction)
    {

        // RE-Attach Hero 1
        GameObject hero1 = GameObject.Find(VSScreenHeroController.hero1Tag);
        if (hero1 != null)
        {
            // Passing false keeps the hero's local position, rotation and scale, so it takes the
            // anchor's placement.
            hero1.transform.SetParent(PlayerHero, false);
            PlayerHeroController = hero1.GetComponent<VSScreenHeroController>();
            PlayerHeroController.NotifyMatchEnd();
        }

        // Re-attach Hero 2
        GameObject hero2 = GameObject.Find(VSScreenHeroController.hero2Tag);
        if (hero2 != null)
        {
            hero2.transform.SetParent(OpponentHero, false);
            OpponentHeroController = hero2.GetComponent<VSScreenHeroController>();
            OpponentHeroController.NotifyMatchEnd();
        }

        // Any result that is neither a win nor a loss for the player's faction gets draw idles on
        // both heroes.
        if (gameOver.Result.DidFactionWin(playersFaction))
        {
            PlayHero(PlayerHeroController, VSScreenHeroController.State.WinIdle);
            PlayHero(OpponentHeroController, VSScreenHeroController.State.LostIdle);
        }
        else if (gameOver.Result.DidFactionLose(playersFaction))
        {
            PlayHero(PlayerHeroController, VSScreenHeroController.State.LostIdle);
            PlayHero(OpponentHeroController, VSScreenHeroController.State.WinIdle);
        }
        else
        {
            PlayHero(PlayerHeroController, VSScreenHeroController.State.DrawIdle);
            PlayHero(OpponentHeroController, VSScreenHeroController.State.DrawIdle);
        }
    }

    /// <summary>
    /// A missing controller is skipped, so a hero that was not found does not break the pose calls.
    /// </summary>
    private static void PlayHero(VSScreenHeroController controller, VSScreenHeroController.State state)
    {
        if (controller != null)
        {
            controller.Play(state);
        }
    }

    /// <summary>
    /// Picks the chest prefab name and the NoChest flag, spawns the chest under ChestAttachPoint,
    /// posts the game-finished achievement event and may queue the rating popup.
    /// </summary>
    private void OnFetchRewardsComplete()
    {
        // By default don't show any potions
        String chestTypeName = String.Empty;

        // If the tutorial has not yet been completed
        if (Tutorial.TutorialController.TutorialNotComplete(ProfileManager.Instance.GetProfile()))
        {
            if (isWinner)
            {
                animator.SetBool(NoChestTrigger, false);


                // During the tutorial a winner gets the SuperDuel chest only at the step named
                // "Tutorial Complete Reward", and the Wood chest at any other step.
                if ( Tutorial.TutorialController.Instance.CurrentStepName == "Tutorial Complete Reward")
                {
                    chestTypeName = "SuperDuel";
                }
                else
                {
                    chestTypeName = "Wood";
                }
            }
            else
            {
                // A tutorial loss or draw sets NoChest, yet the SuperDuel prefab is still loaded
                // below.
                animator.SetBool(NoChestTrigger, true);
                chestTypeName = "SuperDuel";
            }
        }
        else
        {
            if (chestDefinition != null)
            {
                animator.SetBool(NoChestTrigger, false);
                chestTypeName = chestDefinition.view;
            }
            else
            {
                animator.SetBool(NoChestTrigger, true);
                chestTypeName = "SuperDuel";
            }
        }

        // Tells the animator the reward step is over so it can carry on toward DropChest.
        animator.SetBool(ChestFetchedTrigger, true);

        // Spawn Chest
        var chestPrefab = Resources.Load<GameObject>("Chests/Prefabs/" + chestTypeName);
        if (chestPrefab != null)
        {
            GameObject prefab = Instantiate(chestPrefab);
            chestView = prefab.GetComponent<ChestView>();
            chestView.transform.SetParent(ChestAttachPoint.transform);
            chestView.transform.localPosition = Vector3.zero;
            chestView.transform.localScale = Vector3.one;
            chestView.transform.localEulerAngles = Vector3.zero;
        }
        var gameFinishedEvent = new GameFinishedEvent();
        gameFinishedEvent.Init();
        AchievementManager.Instance.TriggerEvent(gameFinishedEvent);

        // Are we a Winner/Finished the Tutorial? - And Are we past a certain order of battles
        if (isWinner && RequestRatingPopup.HasRespondedToPopup() == false && !Tutorial.TutorialController.TutorialNotComplete(ProfileManager.Instance.GetProfile()))
        {
            RequestRatingPopup.QueuePopup();
        }
    }
    #endregion

    #region Character animations
    /// <summary>
    /// These replace the idle poses set by ReAttachHeroes with full win, loss or draw reactions for
    /// both heroes.
    /// </summary>
    public void PlayCharacterPlayerWin()
    {
        logger.Debug("Play character win");
        PlayHero(PlayerHeroController, VSScreenHeroController.State.Win);
        PlayHero(OpponentHeroController, VSScreenHeroController.State.Lost);
    }
    public void PlayCharacterEnemyWin()
    {
        logger.Debug("Play character lose");
        PlayHero(PlayerHeroController, VSScreenHeroController.State.Lost);
        PlayHero(OpponentHeroController, VSScreenHeroController.State.Win);
    }
    public void PlayCharacterDraw()
    {
        logger.Debug("Play character draw");
        PlayHero(PlayerHeroController, VSScreenHeroController.State.Draw);
        PlayHero(OpponentHeroController, VSScreenHeroController.State.Draw);
    }
    #endregion
    /// <summary>
    /// Releases the wait at the start of FetchCardRewards.
    /// </summary>
    public void NotifyGameFinished()
    {
        gameFinished = true;
    }
    private static readonly ILog logger = LogManager.GetLogger(typeof(GameOverUIController));
}
