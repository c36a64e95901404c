/*
 * Drives the chest popup in one of three modes, chosen by the static launcher used: starting an
 * unlock, opening the current chest early, or opening another chest early. Each mode runs
 * InitialiseCommon to fill the shared chest details and then shows one panel. The two early modes
 * refresh their gem cost in Update. The button handlers send a gacha request through
 * ProfileManager and use waitOnNetwork so that only one request is pending at a time. On success
 * they run the callback set by OnActionPerformed and close the popup; on error the popup stays
 * open.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;

public class ChestPopupController : AbstractPopupController
{
	private const string prefabPath = "UIScreensTemp/Popup/ChestOpenPopup";
	private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ChestPopupController));

	#region UI Elements
	[Header("Common Information")]
	[SerializeField] private TextMeshProUGUI ChestName;
	[SerializeField] private TextMeshProUGUI ArenaIndicator;
	[SerializeField] private TextMeshProUGUI GoldRange;
	[SerializeField] private TextMeshProUGUI CardRange;
	[SerializeField] private ChestAttachPoint ChestImageAttachPoint;

	[Header("Context Specific Panels")]
	[SerializeField] private GameObject OpenChestPanel;
	[SerializeField] private GameObject UnlockChestPanel;
	[SerializeField] private GameObject UnlockOtherChestPanel;

	[Header("Chest Info Panel")]
	[SerializeField] private GameObject ChestInfoPanel;
	[SerializeField] private TextMeshProUGUI RareCardsCount;
	[SerializeField] private TextMeshProUGUI EpicCardsCount;
	[SerializeField] private TextMeshProUGUI MythicCardsCount;
	[SerializeField] private GameObject RareCardsContainer;
	[SerializeField] private GameObject EpicCardsContainer;
	[SerializeField] private GameObject MythicCardsContainer;

	[Header("Open Chest Panel Settings")]
	[SerializeField] private TextMeshProUGUI UnlockTime;
	[SerializeField] private TextMeshProUGUI AdUnlockTime;
	[SerializeField] private Button AdUnlockButton;

	[Header("Unlock Early Panel Settings")]
	[SerializeField] private TextMeshProUGUI RemainingUnlockTime;
	[SerializeField] private TextMeshProUGUI UnlockEarlyCost;
	[SerializeField] private TextMeshProUGUI UnlockImmediatelyCost;

	[Header("Unlock Other Early Panel Settings")]
	[SerializeField] private TextMeshProUGUI UnlockOtherEarlyCost;

	[Header("tutorial")] 
	public TutorialPointerDesc pointAtDesc;
	public Button unlockButton;
	public Button openNowButton;
	public Button openImmediateButton;
	#endregion

	#region runtime variables
	/// <summary>
	/// Makes Update refresh the remaining time and cost for the current chest every frame.
	/// </summary>
	private bool isEarlyOpen;
	/// <summary>
	/// Makes Update refresh the cost for opening another chest early.
	/// </summary>
	private bool isEarlyOpenOther;
	private MetaCard ChestCard;
	private ChestCardDefinition definition;
	// Info for the levelled up version
	private ChestCardDefinition levelledDefinition;
	private Action actionCallback;

	/// <summary>
	/// Set before a request or advert is started and cleared in its callback, so repeated presses
	/// are ignored while one is pending.
	/// </summary>
	private bool waitOnNetwork;

	public string ChestFID { get; private set; }

	#endregion

	/// <summary>
	/// Callers typically chain OnActionPerformed onto the returned popup to learn when the action
	/// succeeds.
	/// </summary>
	public static ChestPopupController LaunchForBeginningUnlock(MetaCard chestCard)
	{
		ChestPopupController popup = Launch();
		popup.InitialiseForBeginningUnlock(chestCard);
		return popup;
	}

	public static ChestPopupController LaunchForOpeningEarly(MetaCard chestCard)
	{
		ChestPopupController popup = Launch();
		popup.InitialiseForOpeningEarly(chestCard);
		return popup;
	}

	public static ChestPopupController LaunchForOpeningOtherEarly(MetaCard chestCard)
	{
		ChestPopupController popup = Launch();
		popup.InitialiseForOpeningOtherEarly(chestCard);
		return popup;
	}

	static private ChestPopupController Launch()
	{
		// Only instantiates the prefab; each mode's initialiser sets the data and
		// CanExitWithNoResponse.
		ChestPopupController popup = GameObject.Instantiate(Resources.Load<ChestPopupController>(prefabPath));
		return popup;
	}

	private void InitialiseForBeginningUnlock(MetaCard chestCard)
	{
		InitialiseCommon(chestCard);
		OpenChestPanel.SetActive(true);

		if (Tutorial.TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()))
		{
			// While the tutorial is incomplete, a fixed three-hour unlock time is displayed
			// instead of the definition's levelUpTime.
			UnlockTime.text = LocalisationManager.Instance.MakeTime(new TimeSpan(3, 0, 0), false);
		}
		else
		{
			UnlockTime.text = LocalisationManager.Instance.MakeTime(TimeSpan.FromSeconds(definition.levelUpTime), false);
		}
		
		UnlockChestPanel.SetActive(false);
		UnlockOtherChestPanel.SetActive(false);

		// The advert button appears only when an advert of this type can be shown and the tutorial
		// is complete.
		AdUnlockButton.gameObject.SetActive(AdvertManager.Instance.CanTakeAction(AdvertType.TimeOffChest)
			&& !Tutorial.TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()));
		// don't actually start the count down so don't need to be re-localised
		AdUnlockTime.text = LocalisationManager.Instance.MakeTime(TimeSpan.FromSeconds(definition.incentivisedLevelUpTime), false);
		// The instant-unlock cost is priced on the full levelUpTime; a cost of 0 shows the
		// localised free text instead of a gem amount.
		int gemCost = CurrencyUtils.GetGemCostForTime(TimeSpan.FromSeconds(definition.levelUpTime));
		if (gemCost == 0)
		{
			UnlockImmediatelyCost.text = LocalisationManager.Instance.LookupString("friends.incentive.free");
		}
		else
		{
			UnlockImmediatelyCost.text = string.Format("<sprite name=\"IconCurrencyHard\"> {0:G}", gemCost);
		}
	}

	private void InitialiseForOpeningEarly(MetaCard chestCard)
	{
		InitialiseCommon(chestCard);

		UnlockChestPanel.SetActive(true);
		OpenChestPanel.SetActive(false);
		UnlockOtherChestPanel.SetActive(false);
		isEarlyOpen = true;
		// Called once here so the texts are filled before the first Update.
		UpdateEarlyOpenStats();
	}

	private void InitialiseForOpeningOtherEarly(MetaCard chestCard)
	{
		InitialiseCommon(chestCard);

		UnlockChestPanel.SetActive(false);
		OpenChestPanel.SetActive(false);
		UnlockOtherChestPanel.SetActive(true);
		// InitialiseCommon may have shown the info panel; this mode hides it again.
		ChestInfoPanel.SetActive(false);
		isEarlyOpenOther = true;
		UpdateOtherEarlyOpenStats();
	}

	#region update methods

	void Update()
	{
		if (isEarlyOpen)
		{
			UpdateEarlyOpenStats();
		}
		if (isEarlyOpenOther)
		{
			UpdateOtherEarlyOpenStats();
		}
	}

	private void UpdateEarlyOpenStats()
	{
		if (IsPopupClosing)
		{
			//being act on and exiting dont update the number
			return;
		}
		if (ChestCard == null)
		{
			logger.Error("Failed to update open chest UI cause Chest Card not yet set", new Exception("Just stack trace"));
			return;
		}

		// A chest with no level-up time has no unlock in progress, so the popup closes itself on
		// the next refresh.
		if (ChestCard.LevelUpTime == null)
		{
			//trying to buy early from unlocked chest
			CloseButtonPressed();
			return;
		}

		// Remaining time is the level-up time minus server time; for example, 30 minutes left
		// prices 30 minutes of skipped time. At zero or below, the texts keep their last values.
		TimeSpan remainingTime = ChestCard.LevelUpTime.Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		if (remainingTime.TotalSeconds > 0)
		{
			RemainingUnlockTime.text = LocalisationManager.Instance.MakeTime(remainingTime, false);
			UnlockEarlyCost.text = string.Format("<sprite name=\"IconCurrencyHard\"> {0:G}", CurrencyUtils.GetGemCostForTime(remainingTime));
		}
	}

	private void UpdateOtherEarlyOpenStats()
	{
		// The seconds argument is the full levelUpTime; for example, 10800 gives 3 hours. The
		// result is the same every frame.
		TimeSpan remainingTime = new TimeSpan(0, 0, definition.levelUpTime);

		if (remainingTime.TotalSeconds > 0)
		{
			UnlockOtherEarlyCost.text = string.Format("<sprite name=\"IconCurrencyHard\"> {0:G}", CurrencyUtils.GetGemCostForTime(remainingTime));
		}
	}

	private void InitialiseCommon(MetaCard chestCard)
	{
		// Every mode starts dismissable; OnUnlockEarlyPressed turns this off while its request is
		// pending.
		CanExitWithNoResponse = true;
		ChestCard = chestCard;
		definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(ChestCard.FID);
		levelledDefinition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(definition.levelUpID);
		ChestName.text = LocalisationManager.Instance.LookupString(definition.localisedName);
		ChestFID = chestCard.FID;
		
		// Builds the arena name key from the arena number; for example, arena 3 gives
		// "matchmaking.arena3.name".
		ArenaIndicator.text = LocalisationManager.Instance.LookupString(string.Format("matchmaking.arena{0}.name", definition.arena));
		// Equal bounds show one number, for example "20"; otherwise a range such as "20 - 40" is
		// shown.
		if (levelledDefinition.minGold == levelledDefinition.maxGold)
		{
			GoldRange.text = string.Format("{0}", levelledDefinition.minGold);
		}
		else
		{
			GoldRange.text = string.Format("{0} - {1}", levelledDefinition.minGold, levelledDefinition.maxGold);
		}
		CardRange.text = string.Format("{0}", levelledDefinition.totalCards);
		ChestImageAttachPoint.AttachChest(definition, false);

		// The info panel appears only if at least one rarity is guaranteed, and each rarity row
		// appears only when its count is positive. Counts are floored, so 1.5 shows as 1.
		if (levelledDefinition.guaranteedRares > 0 || levelledDefinition.guaranteedEpics > 0 || levelledDefinition.guaranteedMythics > 0)
		{
			ChestInfoPanel.gameObject.SetActive(true);
			RareCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedRares > 0);
			EpicCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedEpics > 0);
			MythicCardsContainer.gameObject.SetActive(levelledDefinition.guaranteedMythics > 0);
			RareCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedRares));
			EpicCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedEpics));
			MythicCardsCount.text = LocalisationManager.Instance.LookupString("gacha.popup.cards.count", Mathf.FloorToInt(levelledDefinition.guaranteedMythics));
		}
		else
		{
			ChestInfoPanel.gameObject.SetActive(false);
		}
	}

	#endregion

	/// <summary>
	/// Only one callback is held, so a later call replaces an earlier one; the method returns the
	/// popup so calls can be chained.
	/// </summary>
	public ChestPopupController OnActionPerformed(Action callback)
	{
		actionCallback = callback;
		return this;
	}

	#region button action

	public void OnBeginUnlockPressed()
	{
		if (waitOnNetwork)
		{
			return;
		}
		waitOnNetwork = true;
		// The callback clears waitOnNetwork after both success and error, so the button can be
		// pressed again after a failure.
		MonoSingletonAuto<ProfileManager>.Instance.RequestPullRegularGacha(ChestCard.IID, false, false, (bool errorOccurred) =>
		{
			if (!errorOccurred)
			{
				if (actionCallback != null)
				{
					actionCallback.Invoke();
				}

				CloseButtonPressed();
			}
			waitOnNetwork = false;
		});
	}

	public void OnAdBeginUnlockPressed()
	{
		if (waitOnNetwork)
		{
			return;
		}
		waitOnNetwork = true;
		AdvertManager.Instance.ShowAdvert(AdvertType.TimeOffChest, (result, adProvider) =>
		{
			// Only result 2 leads to the analytics events and the server report; any other result
			// clears the guard and shows the interrupted-advert popup.
			if (result == 2)
			{
				MonoSingletonAuto<Analytics>.Instance.RecordAdSeen(adProvider, "reduce_chest_time");
				MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Standard.AdWatched("reduce_chest_time", 0, 0, adProvider, null), null);
				MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.AdWatched);
				AdvertManager.Instance.ReportQuickChestAdComplete(ChestCard.IID, AdvertType.TimeOffChest, (bool error) =>
				{
					if (error == false)
					{
						if (actionCallback != null)
						{
							actionCallback.Invoke();
						}

						CloseButtonPressed();
					}
					waitOnNetwork = false;
				});
			}
			else
			{
				waitOnNetwork = false;
				GenericPopup popup = GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("adverts.interrupted.title"),
					LocalisationManager.Instance.LookupString("adverts.interrupted.body"),
					"Ok");
				PopupManager.LaunchPopup(popup);
			}
		});
	}

	public void OnUnlockEarlyPressed()
	{
		if (waitOnNetwork)
		{
			return;
		}
		// With no level-up time, the remaining time stays zero and the cost is computed from zero.
		TimeSpan remainingTime = TimeSpan.Zero;
		if (ChestCard.LevelUpTime != null)
		{
			remainingTime = ChestCard.LevelUpTime.Time() - MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
		}

		int gemCost = CurrencyUtils.GetGemCostForTime(remainingTime);
		// If the player lacks gems, the offer popup's primary button opens the store scrolled to
		// Gems. The method returns before setting the guard, so no request is sent.
		if (gemCost > MonoSingletonAuto<ProfileManager>.Instance.Gems())
		{
			PopupManager.LaunchPopup(GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.title"),
				LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.desc"),
				LocalisationManager.Instance.LookupString("store.popup.notEnough.button"),
				"Cancel")
				.SetPrimaryButtonAction(() =>
				{
					UIManager man = FindObjectOfType<UIManager>();
					StoreUI.interaction_context = "open_chest_popup.notenoughgems";
					man.ShowNewScreen("Store UI", (ScreenBase sceenBase) =>
					{
						FindObjectOfType<StoreUI>().ScrollToCategory("Gems");
					});
				}), false);
			return;
		}
		waitOnNetwork = true;
		// The popup cannot be dismissed without a response while this purchase is pending.
		CanExitWithNoResponse = false;
		MonoSingletonAuto<ProfileManager>.Instance.RequestPullRegularGacha(ChestCard.IID, true, false, (bool error) =>
		{
			if (!error)
			{
				// Spending analytics are sent only for a non-zero cost, using the cost computed
				// before the request.
				if (gemCost != 0)
				{
					MonoSingletonAuto<Analytics>.Instance.Send(
						AnalyticsEvents.Standard.CurrencySpent(
							"hurry_chest",
							0,
							gemCost,
							1,
							"current_chest"),
						null);
				}

				if (actionCallback != null)
				{
					actionCallback.Invoke();
				}

				CloseButtonPressed();
			}
			waitOnNetwork = false;
			// This is tracked after both successful and failed requests.
			MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(UserAcquisitionEvent.SpentCredits);
		});
	}

	public void OnUnlockEarlyOtherPressed()
	{
		if (waitOnNetwork)
		{
			return;
		}
		// CheckGems prices the chest on its full levelUpTime, not on any remaining time.
		if (!CheckGems())
		{
			return;
		}

		waitOnNetwork = true;
		MonoSingletonAuto<ProfileManager>.Instance.RequestPullRegularGacha(ChestCard.IID, true, false, (bool error) =>
		{
			if (!error)
			{
				// The cost is recomputed the same way as in CheckGems so the analytics event
				// matches the price checked.
				TimeSpan remainingTime = new TimeSpan(0, 0, definition.levelUpTime);
				int gemCost = CurrencyUtils.GetGemCostForTime(remainingTime);
				if (gemCost != 0)
				{
					MonoSingletonAuto<Analytics>.Instance.Send(
						AnalyticsEvents.Standard.CurrencySpent(
							"hurry_chest",
							0,
							gemCost,
							1,
							"other_chest"),
						null);
				}
				if (actionCallback != null)
				{
					actionCallback.Invoke();
				}

				CloseButtonPressed();
			}
			waitOnNetwork = false;
		});
	}

	public void OnUnlockImmediatelyPressed()
	{
		if (waitOnNetwork)
		{
			return;
		}
		if (!CheckGems())
		{
			return;
		}
		waitOnNetwork = true;
		// On success StartGacha runs before the popup closes, so the reward display starts from
		// the data this request stored.
		MonoSingletonAuto<ProfileManager>.Instance.RequestPullRegularGacha(ChestCard.IID, true, true, (bool error) =>
		{
			if (!error)
			{
				StartGacha();
				CloseButtonPressed();
			}
			waitOnNetwork = false;
		});
	}

	/// <summary>
	/// Returns false after launching the not-enough-gems popup; returns true when the full-time
	/// cost is affordable.
	/// </summary>
	private bool CheckGems()
	{
		TimeSpan remainingTime = new TimeSpan(0, 0, definition.levelUpTime);
		int gemCost = CurrencyUtils.GetGemCostForTime(remainingTime);
		if (gemCost > MonoSingletonAuto<ProfileManager>.Instance.Gems())
		{
			PopupManager.LaunchPopup(GenericPopup.LaunchTwoButtonPopup(LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.title"),
				LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.desc"),
				LocalisationManager.Instance.LookupString("store.popup.notEnough.button"),
				"Cancel")
				.SetPrimaryButtonAction(() =>
				{
					UIManager man = FindObjectOfType<UIManager>();
					StoreUI.interaction_context = "open_chest_popup.notenoughgems";
					man.ShowNewScreen("Store UI", (ScreenBase sceenBase) =>
					{
						FindObjectOfType<StoreUI>().ScrollToCategory("Gems");
					});
				}), false);
			return false;
		}
		return true;
	}
	#endregion


	private void StartGacha()
	{
		// If no StartupUI exists in the scene, no reward display is started.
		UI.Screens.StartupUI startup = FindObjectOfType<UI.Screens.StartupUI>();
		if (startup != null)
		{
			// Reward ids come from the profile's raw rewards when they are present; otherwise null
			// is passed on.
			string[] rewardIids = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null
				? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
			startup.UpdateBackendControlledData();
			int unlockTimeSeconds = 0;
			if (ChestCard.LevelUpTime != null)
			{
				// With a level-up time, its span to server time is truncated to whole seconds;
				// otherwise the full levelUpTime is used.
				unlockTimeSeconds = (int)ChestCard.LevelUpTime.SpanToServer().TotalSeconds;
			}
			else
			{
				unlockTimeSeconds = definition.levelUpTime;
			}
			startup.DisplayGatcha(ChestFID, definition, rewardIids, unlockTimeSeconds);
		}
	}

	/// <summary>
	/// The empty override means the base class's interactivity handling does not run for this
	/// popup.
	/// </summary>
	public override void SetInteractive(bool isInteractive)
	{
	}

	/// <summary>
	/// Destroys the object at once instead of running base.Close.
	/// </summary>
	public override void Close()
	{
		Destroy(gameObject);
	}
}
