/*
 * Animates coin instances flying from a start transform to an end transform and counts a label up
 * as each one lands. Initialise stores the endpoints, prefab, label and starting value.
 * StartAnimation splits the total into equal per-coin increments and spawns staggered coins
 * through SpawnCurrency, whose arrival callback calls IncreaseLabel. The coin with the highest
 * index writes the exact target, fires OnAnimationFinished, shows the nav bar and destroys the
 * stream object.
 */
using System;
using UnityEngine;
using Zeus.Views;
using JetBrains.Annotations;
using TMPro;
public class CurrencyStream : MonoBehaviour
	{
		private Transform startPosition;
		private Transform endPosition;
		private AnimatedCoin currencyModel;

		/// <summary>
		/// Initialise only replaces the default coinNumber of 50 when totalCoins is below this, so
		/// a request for 200 or more keeps 50 coins.
		/// </summary>
		private const int MAX_COINS = 200;

		private long currentCurrency;
		private long currencyIncrement;
		private long targetCurrency;

		private string cachedCurrencyTotal;
		private TextMeshProUGUI label;

		private bool animationPlaying;
		/// <summary>
		/// Replaced by StartAnimation's currencyDuration before any coin is spawned.
		/// </summary>
		private float flyTime = 1f;

		/// <summary>
		/// Each coin gets a random height in this range, passed to AnimateTo.
		/// </summary>
		private float heightFrom = -5f;
		private float heightTo = 5f;

		private long coinNumber = 50;

		public Action OnAnimationFinished;
		public Action OnLastCoinSpawned;

		private void Update ()
		{
			// While playing, rewrites the label from currentCurrency whenever its text differs
			// from the last value written here.
			if (animationPlaying && label && cachedCurrencyTotal != label.text)
			{
				cachedCurrencyTotal = label.text = LocalisationManager.Instance.FormatIntToString(currentCurrency);
			}
		}

		public void Initialise (Transform startPos, Transform endPos, AnimatedCoin currencyPrefab, long startingCurrency
		                        , TextMeshProUGUI labelToUpdate = null, int totalCoins = MAX_COINS, bool overrideCurrentCoins = true)
		{
			startPosition = startPos;
			endPosition = endPos;
			currencyModel = currencyPrefab;

			// Without a label, currentCurrency stays 0 and no counting is shown.
			if (labelToUpdate)
			{
				label = labelToUpdate;
				// When false, the count continues from the label's current text, parsed after
				// stripping commas.
				if(overrideCurrentCoins)
					currentCurrency = startingCurrency;
				else
					currentCurrency = long.Parse(labelToUpdate.text.Replace(",",string.Empty));
			}

			// Example: totalCoins 10 gives 10 coins; the default of 200 keeps 50.
			if (totalCoins < MAX_COINS)
				coinNumber = totalCoins;
		}

		protected void SpawnCurrency (float percentageComplete, float delay, Transform from, Transform to
		                              , float height, Action onStart = null, Action onEnd = null)
		{
			AnimatedCoin coin = Instantiate(currencyModel);
			var currency = coin.GetComponent<AnimatedCoin>();
			// Parented under the stream object at local zero.
			currency.transform.SetParent(transform, false);
			currency.transform.localPosition = Vector3.zero;

			// On arrival the label is incremented first, then onEnd runs, then the coin is
			// destroyed.
			currency.AnimateTo(from, to, flyTime, delay, 0.5f, height, onStart, delegate
			{
				if (label)
				{
					IncreaseLabel();
				}

				if (onEnd != null) onEnd();

				Destroy(coin.gameObject);
			});
		}

		public void StartAnimation (long totalCurrency, float duration = 1f, float currencyDuration = 1f, Action onStart = null
		                            , Action coinOnStart = null, Action coinOnEnd = null, bool overideLabelAtStart = true)
		{
			if (onStart != null) onStart();

			// Uses min(totalCurrency, coinNumber); for example, 7 currency with 50 coins gives 7
			// coins worth 1 each.
			long realNumberOfCoins = 0;
			if (totalCurrency < coinNumber)
			{
				realNumberOfCoins = totalCurrency;
			}
			else
			{
				realNumberOfCoins = coinNumber;
			}
			// A zero amount finishes at once: the label shows the current value, callbacks fire
			// and the object is destroyed.
			if (realNumberOfCoins == 0)
			{
				animationPlaying = false;
				if (overideLabelAtStart && label)
					label.text = LocalisationManager.Instance.FormatIntToString(currentCurrency);
				if (OnAnimationFinished != null)
					OnAnimationFinished();
				MonoSingleton<GlobalMenuController>.Instance.ShowNavBar(0.4f);
				Destroy(gameObject);
				return;
			}
			flyTime = currencyDuration;
			animationPlaying = true;
			if(overideLabelAtStart && label)
				label.text = LocalisationManager.Instance.FormatIntToString(currentCurrency);

			targetCurrency = currentCurrency+totalCurrency;
			// Integer division: 1005 over 50 coins gives 20 per coin, so the label reaches 1000
			// and the last coin then writes 1005.
			currencyIncrement = totalCurrency / realNumberOfCoins;
			float gap = duration / realNumberOfCoins;

			for (int i = 1; i <= realNumberOfCoins; i++)
			{
				float completion = i / (float) totalCurrency;

				// A per-iteration copy, because closures over a for-loop variable would share one
				// variable.
				var index = i;
				SpawnCurrency(completion, i * gap, startPosition, endPosition, UnityEngine.Random.Range(heightFrom, heightTo)
				              ,delegate
				              {
					              if (coinOnStart != null) coinOnStart();

					              // The highest index has the largest delay, so its start is
					              // treated as the last spawn.
					              if (index == realNumberOfCoins && OnLastCoinSpawned != null)
						              OnLastCoinSpawned();
				              }, delegate
				              {
					              if (coinOnEnd != null) coinOnEnd();

					              if (index == realNumberOfCoins)
					              {
						              // Writes the exact target to cover the remainder lost in the
						              // increment division.
						              if (label)
							              label.text = LocalisationManager.Instance.FormatIntToString(targetCurrency);
						              animationPlaying = false;
						              if (OnAnimationFinished != null)
							              OnAnimationFinished();
						              MonoSingleton<GlobalMenuController>.Instance.ShowNavBar(0.4f);
						              Destroy(gameObject);
					              }
				              });
			}
		}

		private void IncreaseLabel ()
		{
			if (label)
			{
				currentCurrency += currencyIncrement;
				cachedCurrencyTotal = label.text = LocalisationManager.Instance.FormatIntToString(currentCurrency);
			}
		}

		/// <summary>
		/// Creates a stream with the default coin count; the label, if given, starts from
		/// startingCoin.
		/// </summary>
		public static CurrencyStream CreateStandardCurrencyStream (AnimatedCoin coin, Transform startPoint, Transform endPoint
		                                                           , long startingCoin, TextMeshProUGUI labelToUpdate = null)
		{
			GameObject stream = new GameObject("currencyStream");
			stream.transform.localPosition = Vector3.zero;
			CurrencyStream currencyStream = stream.AddComponent<CurrencyStream>();
			currencyStream.Initialise(startPoint, endPoint, coin, startingCoin, labelToUpdate);
			return currencyStream;
		}
	}
