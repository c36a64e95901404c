// The home screen is shown (and named) "NewStartupUI": the name of its prefab.
global using NewStartupUI = UI.Screens.StartupUI;
using System;
using Data;
using JetBrains.Annotations;
using Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace UI.Screens
{
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using Fabric;
	using log4net;
	using TMPro;
	using UnityEngine.Serialization;
	using UnityEngine.UI;
	using Zeus;
	using Zeus.UI;
	using Debug = UnityEngine.Debug;

	/// <summary>
	/// Home screen controller. SetupScreen resets the visible layout and hooks tutorial flags.
	/// StartScreen picks a diorama index and pulls backend data. UpdateBackendControlledData
	/// redraws chests, season progress and the offer box from the profile. The required CanvasGroup
	/// is cached in SetupScreen and later re-enabled by SetInteractability.
	/// </summary>
	[RequireComponent(typeof(CanvasGroup))]
	public class StartupUI : ScreenBase
	{
		/// <summary>
		/// Shared logger, used to report an unusable server index in OnServerSelected.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(StartupUI));
		private static GameObject activeDiorama;
		/// <summary>
		/// Static, so the value outlives any one instance of this screen. StartScreen writes the
		/// hero-based index here, and it is -1 until then.
		/// </summary>
		private static int activeDioramaIndex = -1;

		/// <summary>
		/// Inspector references whose state SetupChests and SetupQuestChest write. SetupChests
		/// indexes RegularChests in parallel with the array from GetChestPositions, which always
		/// has TotalChestSlots entries, so this array must not hold more than four controllers.
		/// </summary>
		[Header("Chests")]
		public FreeChestController FreeChest;
		public KeyedChestController CastleChest;
		public QuestCompleteButton QuestToClaimButton;
		public RegularChestController[] RegularChests;

		[Space(10f)]
		[Header("Arena")]
		public Transform ArenaOptionsParent;

		[Space(10f)]
		[Header("Season Progress")]
		public TextMeshProUGUI CurrentChips;
		public Slider CurrentChipsProgress;
		/// <summary>
		/// Holds the localised chip requirement of the next season tier, or is empty once no
		/// further tier exists.
		/// </summary>
		public TextMeshProUGUI RemainingSeasonTime;
		public ChestAttachPoint ChestPoint;

		[Space(10f)]
		[Header("Popup Functionality")]
		public GameObject GameWaitingOverlay;
		/// <summary>
		/// The attribute lets Unity load values serialized under the lowercase name into this
		/// field.
		/// </summary>
		[FormerlySerializedAs("errorText")]
		public Text ErrorText;

		[Space(10f)]
		[Header("Offers")]
		[SerializeField]
		private GameObject OfferBox;

		[Header("Gacha Animation Setup")]
		[SerializeField]
		private CanvasGroup carouselCanvasGroup;

		[SerializeField]
		private RectTransform bottomOptions;

		[SerializeField]
		private float bottomOptionsOnscreenPosY;

		[SerializeField]
		private float bottomOptionsOffscreenPosY = -350f;

		[SerializeField]
		private float transitionTime = 0.4f;

		/// <summary>
		/// Added to each unlocking chest's server end time in SetupChests, so with the default of 1
		/// the displayed timer ends one second after the level-up time.
		/// </summary>
		[SerializeField]
		private float gatchaPopupCloseTimeSec = 1f;

		/// <summary>
		/// Guards against overlapping chest pulls. It is set before a pull request and cleared when
		/// the request fails, returns no rewards, or the gacha screen has loaded.
		/// </summary>
		private bool openingChest = false;

		[Space(10f)]
		[Header("Tutorial")]
		[SerializeField]
		public Button BattleButton;

		/// <summary>
		/// Objects deactivated while the tutorial's HideFrontEndUI flag is set. Null entries are
		/// skipped.
		/// </summary>
		[SerializeField]
		private GameObject[] HiddenInTutorial;

		/// <summary>
		/// Buttons made non-interactable while HideFrontEndUI is set. Null entries are skipped.
		/// </summary>
		[SerializeField]
		private Button[] DisabledInTutorial;

		[Space(10f)]
		[Header("")]
		[SerializeField]
		private GameObject dioramaAttachPoint;

		[SerializeField]
		private GameObject[] Dioramas;

		[SerializeField]
		private NewsButtonController newsButton;

		[Header("Audio")]
		[SerializeField]
		private string outroAudioKey = "ui_home_close";

		public TutorialProgressController tutorialProgressController;
		public GameObject[] NotificationBadges;

		private bool isMatchmaking = false;
		private CanvasGroup interactionGroup;
		private bool isGachaRewardScreenOpen = false;

		private bool waitForNetwork = false;
		/// <summary>
		/// Cached the first time the offer box is shown, so initialise runs only once per screen
		/// instance.
		/// </summary>
		private OfferTimer offerTimer = null;

		/// <summary>
		/// Number of persisted chest slots. Each slot is stored under ChestSlotsPref plus its
		/// 1-based index, so the keys run chest_slot1 to chest_slot4.
		/// </summary>
		private const int TotalChestSlots = 4;
		private const string ChestSlotsPref = "chest_slot";

		/// <summary>
		/// Order matters here: base setup supplies the state that ResetState reads, and
		/// interactionGroup must be cached before SetInteractability can touch it in the
		/// default-state branch.
		/// </summary>
		public override void SetupScreen([NotNull] UIState uiState, UIManager uiManager)
		{
			base.SetupScreen(uiState, uiManager);
			interactionGroup = GetComponent<CanvasGroup>();

			// Restores the last chosen server index, defaulting to the index of the Matchmaking
			// entry, and applies it as if it were picked in the menu. OnServerSelected throws if
			// the address it builds is not a valid URI.
			int savedServer = PlayerPrefs.GetInt("SelectedIP", DebugMenuController.IndexForAddress("Matchmaking"));
			this.OnServerSelected(savedServer);

			ResetState();

			// Only the first child object of this UI (the whole MainMenu screen) should be active on load
			for(int i = 0; i < transform.childCount; i++) {
				transform.GetChild(i).gameObject.SetActive(i == 0);
			}

			// Re-enables every regular chest button in the scene, not only those in RegularChests.
			// The tutorial callback below may disable them again.
			RegularChestController[] regularChests = FindObjectsOfType<RegularChestController>();
			foreach (RegularChestController regularChest in regularChests)
			{
				regularChest.GetComponent<Button>().interactable = true;
			}

			if(Tutorial.TutorialController.Instance != null)
			{
				// Subscribes for later changes and applies the current flags at once, so the first
				// layout already matches the tutorial state.
				TutorialController.Instance.OnFlagsChangeSignal += OnTutorialFlagsChange;
				OnTutorialFlagsChange(TutorialController.Instance.GetFlags());
			}

			// Every badge starts hidden each time the screen is set up.
			foreach (GameObject notificationBadge in NotificationBadges)
			{
				notificationBadge.SetActive(false);
			}
				

			// Deep links are processed last, after the screen's own state is in place.
			DeepLinkManager.Instance.ProcessDeepLinks();
		}

		public override void StopScreen(bool clearRenderBuffer)
		{
			// The tutorial progress widget is closed before base teardown runs.
			if (tutorialProgressController != null)
			{
				tutorialProgressController.Close();
			}

			base.StopScreen(clearRenderBuffer);
		}

		/// <summary>
		/// Maps three tutorial flags onto the UI. DeactivateBattleButton disables the battle
		/// button, DisableChests disables every regular chest button found in the scene, and
		/// HideFrontEndUI hides HiddenInTutorial and disables DisabledInTutorial. A cleared flag
		/// re-enables its items, so each call fully reflects the given flags.
		/// </summary>
		private void OnTutorialFlagsChange(TutorialController.StateFlags flags)
		{
			if (BattleButton != null)
			{
				// Masked equality check: true whenever this bit is set, whatever other bits are
				// present.
				bool tutBattleButtonFlag = (flags & TutorialController.StateFlags.DeactivateBattleButton) == TutorialController.StateFlags.DeactivateBattleButton;
				BattleButton.interactable = !tutBattleButtonFlag;
			}

			RegularChestController[] regularChests = FindObjectsOfType<RegularChestController>();
			foreach (RegularChestController regularChest in regularChests)
			{
				bool tutDisableChestsFlag = (flags & TutorialController.StateFlags.DisableChests) == TutorialController.StateFlags.DisableChests;
				regularChest.GetComponent<Button>().interactable = !tutDisableChestsFlag;
			}

			bool tutHideFrontEndUIFlag = (flags & TutorialController.StateFlags.HideFrontEndUI) == TutorialController.StateFlags.HideFrontEndUI;

			foreach (GameObject hiddenObject in HiddenInTutorial)
			{
				if (hiddenObject != null)
				{
					hiddenObject.gameObject.SetActive(!tutHideFrontEndUIFlag);
				}
			}

			foreach (Button disabledButton in DisabledInTutorial)
			{
				if (disabledButton != null)
				{
					disabledButton.interactable = !tutHideFrontEndUIFlag;
				}
			}
		}

		public override void RequestProfileUpdate()
		{
			base.RequestProfileUpdate();
			UpdateBackendControlledData();
		}

		/// <summary>
		/// Invokes the registered backend-update handler synchronously, then redraws the chests,
		/// season info and offer box from the profile. It returns early when no state has been
		/// assigned yet.
		/// </summary>
		public void UpdateBackendControlledData()
		{
			if (state == null)
			{
				return;
			}

			var fetcher = (Action)state.FetchHandler(UIState.EventKeys.UpdateBackendData);
			if (fetcher != null)
			{
				fetcher.Invoke();
			}

			// It is possible that this object has been destroyed during the fetch function. If so, exit the function
			if (this == null)
			{
				return;
			}

			// These three only read profile and manager data, so they run after the fetch handler
			// has had its chance to update it.
			SetupChests();
			SetupSeasonsInfo();
			showOfferBox();
		}

		public void SetWaitingForGameVisibility(bool isVisible)
		{
			GameWaitingOverlay.SetActive(isVisible);
		}

		/// <summary>
		/// Opens the events screen and, once it has loaded, selects its tab with index 1.
		/// </summary>
		public void OpenSeasonsUI()
		{
			UIManager uiManager = FindObjectOfType<UIManager>();
			uiManager.ShowNewScreen("SocialTabs/EventsUI", (sceenBase) =>
			{
				EventsUI eventsUI = FindObjectOfType<EventsUI>();
				eventsUI.OnTabSelected(1);
			});
		}

		/// <summary>
		/// Fills the season widgets from SeasonsManager. A currentTier of -1 means no tier has been
		/// reached: the chest circle is then cleared and progress is measured from 0. Past the last
		/// tier the slider is full and the requirement text is empty.
		/// </summary>
		private void SetupSeasonsInfo()
		{
			SeasonsManager.SeasonDefinitions.Tier currentTier = null;
			if(SeasonsManager.Instance.currentTier != -1)
			{
				currentTier = SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier];
			}
			// The next tier exists only while currentTier + 1 is a valid index, e.g. below 3 with
			// three tiers.
			if(SeasonsManager.Instance.currentTier + 1 < SeasonsManager.Instance.definition.tiers.Length)
			{
				SeasonsManager.SeasonDefinitions.Tier nextTier = SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier + 1];
				RemainingSeasonTime.text = LocalisationManager.Instance.LookupString("wagering.seasons.upgraderequirement.shortened", LocalisationManager.Instance.FormatIntToString(nextTier.reqChips));
			}
			else
			{
				RemainingSeasonTime.text = string.Empty;
			}

			// Chest Circle
			if(currentTier != null)
			{
				ChestCardDefinition def = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(currentTier.reward);
				ChestPoint.AttachChest(def);
				ChestPoint.gameObject.SetActive(true);
			}
			else
			{
				ChestPoint.Clear();
			}

			// Slider Chests
			SeasonsManager.SeasonDefinitions.Tier nextSliderTier = null;
			if(SeasonsManager.Instance.definition.tiers.Length > SeasonsManager.Instance.currentTier + 1)
			{
				nextSliderTier = SeasonsManager.Instance.definition.tiers[SeasonsManager.Instance.currentTier + 1];
			}

			CurrentChips.text = LocalisationManager.Instance.FormatIntToString(SeasonsManager.Instance.seasonInfo.CurrentHighScore);
			if(nextSliderTier == null)
			{
				// We've cleared all tiers
				CurrentChipsProgress.value = 1;
			}
			else
			{
				int prevTierValue = currentTier != null ? currentTier.reqChips : 0;
				// Progress is measured between the current and next tier. With reqChips of 100 and
				// 250 and a high score of 175, (175-100)/(250-100) = 0.5. The cast makes the
				// division floating point.
				float chipProgress = (float)(SeasonsManager.Instance.seasonInfo.CurrentHighScore - prevTierValue) / (nextSliderTier.reqChips - prevTierValue);
				// A floor of 0.1 keeps some fill visible right after reaching a tier, e.g. at
				// exactly 100 chips above.
				CurrentChipsProgress.value = Mathf.Max(chipProgress, 0.1f);

				ChestCardDefinition def = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(nextSliderTier.reward);
			}
		}

        /// <summary>
        /// Shows the starter bundle box only when all of these hold: the profile has that offer
        /// card, the card's Value is 0 or less, its first timestamp is not in the past, and the
        /// tutorial is not hiding front-end UI.
        /// </summary>
        private void showOfferBox()
        {
            bool show = true;
			MetaCard offerCard = MonoSingletonAuto<ProfileManager>.Instance.CardByFriendlyID("offer", "offerStarterBundle");
			if (offerCard == null)
			{
				show = false;
			}
			else if (offerCard.Value > 0)
			{
				show = false;
			}
			else if (offerCard.TimeStamps[0].IsInThePast())
			{
				show = false;
			}

			bool tutHideFrontEndUIFlag = (TutorialController.Instance.GetFlags() & TutorialController.StateFlags.HideFrontEndUI) == TutorialController.StateFlags.HideFrontEndUI;

			OfferBox.SetActive(show && tutHideFrontEndUIFlag == false);

			// The timer is looked up only while offerTimer is unset, so initialise receives the
			// offer end time once. Later calls only toggle the box.
			if(show && tutHideFrontEndUIFlag == false && offerTimer == null)
			{
				offerTimer = OfferBox.GetComponentInChildren<OfferTimer>();
				if(offerTimer != null)
                {
                    offerTimer.initialise(offerCard.TimeStamps[0].Time());
                }
            }
        }

		private void SetupChests()
		{
			// Get Free Chest
			// Tutorial has breaks in it while the player watches the map loaded, during which no player 
			// profile actions (open offer chest, loaded free chest save) should be possible. 
			// We can check if the tutorial is in a state that waits for the map to load, but the tutorial wasn't completed.
			if (!TutorialController.TutorialNotComplete(MonoSingletonAuto<ProfileManager>.Instance.GetProfile()) ||
				(TutorialController.Instance != null && !TutorialController.Instance.CheckFlags(TutorialController.StateFlags.HideFrontEndUI)))
			{
				DateTime serverTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
				List<MetaCard> freeGachaCards = MonoSingletonAuto<ProfileManager>.Instance.Cards("misc").Where(c => c.FID == "miscFreeGacha_0").ToList();

				// Find which of these cards in misc deck are unlocked
				bool isFreeChestAvailable = freeGachaCards.Count == 0;

				if (this == null)
				{
					return;
				}

				// Update the view of the free chest in the scene
				FreeChest.State = isFreeChestAvailable ? ChestController.ChestState.Empty : ChestController.ChestState.Unlocked;
				// The free chest is shown only when the profile holds at least one miscFreeGacha_0
				// card. With none, it is set Empty and hidden.
				FreeChest.gameObject.SetActive(!isFreeChestAvailable);
				if (!isFreeChestAvailable)
				{
					// Tutorialised Card can't level up, so set a possible free chest time to check against second chest
					FreeChest.UnlockTime = freeGachaCards.Any(c => c.LevelUpTime == null) ? DateTime.Now.AddYears(-1) : freeGachaCards.Min(c => c.LevelUpTime.Time());

					// Set second free chest time as the other card. If both can't level up, set a count just to prevent the players from opening
					FreeChest.UnlockTime2 = freeGachaCards.TrueForAll(c => c.LevelUpTime == null) ? DateTime.Now.AddYears(-1) : freeGachaCards.Where(c => c.LevelUpTime != null).Max(c => c.LevelUpTime.Time());

					// Example: with two cards levelling up at T+5 min and T+20 min, UnlockTime is
					// T+5 min and UnlockTime2 is T+20 min. A card without LevelUpTime makes
					// UnlockTime a year in the past.
					FreeChest.UpdateView();
					FreeChest.OnOpen += OpenFreeGacha;
				}

				// The quest or castle chest is refreshed only under the same tutorial condition as
				// the free chest.
				SetupQuestChest();
			}
			// Find all chests in the user's collection
			List<MetaCard> chests = MonoSingletonAuto<ProfileManager>.Instance.GetCards("chest");
			// If one of the chests completes, we should check if we can pop any others because we only allow one chest unlocking at a time
			Action onTimerReachedZero = () =>
			{
				// Uses the chest list captured in this SetupChests call. A chest may begin
				// unlocking only when no chest in that list has a LevelUpTime.
				foreach (RegularChestController chestController in RegularChests)
				{
					chestController.CanUnlock = chests.All(c => c.LevelUpTime == null);
				}
			};
			// Returns exactly TotalChestSlots entries, with null for each empty slot.
			MetaCard[] chestsInSlot = GetChestPositions(chests);
			// Update the displayed regular chests
			for(int chestIndex = 0; chestIndex < RegularChests.Length; chestIndex++)
			{
				if (chestsInSlot[chestIndex] != null)
				{
					MetaCard currentChest = chestsInSlot[chestIndex];
					RegularChests[chestIndex].Chest = currentChest;
					// Work out what state the chest is in
					if (string.IsNullOrEmpty(CardDefinitionManager.Instance.CardDefinition(currentChest.FID).levelUpID))
					{
						// Chest can't be unlocked, i.e. it is a tutorial chest, only state possible is unlocked
						RegularChests[chestIndex].State = ChestController.ChestState.Unlocked;
					}
					else
					{
						// A LevelUpTime means the unlock timer has started; without one, the chest
						// shows its full unlock duration instead.
						if (currentChest.LevelUpTime != null)
						{
							RegularChests[chestIndex].State = ChestController.ChestState.Unlocking;
							RegularChests[chestIndex].UnlockTime = currentChest.LevelUpTime.Time().AddSeconds(gatchaPopupCloseTimeSec);
						}
						else
						{
							RegularChests[chestIndex].State = ChestController.ChestState.Locked;
							ChestCardDefinition chestDef = CardDefinitionManager.Instance.CardDefinition<ChestCardDefinition>(currentChest.FID);
							// The definition's levelUpTime is in seconds, so 3600 gives a one-hour
							// duration.
							RegularChests[chestIndex].UnlockDuration = new TimeSpan(0, 0, chestDef.levelUpTime);
						}
						RegularChests[chestIndex].UpdateView();
						// Allows at most one chest unlocking at a time: any chest with a running
						// timer blocks all the others.
						RegularChests[chestIndex].CanUnlock = chests.All(c => c.LevelUpTime == null);
						RegularChests[chestIndex].onTimerReachedZero += onTimerReachedZero;
					}
				}
				else
				{
					// No chest at that slot, set empty state
					RegularChests[chestIndex].State = ChestController.ChestState.Empty;
					RegularChests[chestIndex].UpdateView();
				}

				// Removing before adding keeps a single subscription per handler, even though
				// SetupChests runs on every backend refresh.
				RegularChests[chestIndex].OnChestOpen -= OpenRegularGacha;
				RegularChests[chestIndex].OnChestOpen += OpenRegularGacha;
				RegularChests[chestIndex].OnChestUnlock -= UnlockRegularGacha;
				RegularChests[chestIndex].OnChestUnlock += UnlockRegularGacha;
				RegularChests[chestIndex].UpdateView();
			}
		}

		/// <summary>
		/// Shows the claim button for a completed, unclaimed quest, checking the shield quest
		/// before the regular quest list. Otherwise it shows the keyed castle chest with its key
		/// count and cost. A chosen shield quest has its RewardType overwritten with shieldChest.
		/// </summary>
		private void SetupQuestChest()
		{
			Quest[] quests = MonoSingletonAuto<QuestManager>.Instance.getQuests();
			Quest completeQuest = null;
			// Check shield quest first as it is time pressured
			Quest shieldQuest = MonoSingletonAuto<QuestManager>.Instance.updateShieldQuestData();
			if (shieldQuest.Progress >= shieldQuest.TargetAmount && !shieldQuest.Claimed)
			{
				completeQuest = shieldQuest;
				completeQuest.RewardType = "shieldChest";
			}
			// Check if reward quest
			if (quests != null && completeQuest == null)
			{
				foreach (Quest quest in quests)
				{
					if (quest.Progress >= quest.TargetAmount && !quest.Claimed)
					{
						completeQuest = quest;
						break;
					}
				}
			}
			if (completeQuest != null)
			{
				QuestToClaimButton.gameObject.SetActive(true);
				CastleChest.gameObject.SetActive(false);
				QuestToClaimButton.SetData(completeQuest);
			}
			else
			{
				DateTime serverTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
				MetaCard gachaCard = MonoSingletonAuto<ProfileManager>.Instance.CardByFriendlyID("misc", "miscKeyedGacha_0");
				int keyCost = 10;
				// The first levelUpCost entry is split on ':' and its second part is parsed, so an
				// entry like x:15 gives a cost of 15. With no entries the cost stays 10, and
				// int.Parse throws on non-numeric text.
				string[] costStrings = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition("miscKeyedGacha_0").levelUpCost;
				if (costStrings.Length >= 1)
				{
					keyCost = int.Parse(costStrings[0].Split(':')[1]);
				}
				// The chest stays locked while the card's level-up time is still after server
				// time, and then shows that time.
				if (gachaCard != null && gachaCard.LevelUpTime != null && gachaCard.LevelUpTime.Time() > serverTime)
				{
					CastleChest.State = ChestController.ChestState.Locked;
					CastleChest.UnlockTime = gachaCard.LevelUpTime.Time();
				}
				else
				{
					long commodity = MonoSingletonAuto<ProfileManager>.Instance.Commodity("commodityKey");
					// Otherwise the chest unlocks once the key count reaches the cost. With 7 keys
					// and a cost of 10, it stays Locked and shows 7 of 10.
					CastleChest.State = commodity >= keyCost ? ChestController.ChestState.Unlocked : ChestController.ChestState.Locked;
					CastleChest.QtyObtained = (int)commodity;
				}
				CastleChest.QtyRequired = keyCost;
				CastleChest.OnOpen += OpenKeyedGacha;
				CastleChest.UpdateView();
			}
		}

		/// <summary>
		/// Keeps each chest in the same slot across sessions by storing its IID string per slot.
		/// Recorded chests keep their slot, and new chests take the first empty slot in deck order.
		/// Chests that find no free slot are left out. Slots whose chest is gone are cleared and
		/// written back on every call.
		/// </summary>
		private MetaCard[] GetChestPositions(List<MetaCard> chestsInDeck)
		{
			// Default of 4 chest slots
			string[] chestSlotIds = new string[TotalChestSlots];
			for (int i = 0; i < TotalChestSlots; i++)
			{
				chestSlotIds[i] = PlayerPrefsHelper.ReadString(ChestSlotsPref + (i + 1), string.Empty);
			}

			MetaCard[] chestsInSlot = new MetaCard[TotalChestSlots];

			List<MetaCard> chestsWithoutSlot = new List<MetaCard>();

			// Find out which chests have slots and which don't
			foreach (MetaCard chestCard in chestsInDeck)
			{
				bool hasSlot = false;
				for (int slotIndex = 0; slotIndex < chestSlotIds.Length; slotIndex++)
				{
					// IIDs are compared by their string form, the same form that is written to the
					// prefs.
					if (chestCard.IID.ToString().Equals(chestSlotIds[slotIndex]))
					{
						chestsInSlot[slotIndex] = chestCard;
						hasSlot = true;
						break;
					}
				}
				if (!hasSlot)
				{
					chestsWithoutSlot.Add(chestCard);
				}
			}

			// Add any new chests to empty slots
			foreach (MetaCard chestCard in chestsWithoutSlot)
			{
				for (int slotIndex = 0; slotIndex < chestSlotIds.Length; slotIndex++)
				{
					// A slot still holding the ID of a chest that has left the deck is not empty
					// yet, so it is not reused in this call. It is cleared below and becomes free
					// on the next call.
					if (string.IsNullOrEmpty(chestSlotIds[slotIndex]))
					{
						chestSlotIds[slotIndex] = chestCard.IID.ToString();
						chestsInSlot[slotIndex] = chestCard;
						break;
					}
				}
			}

			// Check that all chests still have cards and clear those that don't
			for (int slotIndex = 0; slotIndex < chestSlotIds.Length; slotIndex++)
			{
				if (chestsInSlot[slotIndex] == null)
				{
					chestSlotIds[slotIndex] = string.Empty;
				}
				PlayerPrefsHelper.WriteString(ChestSlotsPref + (slotIndex + 1), chestSlotIds[slotIndex]);
			}
			// Flushes the slot assignments to disk at once.
			PlayerPrefs.Save();

			return chestsInSlot;
		}

		/// <summary>
		/// Runs each time the screen is shown. It resets error and interactability, labels the
		/// navbar "Home", picks the diorama index from the active hero, polls, refreshes backend
		/// data and then updates the tutorial progress widget.
		/// </summary>
		public override void StartScreen()
		{
			base.StartScreen();
			ResetState();

			// Update the profile bar
			var onNavbarUpdateFunc = (Action<string>)state.FetchHandler(UIState.EventKeys.UpdateNavbar);
			onNavbarUpdateFunc.Invoke("Home");

			// Select diorama based on the hero
			int selected = 0;
			string fid = MonoSingletonAuto<ProfileManager>.Instance.GetActiveHeroCard().FID;
			// Only the hero FID part before the first underscore is matched, so heroOrk_3 gives
			// index 2. An unknown hero keeps index 0.
			switch (fid.Split(new char[] { '_' })[0])
			{
				case ("heroCryptLord"):
					selected = 0;
					break;
				case ("heroFireElf"):
					selected = 1;
					break;
				case ("heroOrk"):
					selected = 2;
					break;
				case ("heroHighcrest"):
					selected = 3;
					break;
			}
			Debug.Log("Creating Diorama from Disk");
			activeDioramaIndex = selected;

			// Polling runs first, so the following redraw reads the freshest profile data
			// available.
			RoutinePolling.PerformRegularPoll();
			UpdateBackendControlledData();

			if (!TutorialController.Instance.isTutorialFinished())
			{
				// A ratio of exactly 1 means every required tutorial game is won, so the progress
				// widget closes. Otherwise it opens, animated only when TutorialAnimateProgress is
				// set.
				if((float)TutorialController.Instance.GamesWon / (float)TutorialController.Instance.maxGamesToWin == 1f)
                {
					tutorialProgressController.Close();
				}
				else
                {
					tutorialProgressController.StartEntry(TutorialController.Instance.CheckFlags(TutorialController.StateFlags.TutorialAnimateProgress));
				}
			}
		}

		public void OnOfferButtonPressed()
		{
			var navigateTo = state.FetchHandler(UIState.EventKeys.NavigateToScreen) as Action<string, UIManager.OnScreenLoaded>;
			if (navigateTo != null)
			{
				navigateTo("Store UI", null);
			}
		}

		/// <summary>
		/// Profile and state changes only refresh interactability. A change to ErrorList drains the
		/// whole list into one newline-separated message, trimmed so it ends without a trailing
		/// newline.
		/// </summary>
		protected override void StateChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "UserProfile":
					SetInteractability();
					break;
				case "CurrentState":
					SetInteractability();
					break;
				case "ErrorList":
					string errorMessage = string.Empty;

					while (state.ErrorList.Count > 0)
					{
						errorMessage += state.FetchError() + Environment.NewLine;
					}
					ShowErrorMessage(errorMessage.Trim());
					break;
			}
		}

		private void ResetState()
		{
			ErrorText.text = string.Empty;
			SetInteractability();
		}

		/// <summary>
		/// A non-default state shows a cleared error text and the waiting overlay. The default
		/// state re-enables the canvas group and hides both. The implicit bool checks are false for
		/// null or destroyed Unity objects.
		/// </summary>
		private void SetInteractability()
		{
			if (state.CurrentState != default(State))
			{
				if (ErrorText)
				{
					ErrorText.text = string.Empty;
					ErrorText.gameObject.SetActive(true);
				}

				if (GameWaitingOverlay)
				{
					GameWaitingOverlay.SetActive(true);
				}
			}
			else
			{
				interactionGroup.interactable = true;
				if (ErrorText)
				{
					ErrorText.gameObject.SetActive(false);
				}
				if (GameWaitingOverlay)
				{
					GameWaitingOverlay.SetActive(false);
				}
			}
		}

		[PublicAPI]
		public void JoinGameButtonPressed()
		{
			// Normally navigates to arena selection. When the tutorial sets
			// OverrideJoinGameButton, it launches the tutorial game directly instead.
			if (TutorialController.Instance == null || !TutorialController.Instance.CheckFlags(TutorialController.StateFlags.OverrideJoinGameButton)) {
				var navigateTo = state.FetchHandler(UIState.EventKeys.NavigateToScreen) as Action<string, UIManager.OnScreenLoaded>;
				if (navigateTo != null)
				{
					navigateTo("ArenaSelectUI", null);
				}
			}
			else
			{
				StartCoroutine(CommenceTutorialGameLaunch());
			}
		}

		/// <summary>
		/// Waits for the additive scene load to finish, so FindObjectOfType can find the launcher
		/// controller that scene provides.
		/// </summary>
		private IEnumerator CommenceTutorialGameLaunch()
		{
			// Load game launch scene
			yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);

			// Connect to the game server
			GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();
			controller.JoinTutorialGame();
		}

		private IEnumerator CommenceGameLaunch()
		{
			// Load game launch scene
			yield return SceneManager.LoadSceneAsync("GameLauncher", LoadSceneMode.Additive);

			// Connect to the game server
			GameLaunchFlowController controller = FindObjectOfType<GameLaunchFlowController>();

			// UseMatchmakingServer is set by OnServerSelected from the saved or chosen server
			// entry.
			if (DataStore.Instance.DebugSettings.UseMatchmakingServer)
			{
				controller.JoinMatchmaking(0);
			}
			else
			{
				controller.JoinGame(0);
			}
		}

		[PublicAPI]
		public void CancelJoinGameButtonPressed()
		{
			// Does nothing when no launcher scene is loaded.
			GameLaunchFlowController flowController = FindObjectOfType<GameLaunchFlowController>();
			if (flowController != null)
			{
				flowController.CancelMatchmaking();
			}
		}

		/// <summary>
		/// Navigates to the deck builder screen
		/// </summary>
		[PublicAPI]
		public void DeckButtonPressed()
		{
			var navigateTo = state.FetchHandler(UIState.EventKeys.NavigateToScreen) as Action<string, UIManager.OnScreenLoaded>;
			if (navigateTo != null)
			{
				navigateTo("DeckSelectionUI", null);
			}
			
		}

		/// <summary>
		/// Reactivates the text object if needed, since SetInteractability hides it in the default
		/// state.
		/// </summary>
		private void ShowErrorMessage(string message)
		{
			if (ErrorText)
			{
				if (!ErrorText.gameObject.activeSelf)
				{
					ErrorText.gameObject.SetActive(true);
				}
				ErrorText.text = message;
			}
		}

		/// <summary>
		/// Pulls the free chest. Navigation is blocked and openingChest is set while the request
		/// runs. On success with rewards, the gacha screen opens with the free chest definition and
		/// clears openingChest once loaded. Navigation is restored here only on failure or null
		/// rewards. Data is refreshed in every case.
		/// </summary>
		[PublicAPI]
		public void OpenFreeGacha()
		{
			if (openingChest)
			{
				return;
			}

			uiManager.PreventMove();
			openingChest = true;
			MonoSingletonAuto<ProfileManager>.Instance.RequestPullFreeGacha("miscFreeGacha_0", (errorOccurred) =>
			{
				if (!errorOccurred)
				{
					string[] rewards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
					if (rewards != null)
					{
						Debug.Log(string.Join(",", rewards));
						ChestCardDefinition chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition("chestArena0Free_1") as ChestCardDefinition;
						DisplayGatcha("free_chest", chestDef, rewards, 0, () =>
												{
													openingChest = false;
												});
					}
					else
					{
						Debug.Log("Null Rewards");

						openingChest = false;
						uiManager.RestoreMove();
					}
				}
				else
				{
					openingChest = false;
					uiManager.RestoreMove();
				}
				UpdateBackendControlledData();
			});
		}

		/// <summary>
		/// Same flow as OpenFreeGacha, but it pulls the keyed chest card and shows the shield chest
		/// definition.
		/// </summary>
		[PublicAPI]
		public void OpenKeyedGacha()
		{
			if (openingChest)
			{
				return;
			}
			uiManager.PreventMove();
			openingChest = true;
			MonoSingletonAuto<ProfileManager>.Instance.RequestPullFreeGacha("miscKeyedGacha_0", (errorOccurred) =>
			{
				if (!errorOccurred)
				{
					string[] rewards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
					if (rewards != null)
					{
						Debug.Log(string.Join(",", rewards));
						CardDefinition rewardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(rewards[0]);
						ChestCardDefinition chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition("chestArena0Shield_1") as ChestCardDefinition;
						DisplayGatcha("shield_chest", chestDef, rewards, 0, () =>
												{
													openingChest = false;
												});
					}
					else
					{
						Debug.Log("Null Rewards");

						openingChest = false;
						uiManager.RestoreMove();
					}
				}
				else
				{
					openingChest = false;
					uiManager.RestoreMove();
				}
				UpdateBackendControlledData();
			});
		}

		/// <summary>
		/// When forceGacha is set, it asks for confirmation to open a chest other than the
		/// unlocking one. On confirm, it refreshes data and shows the rewards, reporting the
		/// seconds skipped: the remaining time, or the full duration if the timer never started,
		/// e.g. 3600. Otherwise it confirms starting the unlock and then refreshes.
		/// </summary>
		[PublicAPI]
		public void UnlockRegularGacha(MetaID iid, bool forceGacha)
		{
			MetaCard cardInst = MonoSingletonAuto<ProfileManager>.Instance.Card("chest", iid);
			ChestCardDefinition chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(cardInst.FID) as ChestCardDefinition;
			if (forceGacha)
			{
				// Open the popup confirming the players desire to open early
				PopupManager.LaunchPopup(ChestPopupController.LaunchForOpeningOtherEarly(cardInst).OnActionPerformed(() =>
				{
					string[] rewards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
					UpdateBackendControlledData();
					int skippedSeconds = 0;
					if (cardInst.LevelUpTime != null)
					{
						skippedSeconds = (int)cardInst.LevelUpTime.SpanToServer().TotalSeconds;
					}
					else
					{
						skippedSeconds = chestDef.levelUpTime;
					}
					DisplayGatcha(cardInst.FID, chestDef, rewards, skippedSeconds);
				}));
			}
			else
			{
				PopupManager.LaunchPopup(ChestPopupController.LaunchForBeginningUnlock(cardInst).OnActionPerformed(UpdateBackendControlledData));
			}
		}

		/// <summary>
		/// With forceOpen, the chest must already be unlocking, since its remaining time is read
		/// before the confirmation popup opens. Without it, a guarded pull request runs. On success
		/// it refreshes and shows the gacha screen; on error it restores navigation. openingChest
		/// is cleared either way.
		/// </summary>
		[PublicAPI]
		public void OpenRegularGacha(MetaID iid, bool forceOpen)
		{
			MetaCard cardInst = MonoSingletonAuto<ProfileManager>.Instance.Card("chest", iid);
			ChestCardDefinition chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(cardInst.FID) as ChestCardDefinition;
			if (forceOpen)
			{
				// Open the popup confirming the players desire to open early
				int skippedSeconds = (int)cardInst.LevelUpTime.SpanToServer().TotalSeconds;
				PopupManager.LaunchPopup(ChestPopupController.LaunchForOpeningEarly(cardInst).OnActionPerformed(() =>
				{
					string[] rewards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
					UpdateBackendControlledData();
					DisplayGatcha(cardInst.FID, chestDef, rewards, skippedSeconds);
				}));
			}
			else
			{
				if (openingChest)
				{
					return;
				}
				openingChest = true;
				uiManager.PreventMove();
				MonoSingletonAuto<ProfileManager>.Instance.RequestPullRegularGacha(iid, false, false, (error) =>
				{
					string[] rewards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
					if (!error)
					{
						UpdateBackendControlledData();
						DisplayGatcha(cardInst.FID, chestDef, rewards, 0);
					}
					else
					{
						uiManager.RestoreMove();
					}
					openingChest = false;
				});
			}
		}

		/// <summary>
		/// Analytics receive the reward array passed in. The gacha screen instead re-reads
		/// VeryRawRewards once it has loaded, and the callback runs after the sequence starts.
		/// </summary>
		public void DisplayGatcha(string type, ChestCardDefinition chestDef, string[] rewardAndQuantityCards, int skippedSeconds, Action onGachaScreenLoaded = null)
		{
			// Send analytics
			MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Metagame.ChestOpened(type, rewardAndQuantityCards, skippedSeconds, "gatcha"));
			UIManager uiManager = FindObjectOfType<UIManager>();
			uiManager.ShowNewScreen("GachaScreenUI", (screenBase) =>
			{
				GachaScreenUI gachaScreen = FindObjectOfType<GachaScreenUI>();
				string[] rewards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
				gachaScreen.StartGachaSequence(chestDef, rewards);
				if (onGachaScreenLoaded != null) {
					onGachaScreenLoaded();
				}
			});
		}

		/// <summary>
		/// Opening the news also clears the button badge and the manager's waiting flag.
		/// </summary>
		public void OpenNews()
		{
			PopupManager.LaunchPopup(NewsPopup.Launch());
			newsButton.SetBadgeState(false);
			MonoSingletonAuto<NewsManager>.Instance.SetNewsWaiting(false);
		}

		public void OpenAchievment()
		{
			PopupManager.LaunchPopup(AchievementPopupController.Launch());
		}

		public void OpenFriends()
		{
			uiManager.OpenFromNavbar("SocialTabs/FriendsScreenRoot", null);
		}

		/// <summary>
		/// Posts the outro audio event to the Fabric event manager.
		/// </summary>
		[PublicAPI]
		public void PlayOutroSound()
		{
			EventManager.Instance.PostEvent(outroAudioKey);
		}

		[PublicAPI]
		public void PlayDioramaOutro()
		{
		}

		/// <summary>
		/// Re-evaluated every frame, so the offer box hides as soon as the offer expires, is
		/// bought, or the tutorial hides the front end.
		/// </summary>
		public void Update()
		{
			this.showOfferBox();
		}

		/// <summary>
		/// Always clears UseMatchmakingServer first. Entries with an empty key or a Header value
		/// are logged and skipped without saving the index. Otherwise Matchmaking enables
		/// matchmaking, Localhost uses localhost, a value containing a dot is used as the host, and
		/// a bare name gets the local domain suffix. All hosts use the same port.
		/// </summary>
		[PublicAPI, Localizable(false)]
		public void OnServerSelected(int index)
		{
			Data.DataStore.Instance.DebugSettings.UseMatchmakingServer = false;
			var selectedServer = DebugMenuController.AddressForIndex(index);
			if (selectedServer.Key == string.Empty)
			{
				Logger.Error("Invalid server selected");
				return;
			}
			if(selectedServer.Value == "Header")
			{
				Logger.Error("Invalid server selected");
				return;
			}
			if (selectedServer.Key == "Matchmaking")
			{
				Data.DataStore.Instance.DebugSettings.UseMatchmakingServer = true;
			}
			else if (selectedServer.Key == "Localhost")
			{
				OnEndIPAddressEdit("localhost:4530");
			}
			else if (selectedServer.Value.Contains("."))
			{
				OnEndIPAddressEdit(string.Format("{0}:4530",selectedServer.Value));
			}
			else
			{
				OnEndIPAddressEdit(string.Format("{0}.Dravetor.local:4530", selectedServer.Value));
			}

			PlayerPrefs.SetInt("SelectedIP", index);
			PlayerPrefs.Save();
		}

		private void OnEndIPAddressEdit(string text)
		{
			var uriString = string.Format("tcp://{0}", text);
			if(System.Uri.IsWellFormedUriString(uriString, System.UriKind.Absolute))
			{
				Data.DataStore.Instance.DebugSettings.RealtimeServerAddress = text;
			}
			else
			{
				throw new ArgumentException("Server URL provided is not a valid URI");
			}
		}
	}
}
