/*
 * Runs an inbox screen that lists system gifts and friend requests in a scroll view and lets the
 * player claim them, with coins or gems flying to the currency counters. Init hides the three
 * entry templates. LoadData fetches gifts asynchronously, clones the templates into entries,
 * parents them under the scroll and records how much gold the acceptable friend gifts hold. The
 * gift handlers call a manager and, in its callback, play a chest, card or currency ceremony,
 * remove entries, refresh the navbar and update the empty-state label. friendGifts and
 * totalGoldAvailable are shared by the single and accept-all paths and reset by Clear.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;
using TMPro;
using Zeus.Views;

namespace UI.Screens
{
	[RequireComponent(typeof(Animator))]
	public class InboxUI : MonoBehaviour
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(InboxUI));

		/// <summary>
		/// These set the coin count and timing for currency streams. AcceptCurrencyCoroutine and
		/// OnAcceptAll both start streams with the All values. The Individual travel and stream
		/// times only set how long the coroutine waits before it removes the entry.
		/// </summary>
		[Space(10)]
        [Header("Coin Animation")]
        [Header("Accepting all gifts")]
        [SerializeField]
        private int coinNumberAll = 20;

        [SerializeField]
        private float currencyTravelTimeAll = 1;

        [SerializeField]
        private float currencyStreamTimeAll = 1;

        [Header("Accepting individual gifts")]
        [SerializeField]
        private int coinNumberIndividual = 10;
        [SerializeField]
        private float currencyTravelTimeIndividual = 1;

        [SerializeField]
        private float currencyStreamTimeIndividual = 1;

		# region components
		[SerializeField]
		private GameObject ContentScroll;

		[SerializeField]
		private CanvasGroup ScrollCanvasGroup;

		[SerializeField]
		private GameObject Spinner;

		[SerializeField]
		private FriendlyGift friendlyGiftTemplate;

		[SerializeField]
		private SystemGift systemGiftTemplate;

		[SerializeField]
		private FriendRequest friendRequestTemplate;

		[SerializeField]
		private Button AcceptAllBtn;

		[SerializeField]
		private Button AcceptAllDisabledBtn;

		[SerializeField]
		private TextMeshProUGUI TotalGoldReceivedLabel;

		[SerializeField]
		private TextMeshProUGUI NoNewMessagesLabel;
		# endregion
		# region animations
		[SerializeField]
		private Transform currencyStartPoint;

		[SerializeField]
		private AnimatedCoin coinObject;

		[SerializeField]
		private AnimatedCoin gemObject;
		# endregion

        private Animator animator;

		/// <summary>
		/// Gold held by acceptable friend gifts, summed at load. Each accepted coin gift subtracts
		/// its cardCount, with a floor of zero, and accept-all or Clear set it back to zero.
		/// </summary>
		private long totalGoldAvailable = 0;

		/// <summary>
		/// Blocks a second OnClaimGift until the first claim's callback clears it.
		/// </summary>
		private bool claimingGift = false;

		private int track;

		/// <summary>
		/// Friendly gift entries created by ToGiftEntries; OnAcceptAll selects the acceptable ones
		/// from this list.
		/// </summary>
		private List<FriendlyGift> friendGifts = new List<FriendlyGift>();

		private void Awake()
		{
			animator = gameObject.GetComponent<Animator>();
		}

		public void Init()
		{
			friendlyGiftTemplate.gameObject.SetActive(false);
			systemGiftTemplate.gameObject.SetActive(false);
			friendRequestTemplate.gameObject.SetActive(false);
		}

		/// <summary>
		/// A gift is acceptable only if it is a non-system coin gift, its sender is a current
		/// friend or the admin ID, and its claimDate is null or already past.
		/// </summary>
		bool acceptableGift(Gift g)
		{
			return (
				!g.systemGift
				&& g.GetGiftType()
				== CardType.COINS
				&& (FriendsManager.Instance.GetFriend(g.senderID) != null
				|| MonoSingletonAuto<ProfileManager>.Instance.AdminID().Equals(g.senderID))
				&& (g.claimDate == null || g.claimDate.IsInThePast())
			);
		}

		public void LoadData()
		{
			NoNewMessagesLabel.gameObject.SetActive(false);
			Spinner.SetActive(true);
			GiftsManager.Instance.GetGifts((List<Gift> gifts) =>
			{
				// The reply can arrive after this screen was destroyed. Unity's == treats a
				// destroyed object as null, so the callback returns before it touches the UI.
				if (this == null || gameObject == null)
				{
					return;
				}
				bool allGiftsClaimed =
					gifts.Count(acceptableGift) == 0;

				// Only system gifts become entries here; friend request entries are appended after
				// them and so follow them in the scroll.
				List<GameObject> entries = ToGiftEntries(
					gifts.Where(g => g.systemGift).ToList());
				entries.AddRange(ToFriendRequestEntries(
					FriendsManager.Instance.GetFriendRequests()));
				FillScroll(entries);

				totalGoldAvailable = gifts.Where(acceptableGift).Sum(g => g.cardCount);
				NoNewMessagesLabel.gameObject.SetActive(entries.Count == 0);
			});
		}

		private List<GameObject> ToFriendRequestEntries(List<MetaMessage> msgs)
		{
			List<GameObject> entries = new List<GameObject>();
			foreach (MetaMessage msg in msgs)
			{
				FriendRequest entry = Instantiate(friendRequestTemplate);
				entry.Init(msg, HandleAction);
				entries.Add(entry.gameObject);
			}
			return entries;
		}

		private void HandleAction(bool accepted, FriendRequest entry)
		{
			// Accepting needs a free friend slot; otherwise the full-list popup opens and no
			// request is sent. Declining skips this check.
			if (accepted && !FriendsManager.Instance.FriendSlotsAvailable())
			{
				PopupManager.LaunchPopup(FriendListFullPopup.Create(), addToQueueIfPopupOpen: false);
				return;
			}
			MonoSingletonAuto<ProfileManager>.Instance.RequestRespondToFriendRequest(
				entry.GetMessage().InternalID,
				accepted,
				(bool err) =>
				{
					// On success the entry is removed and the navbar reloads server-driven data.
					// Errors other than social errors leave the entry and show nothing.
					if (!err)
					{
						Destroy(entry.gameObject);
						NavbarController NBC = GameObject.FindObjectOfType<Zeus.UI.NavbarController>();
						if (NBC)
						{
							NBC.UpdateBackendControlledData();
						}
					}
					else if (err && MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType()
								== ServerDataManager.ServerErrorType.SocialError)
					{
						// Error strings look like key=message, and the popup shows the part
						// between the first and second '='. For example, "SocialError=Other player
						// has ignored us" shows "Other player has ignored us".
						PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup(
							"Social Error",
							MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString()
																   .Split('=')[1],
							"Ok"), addToQueueIfPopupOpen: false);
						// Only the deleted-invite and ignored messages remove the entry; any other
						// social error keeps it.
						switch (MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString())
						{
							case "SocialError=Other player has deleted invite":
								Destroy(entry.gameObject);
								break;
							case "SocialError=Other player has ignored us":
								Destroy(entry.gameObject);
								break;
						}
						// The error is read for the popup and the switch before it is cleared
						// here, and the nonce is rolled back after the failed request.
						MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
						MonoSingletonAuto<ServerDataManager>.Instance
															.RollBackNonce();
					}
				}
			);
		}

		private List<GameObject> ToGiftEntries(List<Gift> gifts)
		{
			List<GameObject> entries = new List<GameObject>();
			foreach (Gift g in gifts)
			{
				if (g.systemGift)
				{
					SystemGift entry = Instantiate(systemGiftTemplate);
					entry.Init(g);
					entries.Add(entry.gameObject);
				}
				else
				{
					FriendlyGift entry = Instantiate(friendlyGiftTemplate);
					entry.Init(g);
					entries.Add(entry.gameObject);
					friendGifts.Add(entry);
				}
			}
			return entries;
		}

		private void FillScroll(List<GameObject> entries)
		{
			Spinner.SetActive(false);
			// The scroll starts fully transparent before the FadeIn animator flag is set.
			// SetParent with false keeps each entry's local layout rather than its world position.
			ScrollCanvasGroup.alpha = 0f;
			foreach (GameObject entry in entries)
			{
				entry.gameObject.SetActive(true);
				entry.transform.SetParent(ContentScroll.gameObject.transform, false);
			}
			PlayAnimation();
		}

		public void OnClaimGift(SystemGift entry)
		{
			// While a claim is pending, further clicks are ignored; the flag is reset in the
			// manager's callback.
			if (claimingGift)
			{
				return;
			}
			claimingGift = true;
			entry.DisableInput();
			// Gold is read for coin gifts and gems for any other type. The read happens before the
			// claim, and the value is passed to the stream as its starting value.
			long startingCurrency = entry.GetGift().GetGiftType() == CardType.COINS ? MonoSingletonAuto<ProfileManager>.Instance.Gold() : MonoSingletonAuto<ProfileManager>.Instance.Gems();
            GiftsManager.Instance.OnClaimSystemGift(
				entry.GetGift(),
				() =>
				{
					ShowCeremony(entry, startingCurrency);
					NavbarController NBC = GameObject.FindObjectOfType<Zeus.UI.NavbarController>();
					if (NBC)
					{
						NBC.UpdateBackendControlledData();
					}
                    claimingGift = false;
				}
			);
		}

		private void ShowCeremony(SystemGift gift, long startingCurrency)
		{
			// Chests pull a gacha and show its rewards, coins and gems stream to the counter, and
			// other cards just remove the entry. Any other type leaves the entry in place.
			switch (gift.GetGift().GetGiftType()) {
				case CardType.CHEST:
					OpenChest(gift.GetGift().cardFriendlyID, gift.gameObject);
					break;
				case CardType.COINS:
				case CardType.GEMS:
					StartCoroutine(
						AcceptCurrencyCoroutine(
							gift.gameObject,
							gift.GetGoldAnimationStartPoint(),
							gift.GetGift(),
							startingCurrency
						)
					);
					break;
				case CardType.OTHER_CARDS:
					ShowCardCeremony(gift);
					break;
			}
		}

		private void ShowCardCeremony(SystemGift gift)
		{
			// Destroy takes effect at frame end. Detaching first stops isScrollEmpty from still
			// counting this entry.
			gift.gameObject.transform.SetParent(null);
			Destroy(gift.gameObject);
		}

		public void OnAcceptFriendGift(FriendlyGift entry)
		{
			entry.DisableInput();
			// As in OnClaimGift, the starting balance is read before the accept request.
			long startingCurrency = entry.GetGift().GetGiftType() == CardType.COINS ? MonoSingletonAuto<ProfileManager>.Instance.Gold() : MonoSingletonAuto<ProfileManager>.Instance.Gems();
			GiftsManager.Instance.OnAcceptFriendGift(
				entry.GetGift(),
				() =>
				{
					StartCoroutine(
						AcceptCurrencyCoroutine(
							entry.gameObject,
							entry.goldImgTransform,
							entry.GetGift(),
							startingCurrency
						)
					);
					// Only coin gifts change the gold total. For example, 50 minus a 20-coin gift
					// leaves 30. A later 30-coin gift brings it to 0, which swaps in the disabled
					// accept-all button.
					if (entry.GetGift().GetGiftType() == CardType.COINS)
					{
						totalGoldAvailable = (long)Mathf.Max(
							0,
							totalGoldAvailable - entry.GetGift().cardCount
						);
						if (totalGoldAvailable == 0)
						{
							AcceptAllBtn.gameObject.SetActive(false);
							AcceptAllDisabledBtn.gameObject.SetActive(true);
							NoNewMessagesLabel.gameObject.SetActive(isScrollEmpty());
						}
						NavbarController NBC = GameObject.FindObjectOfType<Zeus.UI.NavbarController>();
						if (NBC)
						{
							NBC.UpdateBackendControlledData();
						}
					}
				}
			);
		}

		private IEnumerator AcceptCurrencyCoroutine(GameObject gameObj, Transform animationStartPoint, Gift gift, long startingCurrency)
		{
			// The stream is started with the All settings. The entry is removed after the
			// Individual travel time plus stream time, which is 2 seconds with the defaults.
			StartCurrencyStream(
				animationStartPoint,
				currencyStreamTimeAll,
				currencyTravelTimeAll,
				coinNumberAll,
				gift,
				startingCurrency
			);
			yield return new WaitForSeconds(currencyTravelTimeIndividual + currencyStreamTimeIndividual);
			gameObj.transform.SetParent(null);
			Destroy(gameObj);
			NoNewMessagesLabel.gameObject.SetActive(isScrollEmpty());
			// FriendsManager is told about the gift only after the animation wait. A true result
			// marks a sync error, so the friend list is fetched again.
			bool syncError = FriendsManager.Instance.OnAcceptGift(gift);
			if (syncError)
			{
				FriendsManager.Instance.GetFriends(null);
			}
		}

		public void OnAcceptAll()
		{
			// The button stays non-interactable until the server replies, whatever the result.
			AcceptAllBtn.interactable = false;
			var acceptableGifts = friendGifts.Where(e => acceptableGift(e.GetGift())).ToList();
			
			// A sync error means that one of our friends have changed their name or picture.
			bool syncError = false;
			// Accept-all handles only coin gifts, so the gold balance is the stream's start value.
			long startingCurrency = MonoSingletonAuto<ProfileManager>.Instance.Gold();
			GiftsManager.Instance.OnAcceptAllGifts(
				acceptableGifts.ConvertAll(e => e.GetGift()),
				(bool err) =>
				{
					if (!err)
					{
						foreach (FriendlyGift entry in acceptableGifts)
						{
							// Each gift is reported to FriendsManager and any sync error is
							// remembered, so the friend list is refetched once after the loop.
							bool entryErr = FriendsManager.Instance.OnAcceptGift(entry.GetGift());
							syncError = syncError || entryErr;
							entry.transform.SetParent(null);
							Destroy(entry.gameObject);
						}
						totalGoldAvailable = 0;
						AcceptAllBtn.gameObject.SetActive(false);
						AcceptAllDisabledBtn.gameObject.SetActive(true);
						StartGoldStream(
							currencyStartPoint,
							currencyStreamTimeAll,
							currencyTravelTimeAll,
							coinNumberAll,
							acceptableGifts.Sum(e => e.GetGift().cardCount),
							startingCurrency
						);
                        NoNewMessagesLabel.gameObject.SetActive(isScrollEmpty());
						NavbarController NBC = GameObject.FindObjectOfType<Zeus.UI.NavbarController>();
						if (NBC)
						{
							NBC.UpdateBackendControlledData();
						}
						if (syncError)
						{
							FriendsManager.Instance.GetFriends(null);
						}
					}
					// Social errors are handled as for friend requests, except that no entries are
					// removed.
					if (err && MonoSingletonAuto<ServerDataManager>.Instance.GetErrorType()
							== ServerDataManager.ServerErrorType.SocialError)
					{
						PopupManager.LaunchPopup(GenericPopup.LaunchOneButtonPopup(
							"Social Error",
							MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString()
																   .Split('=')[1],
							"Ok"), addToQueueIfPopupOpen: false);
						MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
						MonoSingletonAuto<ServerDataManager>.Instance
															.RollBackNonce();
					}
					AcceptAllBtn.interactable = true;
				}
			);
		}

		private bool isScrollEmpty()
		{
			// Only active children count, so inactive objects under the scroll do not make it look
			// full.
			foreach (Transform child in ContentScroll.gameObject.transform)
			{
				if (child.gameObject.activeSelf)
				{
					return false;
				}
			}
			return true;
		}

		private void PlayAnimation()
		{
			animator.SetBool("FadeIn", true);
		}

		public void Clear()
		{
			// We need to empty the scroll view to allow entries for other friends to show up when we select them
			List<GameObject> toDelete = new List<GameObject>();
			foreach (Transform child in ContentScroll.gameObject.transform)
			{
				if (child.gameObject.activeSelf)
				{
					toDelete.Add(child.gameObject);
				}
			}
			foreach (GameObject g in toDelete)
			{
				Destroy(g);
			}
			friendGifts.Clear();
			totalGoldAvailable = 0;
		}

		// Instantiates a GameObject with a CurrencyStream component that creates a trail of coins or gems that travel to the Player's currency counter
		public void StartCurrencyStream(Transform currencyStartPoint, float currencyStreamTime, float currencyTravelTime, int coinNumber, Gift gift, long startingCurrency)
		{
			GameObject currencyStreamObj = new GameObject("currencyStream");
			// Coin gifts fly to the gold counter with the coin prefab; any other type uses the gem
			// target, prefab and value.
			CardType gType = gift.GetGiftType();
			currencyStreamObj.transform.localPosition = new Vector3(0, 0, 0);
			CurrencyStream currencyStream = currencyStreamObj.AddComponent<CurrencyStream>();
			currencyStream.Initialise(
				currencyStartPoint,
				gType == CardType.COINS ? MonoSingleton<GlobalMenuController>.Instance.CoinTargetTransform : MonoSingleton<GlobalMenuController>.Instance.GemTargetTransform,
				gType == CardType.COINS ? coinObject : gemObject,
				startingCurrency,
				gType == CardType.COINS ? MonoSingleton<GlobalMenuController>.Instance.GoldValue : MonoSingleton<GlobalMenuController>.Instance.GemValue,
				coinNumber,
				true
			);
			currencyStream.StartAnimation(gift.cardCount, currencyStreamTime, currencyTravelTime, null, null, null, true);
		}
		
		// Instantiates a GameObject with a CurrencyStream component that creates a trail of coins that travel to the Player's Gold counter
		public void StartGoldStream(Transform currencyStartPoint, float currencyStreamTime, float currencyTravelTime, int coinNumber, long gift, long startingCurrency)
		{
			GameObject currencyStreamObj = new GameObject("currencyStream");
			currencyStreamObj.transform.localPosition = new Vector3(0, 0, 0);
			CurrencyStream currencyStream = currencyStreamObj.AddComponent<CurrencyStream>();
			currencyStream.Initialise(
				currencyStartPoint,
				MonoSingleton<GlobalMenuController>.Instance.CoinTargetTransform,
				coinObject,
				startingCurrency,
				MonoSingleton<GlobalMenuController>.Instance.GoldValue,
				coinNumber,
				true
			);
			currencyStream.StartAnimation(gift, currencyStreamTime, currencyTravelTime, null, null, null, true);
		}
		
		private void OpenChest(string cardFriendlyID, GameObject gameObj)
		{
			MetaCard chestCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard(cardFriendlyID);
			// A chest missing from the profile does nothing and leaves the entry in place. A
			// failed pull also keeps the entry.
			if (chestCard == null)
			{
				return;
			}
			MonoSingletonAuto<ProfileManager>.Instance.RequestPullRegularGacha(
				chestCard.IID, false, false,
				(bool error) =>
				{
					if (!error)
					{
					   OnGatchaDataReceived(chestCard);
						gameObj.transform.SetParent(null);
						Destroy(gameObj);
					}
				}
			);
		}

		private void OnGatchaDataReceived(MetaCard chestCard)
		{
			// Reward IDs come from the profile's last raw rewards. If they are absent, a warning
			// is logged and no screen opens.
			string[] rewardCards = 
				MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ?
				MonoSingletonAuto<ProfileManager>.Instance
												 .VeryRawRewards.FriendlyIDs :
				null;
			if (rewardCards == null)
			{
				Logger.Warn("Failed to load chest rewards...");
				return;
			}

			Zeus.UI.UIManager manager =
				UnityEngine.Object.FindObjectOfType<Zeus.UI.UIManager>();
			// The gacha screen is looked up once the new screen is shown, then started with the
			// chest's definition and the reward IDs.
			manager.ShowNewScreen("GachaScreenUI", (ScreenBase sceenBase) =>
			{
				Zeus.UI.GachaScreenUI gachaScreen =
					UnityEngine.Object.FindObjectOfType<Zeus.UI.GachaScreenUI>();
				var chestCD =
						MonoSingletonAuto<CardDefinitionManager>.Instance
																.CardDefinition(chestCard.FID) as ChestCardDefinition;
				gachaScreen.StartGachaSequence(chestCD, rewardCards, null);
			});
		}
	}
}
