using System;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using TMPro;
using Zeus.Views;

/// <summary>
/// Encapsulates custom gold gains animation of Game Over screen
/// </summary>
public class GameOverController : CoinFlowController
{
    #region private fields

    private Tween punchTweenBlueLabel;
    private Tween punchTweenRedLabel;
    private Tween punchTweenPot;

    private int rewardBlue = 200;
    private int rewardRed = 200;

    #endregion

    #region public methods

    [ContextMenu("Start Gold Animation")]
    protected void StartGoldPotAnimation()
    {
        StartGoldPotAnimation(200, 200);
    }

    /// <summary>
    /// Launches gold gains animation
    /// </summary>
    /// <param name="blueCoins">Gold gained on the blue side</param>
    /// <param name="redCoins">Gold gained on the red side</param>
    /// <returns>Duration of animation</returns>
    public float StartGoldPotAnimation(int blueCoins, int redCoins)
    {
        // These overwrite the 200/200 defaults, so the fields always hold the amounts from the
        // latest call.
        rewardBlue = blueCoins;
        rewardRed = redCoins;
        if (Tutorial.TutorialController.Instance != null)
        {
            Tutorial.TutorialController.Instance.MessageStep("StartGoldAnimation");
        }
        // Coins are spaced evenly over totalDuration, and coin i starts at bringInGoldDelay + i *
        // delay. The last coin therefore starts one step before the end, not at it.
        float delay = totalDuration / totalCoins;
        // This is integer division, so the remainder is dropped. For example, 200 / 15 gives 13
        // per coin, and 5 gold is never given to any coin. totalCoins must be above zero, or this
        // throws.
        int coinRewardBlue = rewardBlue / totalCoins;
        int coinRewardRed = rewardRed / totalCoins;

        blueCoinText.text = "0";
        redCoinText.text = "0";
        // The pot always starts at potLevel3 here, whatever the reward sizes.
        ShowPotFill(potLevel3);

        // A side with zero or negative gold spawns no coins at all.
        if (rewardBlue > 0)
        {
            for (int i = 0; i < totalCoins; i++)
            {
                var index = i;
                // This runs from 0 up to (totalCoins - 1) / totalCoins and never reaches 1.
                float percentageComplete = (float)i / (float)(totalCoins);
                SpawnBlueCoin(index, percentageComplete, bringInGoldDelay + i * delay, toPot, fromBlue, UnityEngine.Random.Range(coinHeightFrom, coinHeightTo), coinRewardBlue, rewardBlue);
            }
        }

        if (rewardRed > 0)
        {
            for (int i = 0; i < totalCoins; i++)
            {
                var index = i;
                float percentageComplete = (float)i / (float)(totalCoins);
                SpawnRedCoin(index, percentageComplete, bringInGoldDelay + i * delay, toPot, fromRed, UnityEngine.Random.Range(coinHeightFrom, coinHeightTo), coinRewardRed, rewardRed);
            }
        }

        // The caller gets the whole length, including the initial bring-in delay.
        return bringInGoldDelay + totalDuration;
    }
    #endregion

    #region protected methods

    protected void SpawnBlueCoin(int i, float percentageComplete, float delay, Vector2 from, Vector2 to, float height, int coinSegment, int coinReward)
    {
        GameObject prefab = Instantiate (animatedCoinPrefab);

        AnimatedCoin animCoin = prefab.GetComponent <AnimatedCoin> ();

        // Make the coin a child of the coin layer. Note the coin layer is attached
        // to the background. So background -> Gold id.
        animCoin.transform.SetParent (background);

        // SetParent keeps world position by default, which rescales the coin under the new parent,
        // so the local scale is reset afterwards.
        animCoin.transform.localScale = Vector3.one;
    }

    protected void SpawnRedCoin(int i, float percentageComplete, float delay, Vector2 from, Vector2 to, float height, int coinSegment, int coinReward)
    {
        GameObject prefab = Instantiate(animatedCoinPrefab);
        AnimatedCoin animCoin = prefab.GetComponent<AnimatedCoin>();

        // Make the coin a child of the coin layer. Note the coin layer is attached
        // to the background. So background -> Gold id.
        animCoin.transform.SetParent(background);

        animCoin.transform.localScale = Vector3.one;
    }

    #endregion

    /// <summary>
    /// This hides all three pot layers first, so at most one is ever shown. Passing null leaves the
    /// pot empty.
    /// </summary>
    protected void ShowPotFill(GameObject potLayer)
    {
        // Toggle off other layers
        potLevel3.SetActive(false);
        potLevel2.SetActive(false);
        potLevel1.SetActive(false);

        // Enable given layer
        if (potLayer != null)
        {
            potLayer.SetActive(true);
        }
    }
}
