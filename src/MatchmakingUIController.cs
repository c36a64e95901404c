/*
 * Runs the matchmaking screen. StartMatchmaking fills the arena banners, colours and a loading
 * tip, then loads the GameLauncher scene additively and asks its flow controller to join. Update
 * keeps the average wait text in step with that controller. The tip image downloads in the
 * background and fades in. The exit pair, StartExit then ReadyToExit, hands off to the launch flow
 * only after a match.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zeus.UI;
using DG.Tweening;

[RequireComponent(typeof(Animator))]
public class MatchmakingUIController : ScreenBase
{
    [SerializeField]
    private Image ArenaName;
    [SerializeField]
    private Image ArenaBannerLeft;
    [SerializeField]
    private Image ArenaBannerRight;
    [SerializeField]
    private TextMeshProUGUI ArenaNumberLabel;
    [SerializeField]
    private TextMeshProUGUI AverageWaitText;
    [SerializeField]
    private TextMeshProUGUI TipLabel;
    [SerializeField]
    private TextMeshProUGUI ArenaNameText;
    [SerializeField]
    private TextMeshProUGUI ArenaNumberText;

    // Colors
    [SerializeField]
    private Color[] ArenaNameColors;
    [SerializeField]
    private Color[] ArenaHeaderColors;
    [SerializeField]
    private int TotalTips = 28;
    private Color defaultColor = Color.yellow;

    [SerializeField]
    private Animator MatchmakingAnimator;

    /// <summary>
    /// Set only by StartExit; ReadyToExit uses it to choose between handing off to the launch flow
    /// and a normal screen exit.
    /// </summary>
    private bool isMatching;


    [PublicAPI]
    public void OnCancel()
    {
        // Cancelling acts only when no server requests are queued; otherwise the press is dropped
        // with no retry.
        if (ServerDataManager.Instance.RequestsInQueue() == 0)
        {
            var gameLaunchController = FindObjectOfType<GameLaunchFlowController>();
            if (gameLaunchController != null)
            {
                gameLaunchController.CancelMatchmaking();
            }
        }
    }
    /// <summary>
    /// Stops the menu music, marks the exit as match-driven so ReadyToExit hands off to the launch
    /// flow, starts the screen's exit and plays the match-found sound.
    /// </summary>
    public void StartExit()
    {
        Fabric.EventManager.Instance.PostEvent("mus_menu", Fabric.EventAction.StopSound);
        isMatching = true;
        StopScreen(true);
        Fabric.EventManager.Instance.PostEvent(mathFoundSFX);
    }

    public void ReadyToExit()
    {

        // After a match, the launch flow is told the UI has gone; otherwise the ordinary exit
        // completes.
        if(isMatching)
        {
            var gameLaunchController = FindObjectOfType<GameLaunchFlowController>();
            if (gameLaunchController != null)
            {
                gameLaunchController.UIExited();
            }
        }
        else
        {
            ExitAnimationFinished();
        }
    }

    private ArenaDefinition Arena;

    private GameLaunchFlowController GameLaunchController;

    public void StartMatchmaking(ArenaDefinition arena, Sprite arenaHeader, Sprite arenaName)
    {
        // The UI is filled at once; the scene load and join finish later in the coroutine.
        ConfigureUI(arena, arenaHeader, arenaName);
        StartCoroutine(CommenceGameLaunch(arena.index));
    }

    private void Update()
    {
        if (GameLaunchController != null)
        {
            // Until the launch controller is found this does nothing; after that, a zero wait
            // clears the text.
            if (GameLaunchController.WaitSeconds == 0)
            {
                AverageWaitText.text = string.Empty;
            }
            else
            {

                // A wait of 90 seconds becomes a TimeSpan of 1 minute 30 seconds before
                // formatting.
                AverageWaitText.text = LocalisationManager.Instance.LookupString("matchmaking.averageTime", LocalisationManager.Instance.MakeTime(new TimeSpan(0, 0, GameLaunchController.WaitSeconds), true));
            }
        }

    }

    private void ConfigureUI(ArenaDefinition arena, Sprite arenaHeaderSprite, Sprite arenaNameSprite)
    {
        ArenaBannerLeft.sprite = arenaHeaderSprite;
        // Both banners share the header sprite.
        ArenaBannerRight.sprite = ArenaBannerLeft.sprite;

        ArenaName.sprite = arenaNameSprite;

        ArenaNumberLabel.text = LocalisationManager.Instance.LookupString(arena.name);

        SetupTip();

        // Rank indexes both colour arrays, and a rank past an array's end falls back to yellow;
        // for example, 3 colours and rank 5 give yellow.
        Color arenaNameColor = ArenaNameColors.Length > arena.rank ? ArenaNameColors[arena.rank] : defaultColor;
        Color arenaHeaderColor = ArenaHeaderColors.Length > arena.rank ? ArenaHeaderColors[arena.rank] : defaultColor;

        // The arena key plus ".long" gives the long name; both number fields use the plain key.
        ArenaNameText.text = LocalisationManager.Instance.LookupString(arena.name + ".long");
        ArenaNumberText.text = LocalisationManager.Instance.LookupString(arena.name);
        ArenaNumberText.color = arenaHeaderColor;
        ArenaNameText.color = arenaNameColor;
    }

    IEnumerator CommenceGameLaunch(int arenaIndex)
    {

        AsyncOperation async = SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);

        // Waits until the additive load completes before searching for the flow controller inside
        // it.
        yield return async;

        var controller = FindObjectOfType<GameLaunchFlowController>();
        // Stored so Update can begin showing the wait time.
        GameLaunchController = controller;
        // The debug setting chooses between the matchmaking server and joining the game directly.
        if (Data.DataStore.Instance.DebugSettings.UseMatchmakingServer)
        {
            controller.JoinMatchmaking(arenaIndex);
        }
        else
        {
            controller.JoinGame(arenaIndex);
        }
    }

    #region LOADING IMAGE

    private static readonly ILog logger = LogManager.GetLogger(typeof(MatchmakingUIController));

    [SerializeField]
    private Image LoadingScreenImage;

    [SerializeField]
    private CanvasGroup LoadingScreenImageAlpha;

    private LoadingTipsManager.LoadingTipStruct[] loadingTips;

    private void SetupTip()
    {
        loadingTips = LoadingTipsManager.Instance.GetLoadingTips();
        // The image is hidden and transparent before the download starts. A null tip leaves the
        // label and image as they were.
        LoadingScreenImageAlpha.alpha = 0;

        var tipInfo = GetTipInfo();
        if(tipInfo != null)
        {
            TipLabel.text = LocalisationManager.Instance.LookupString(tipInfo.tipLocKey);
            LoadingScreenImage.gameObject.SetActive(false);

            StartCoroutine(DownloadTipImage(tipInfo));
        }
    }

    LoadingTipsManager.LoadingTipStruct GetTipInfo()
    {
        var result = LoadingTipsManager.Instance.GetTip();
        return result;
    }

    public IEnumerator DownloadTipImage(LoadingTipsManager.LoadingTipStruct tip)
    {
        // Download the Image
        using (var req = UnityWebRequestTexture.GetTexture(tip.imageUrl))
        {
            yield return req.Send();
            try
            {
                // A network error is thrown into the catch, so it is logged the same way as a
                // failure reading the texture.
                if (!req.isNetworkError)
                {
                    var content = DownloadHandlerTexture.GetContent(req);
                    // A zero pivot puts the origin at the bottom-left, at 20 pixels per unit.
                    LoadingScreenImage.sprite = Sprite.Create(content, new Rect(0, 0, content.width, content.height), new Vector2(), 20f);
                }
                else
                {
                    throw new Exception(req.error);
                }
            }
            catch(Exception e)
            {
                logger.Error("Error Encountered loading in Tip Item", e);
            }
        }

        // Runs after both success and failure, so a failed download still fades in whatever sprite
        // the image already holds.
        yield return ShowImageTip();
    }

    const string mathFoundSFX = "ui_match_found";

    private IEnumerator ShowImageTip()
    {
        LoadingScreenImageAlpha.alpha = 0f;
        float timer = 0;
        LoadingScreenImage.gameObject.SetActive(true);

        // Alpha is twice the elapsed time: 0.25 seconds gives 0.5, and the fade ends once alpha
        // reaches 1, about half a second in.
        while(LoadingScreenImageAlpha.alpha < 1)
        {
            timer += Time.deltaTime;
            LoadingScreenImageAlpha.alpha = timer*2;

            yield return null;
        }
    }

    #endregion
}
