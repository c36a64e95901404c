/*
 * Animates coins flying from one or more start transforms to a shared end transform and, when a
 * label is given, counts its number up as each coin lands. Initialise must run first because it
 * creates the stream dictionary; AddCurrency then queues coins per start point, and PlayAniamtion
 * lets Update spawn them. Each landing coin runs a callback that updates the label, lowers the
 * pending-coin count and, after the last one, removes emptied streams. Once the dictionary is
 * empty, reset stops the animation and writes the final target value to the label.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Zeus.Views;

public class CurrencyStreamDynamic : MonoBehaviour
{
    private const int MAX_COINS = 200;
    private Dictionary<Transform, int> currencyStreams;
    private Transform endPosition;
    private AnimatedCoin currencyModel;
    private TextMeshProUGUI label;
    private long currentCurrency;
    private long numberOfCoinsLeft;
    private long currencyLeftToIncrease;
    private long targetCurrency;
    private bool animationPlaying;
    private float timer;
    private float timeBetweenCoins;
    private float flyTime = 1f;
    private float heightFrom = -5;
    private float heightTo = 5;

    public void Update()
    {
        if (animationPlaying)
        {
            timer += Time.deltaTime;

            if (timer >= timeBetweenCoins)
            {
                // Each tick sends at most one coin from every start point that still has coins
                // queued.
                foreach (var c in currencyStreams)
                {
                    if (currencyStreams[c.Key] > 0)
                    {
                        SpawnCurrency(c.Key, endPosition, Random.Range(heightFrom, heightTo));
                    }
                }

                // Loops over a copy, so the counts can be written without disturbing the
                // enumeration.
                foreach (var c in currencyStreams.ToList())
                {
                    if (c.Value > 0)
                    {
                        currencyStreams[c.Key] -= 1;
                    }
                }

                timer = 0;
            }

            // Runs every playing frame; the animation ends only once landed coins have emptied the
            // dictionary.
            reset();
        }
    }

    public static CurrencyStreamDynamic Launch()
    {
        var obj = new GameObject("CurrencyStream");

        return obj.AddComponent<CurrencyStreamDynamic>();
    }

    public void Initialise(Transform endPos, AnimatedCoin currencyPrefab, long startingCurrencyValue, TextMeshProUGUI labelToUpdate = null)
    {
        currencyStreams = new Dictionary<Transform, int>();

        endPosition = endPos;
        currencyModel = currencyPrefab;

        // Unity's bool conversion treats a null or destroyed label as false; without a label the
        // currency values stay unset and only coins are shown.
        if (labelToUpdate)
        {
            label = labelToUpdate;
            currentCurrency = startingCurrencyValue;
            targetCurrency = currentCurrency;
        }
    }

    public void AddCurrency(Transform startPoint, long currencyIncrease, int numberOfCoins)
    {
        // Caps each call at 200 coins: asking for 500 queues 200, while asking for 30 queues 30.
        var coinsToAdd = MAX_COINS;

        if (numberOfCoins < MAX_COINS)
        {
            coinsToAdd = numberOfCoins;
        }

        numberOfCoinsLeft += coinsToAdd;
        currencyLeftToIncrease += currencyIncrease;
        targetCurrency += currencyIncrease;

        if (currencyStreams.ContainsKey(startPoint))
        {
            currencyStreams[startPoint] += coinsToAdd;
        }
        else
        {
            currencyStreams.Add(startPoint, coinsToAdd);
        }

        // The spawn interval shrinks as more coins are pending. With 50 pending it is 1/50 = 0.02
        // s, but it is only recomputed here, not as coins land.
        timeBetweenCoins = 1f / numberOfCoinsLeft;
    }

    protected void SpawnCurrency(Transform from, Transform to, float height, System.Action onStart = null, System.Action onEnd = null)
    {
        var newCoin = Instantiate(currencyModel);
        var animatedCoin = newCoin.GetComponent<AnimatedCoin>();

        // With worldPositionStays false the coin keeps its local values, and its local position is
        // then zeroed under this object.
        animatedCoin.transform.SetParent(transform, false);
        animatedCoin.transform.localPosition = Vector3.zero;

        animatedCoin.AnimateTo(from, to, flyTime, 0, 0.5f, height, onStart, () =>
        {
            if (label)
            {
                IncreaseLabel();
            }

            if (onEnd != null)
            {
                onEnd();
            }

            // Only after the last pending coin lands are streams with no coins queued removed,
            // which lets reset end the animation.
            numberOfCoinsLeft -= 1;

            if (numberOfCoinsLeft <= 0)
            {
                foreach (var c in currencyStreams.ToList())
                {
                    if (c.Value <= 0)
                    {
                        currencyStreams.Remove(c.Key);
                    }
                }
            }

            Destroy(newCoin.gameObject);
        });
    }

    private void reset()
    {
        if (currencyStreams.Count == 0)
        {
            if (label)
            {
                label.text = LocalisationManager.Instance.FormatIntToString(targetCurrency, false);
            }
            animationPlaying = false;
            timer = 0;
        }
    }

    private void IncreaseLabel()
    {
        if (label)
        {
            // Each landing adds an even share of what is left, using integer division. For 10 over
            // 3 coins: +3 (7 left), then +3 (4 left), then +4. That sums to exactly 10 because
            // numberOfCoinsLeft drops after this call.
            currentCurrency += currencyLeftToIncrease / numberOfCoinsLeft;

            // Clamps to the target so the label never shows more than the total that was queued.
            if (currentCurrency >= targetCurrency)
            {
                currentCurrency = targetCurrency;
            }
            label.text = LocalisationManager.Instance.FormatIntToString(currentCurrency, false);

            currencyLeftToIncrease -= currencyLeftToIncrease / numberOfCoinsLeft;
        }
    }

    public void PlayAniamtion()
    {
        animationPlaying = true;
    }
}
