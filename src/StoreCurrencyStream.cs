using System;
using System.Collections;
using Zeus.Views;
using UnityEngine;


/// <summary>
/// Streams coins or gems from a start point to the matching counter in the global menu.
/// </summary>
public class StoreCurrencyStream : MonoBehaviour
{

    [SerializeField] private AnimatedCoin coinObject;
    [SerializeField] private AnimatedCoin gemObject;
    [SerializeField] private int coinNumberAll = 20;            // How many coins or gems will be used in the currency stream
    [SerializeField] private float currencyTravelTimeAll = 1f;  // how long it takes an individual coin or gem to travel from it's origin to the destination
    [SerializeField] private float currencyStreamTimeAll = 1f;  // The amount of time it takes to send the coins or gems

    private Transform StartPosition;      
    private long StartingCurrency;
    private int Quantity;
    private CardType TheCardType;

    public Action OnAnimationFinished;

    public void StartStream(Transform animationStartPoint, CardType cardType, long startingCurrency, int quantity)
    {
        StartPosition = animationStartPoint;
        TheCardType = cardType;
        Quantity = quantity;
        StartingCurrency = startingCurrency;
        StartCoroutine(AcceptCurrencyCoroutine());
    }

    private IEnumerator AcceptCurrencyCoroutine()
    {
        GameObject obj = new GameObject("currencyStream");
        obj.transform.localPosition = new Vector3(0, 0, 0);
        CurrencyStream currencyStream = obj.AddComponent<CurrencyStream>();

        // Attached while StartStream runs, because the coroutine runs up to its first yield at
        // once. Assign OnAnimationFinished before calling StartStream, or this stream will not
        // report.
        if (OnAnimationFinished != null)
        {
            currencyStream.OnAnimationFinished += OnAnimationFinished;
        }
        
        // CardType.COINS selects the coin target, coin prefab and gold counter. Every other
        // CardType selects the gem ones.
        currencyStream.Initialise(StartPosition, TheCardType == CardType.COINS ? MonoSingleton<GlobalMenuController>.Instance.CoinTargetTransform : MonoSingleton<GlobalMenuController>.Instance.GemTargetTransform, TheCardType == CardType.COINS ? coinObject : gemObject, StartingCurrency, TheCardType == CardType.COINS ? MonoSingleton<GlobalMenuController>.Instance.GoldValue : MonoSingleton<GlobalMenuController>.Instance.GemValue, coinNumberAll, true);
        currencyStream.StartAnimation(Quantity, currencyStreamTimeAll, currencyTravelTimeAll, null, null, null, true);

        // All the work is done before this single yield, which only ends the coroutine.
        yield return null;
    }
}
