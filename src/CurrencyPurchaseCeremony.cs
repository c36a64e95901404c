/*
 * Popup controller that plays an animated ceremony for a currency gain and counts a label up to
 * the new total. Initialise stores the sprite, endpoints, coin prefab, starting value, amount and
 * label, then asks GlobalMenuController to render over the popup. StartCeremony restarts the
 * Animator, StartCurrencyStream hands the stored data to a new CurrencyStream, and that stream's
 * finish callback sets the animator trigger "CurrencyStreamFinished". OnCeremonyFinished hides the
 * object and closes the popup.
 */
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.Views;
public class CurrencyPurchaseCeremony : AbstractPopupController
	{
		[SerializeField]
		private Image uiImage;

		[SerializeField]
		private int coinNumber = 10;

		[SerializeField]
		private float currencyTravelTime = 1f;

		[SerializeField]
		private float currencyStreamTime = 3f;

		[SerializeField] private Animator animator;

		private Transform currencyStartPoint;
		private Transform currencyEndPoint;
		private AnimatedCoin coinObject;
		private long startingValue;

		[SerializeField]
		public GameObject GoldFX;
		[SerializeField]
		public GameObject GemFX;

		private int currencyAdded;

		private TextMeshProUGUI label;

		/// <summary>
		/// Must run before StartCurrencyStream, which reads every field set here; the serialized
		/// animator is replaced by this object's own Animator component.
		/// </summary>
		public void Initialise (Sprite image, Transform startPoint, Transform endPoint
		                         , AnimatedCoin coin, long startingCurrencyValue, int currency, TextMeshProUGUI labeltochange)
		{
			uiImage.sprite = image;
			currencyStartPoint = startPoint;
			currencyEndPoint = endPoint;
			coinObject = coin;
			currencyAdded = currency;
			animator = GetComponent<Animator>();
			label = labeltochange;
			startingValue = startingCurrencyValue;
			MonoSingleton<GlobalMenuController>.Instance.RenderOverPopup(true);
		}

		[PublicAPI]
		public void StartCurrencyStream ()
		{
			GameObject stream = new GameObject("currencyStream");
			stream.transform.localPosition = new Vector3(0, 0, 0);
			CurrencyStream currencyStream = stream.AddComponent<CurrencyStream>();
			currencyStream.Initialise(
				currencyStartPoint
				, currencyEndPoint
				, coinObject
				, startingValue
				, label
				, coinNumber);
			// With a zero amount the stream finishes inside StartAnimation, so this trigger fires
			// at once.
			currencyStream.OnAnimationFinished = delegate { animator.SetTrigger("CurrencyStreamFinished");};
			// Spreads currencyAdded over coins spawned across currencyStreamTime seconds, each
			// flying for currencyTravelTime seconds.
			currencyStream.StartAnimation(
				currencyAdded, // Total currency to add
				currencyStreamTime, // Cascade current over time
				currencyTravelTime);
		}

		[PublicAPI]
		public void OnCeremonyFinished()
		{
			gameObject.SetActive(false);
			MonoSingleton<GlobalMenuController>.Instance.RenderOverPopup(true);
			// Closes the popup through the first PopupManager found in the scene.
			FindObjectOfType<PopupManager>().ClosePopup();
		}

		public void StartCeremony()
		{
			gameObject.SetActive(true);
			// Restarts at normalized time 0 so the ceremony plays from its start each time it is
			// shown.
			animator.Play(0, -1, 0);
		}
		public override void Close ()
		{
			// Destroys the object outright instead of only deactivating it.
			Destroy(gameObject);
		}
	}
