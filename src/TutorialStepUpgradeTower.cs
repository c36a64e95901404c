/*
 * Runs a front-end tutorial that takes the player into the deck screen, points at one upgradeable
 * tower card and waits through its upgrade and ceremony. Execute waits for NewStartupUI, builds
 * stepMap and runs the coroutine for currentStep until currentStep reaches NUMBER_OF_STEPS. Each
 * step advances currentStep itself or jumps to Complete. HighlightCard stores the card-stats popup
 * in upgradePopup, which PresentUpgradeTips then locks and watches until it goes away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.MiniJSON;
using ZALVATIA;
using UnityEngine;
using UI.Screens;
using UnityEngine.UI;
using log4net;
using Zeus.UI;
using Tutorial;
using Object = UnityEngine.Object;
using UIManager = Zeus.UI.UIManager;

public class TutorialStepUpgradeTower : FrontendTutorialStep
{
	private static readonly ILog logger = LogManager.GetLogger(typeof(TutorialStepUpgradeCard));

	/// <summary>
	/// Only deck cards whose cardType equals this value can be picked in HighlightCard.
	/// </summary>
	[SerializeField]
	private UI.DeckCardController.Type cardType = UI.DeckCardController.Type.Commodity;
	[SerializeField] private string cardToUpgradeName = string.Empty;
	
	/// <summary>
	/// dialogueDesc1 is shown while pointing at the Deck button, and dialogueDesc2 while pointing
	/// at the chosen card.
	/// </summary>
	[SerializeField]
	private TutorialDialogueDesc dialogueDesc1;

	[SerializeField]
	private TutorialDialogueDesc dialogueDesc2;

	/// <summary>
	/// The funnel triggers sent in this class are UpgradeInDeckPrompted, InDeckScreenForUpgrade and
	/// TapCardToUpgradePrompted.
	/// </summary>
	[SerializeField]
	private FunnelEvents UpgradeInDeckPrompted = FunnelEvents.ManageTowersInDeckPrompted;
	[SerializeField]
	private FunnelEvents InDeckScreenForUpgrade = FunnelEvents.InDeckScreenForTowerManagement;
	
	[SerializeField]
	private FunnelEvents TapCardToUpgradePrompted = FunnelEvents.TapTowerToUpgradePromted;
	[SerializeField]
	private FunnelEvents TappedCardToUpgrade = FunnelEvents.TappedTowerToUpgrade;
	
	[SerializeField]
	private FunnelEvents PressUpgradePrompted = FunnelEvents.PressUpgradePrompted;
	[SerializeField]
	private FunnelEvents UpgradeButtonPressed = FunnelEvents.TowerUpgradeButtonPressed;
	[SerializeField]
	private FunnelEvents UpgradeUIClosed = FunnelEvents.TowerUpgradeUIClosed;
	[SerializeField]
	private FunnelEvents InfoPopupClosed = FunnelEvents.InfoPopupClosed;

	private readonly Vector3 cardOffset = new Vector3(-2f, -0.12f);

	public override string StepName { get { return "Upgrade a Card"; } }

	// 'Gamey bits, increment this and add to stepmap when adding steps
	enum Steps
	{
		/// <summary>
		/// Steps advance with currentStep++, so this order is the play order and Setup must stay 0.
		/// </summary>
		Setup = 0,
		WaitForDeckScreen,
		HighlightCard,
		PresentUpgradeTips,
		UpgradeCeremony,
		Complete,
		NUMBER_OF_STEPS,
	}

	private Steps currentStep;
	private DeckSelectionUI deckScreen;
	/// <summary>
	/// Assigned by HighlightCard when the card-stats popup opens, and polled by PresentUpgradeTips
	/// until it compares equal to null.
	/// </summary>
	private Deck_CardStatsPopup upgradePopup;

	/// <summary>
	/// Each pass runs the current step's coroutine to its end. A step that left currentStep
	/// unchanged would run again.
	/// </summary>
	public override IEnumerator Execute(Action earlyComplete)
	{
		yield return base.Execute(earlyComplete);
		
		yield return WaitForScreen("NewStartupUI");

		BuildSteps();
		
		currentStep = Steps.Setup;
		while (currentStep < Steps.NUMBER_OF_STEPS)
		{
			Func<IEnumerator> currentStepMethod = stepMap[currentStep];
			yield return currentStepMethod.Invoke();
		}
	}

	/// <summary>
	/// Static, so it holds delegates bound to whichever instance last called BuildSteps. Every
	/// Steps value below NUMBER_OF_STEPS needs an entry.
	/// </summary>
	static Dictionary<Steps, Func<IEnumerator>> stepMap;
	void BuildSteps()
	{
		stepMap = new Dictionary<Steps, Func<IEnumerator>>()
		{
			{Steps.Setup, Setup},
			{Steps.WaitForDeckScreen, WaitForDeckScreen},
			{Steps.HighlightCard, HighlightCard},
			{Steps.PresentUpgradeTips, PresentUpgradeTips},
			{Steps.UpgradeCeremony, UpgradeCeremony},
			{Steps.Complete, Complete},
		};
	}

	/// <summary>
	/// When no card from Cards("tower") passes EvaluateMetacardForUpgrade, the result is set to
	/// completed and the sequence jumps to Complete. Back-button escape stays off until Complete
	/// runs.
	/// </summary>
	IEnumerator Setup()
	{
		UIManager.canEsacpeWithBack = false;
		TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);
		
		MetaCard[] creepCards = MonoSingletonAuto<ProfileManager>.Instance.Cards("tower");
		
		bool shouldContinue = creepCards.Count(EvaluateMetacardForUpgrade) > 0;
		if (!shouldContinue)
		{
			Result = TutorialController.StepResult.Completed;
			currentStep = Steps.Complete;
			yield break;
		}

		currentStep++;
		yield return null;
	}
	
	IEnumerator WaitForDeckScreen()
	{
		yield return new WaitForEndOfFrame();

		// If the deck screen is already open, the prompt is skipped and the step only advances.
		if (uiManager.currentScreen != "DeckSelectionUI")
		{
			TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc1
				, false
				, false
			);
			StateFlags = StateFlags & ~TutorialController.StateFlags.DisableObjectives;
			TutorialController.Instance.SetFlags(StateFlags);
			
			var navbar = GameObject.FindObjectOfType<NavbarController>();
			var deckButton = navbar.transform.Find("Deck");
			PointAt(deckButton, TutorialPointer.States.UpRight, NavBarOffset);

			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(
				AnalyticsEvents.Funnel.FunnelTrigger(UpgradeInDeckPrompted)
			);

			// The outro starts on the first loading screen, and WaitForScreen then waits for the
			// deck screen itself.
			while (!uiManager.isLoadingScreen())
			{
				//Check for loading screen, cause it's waaaay faster than waiting for screen to change sometimes
				yield return null;
			}

			TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
			
			yield return WaitForScreen("DeckSelectionUI");
		}
		
		currentStep++;
	}

	IEnumerator HighlightCard()
	{
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(
			AnalyticsEvents.Funnel.FunnelTrigger(InDeckScreenForUpgrade)
		);

		// Adds DisableNavBar, which stays set in StateFlags for the remaining steps.
		StateFlags = StateFlags | TutorialController.StateFlags.DisableNavBar;
		TutorialController.Instance.SetFlags(StateFlags);

		pointerInstance.State = TutorialPointer.States.None;
		
		deckScreen = GameObject.FindObjectOfType<DeckSelectionUI>();
		if (deckScreen != null)
		{
			deckScreen.DisableButtonsForTutorial();
		}

		// Turns off every card that has a cardReference before one is chosen. Cards without a
		// reference are skipped in both passes.
		UI.DeckCardController[] cards = FindObjectsOfType<UI.DeckCardController>();
		foreach (UI.DeckCardController card in cards)
		{
			if (card.cardReference == null) continue;

			card.Interactive = false;
		}

		UI.DeckCardController activeCard = null;
		// make card interactive;
		foreach (UI.DeckCardController card in cards)
		{
			if (card.cardReference == null) continue;

			// The first card in FindObjectsOfType order that matches cardType with Qty at least
			// NextLevelCardsNeeded wins; for example, 10 needed with 10 held qualifies. Every
			// other card stays disabled.
			if (card.cardReference.Qty >= card.cardReference.NextLevelCardsNeeded
				&& card.cardType == cardType
				&& activeCard == null)
			{
				activeCard = card;
				card.DontDrag = true;
				card.Interactive = true;
			}
			else
			{
				card.Interactive = false;
			}
		}
		
		// When no card qualifies, the error is logged and the sequence jumps to Complete, which
		// still reports the step as completed.
		if (activeCard == null)
		{
			logger.Error(new Exception("Failed to highlight card to upgrade. Bailing out of tutorial step"));
			currentStep = Steps.Complete;
			yield break;
		}

		yield return new WaitForSeconds(1f);

		PointAt(activeCard, TutorialPointer.States.UpRight, cardOffset);
		
		MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(TapCardToUpgradePrompted));
		TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc2
			, false
			, false
		);
		
		// Polls once per frame. Popups of other types cast to null, so only a Deck_CardStatsPopup
		// ends the wait.
		while (upgradePopup == null)
		{
			yield return null;
			var activePopup = PopupManager.Instance.CurrentPopup;
			upgradePopup = activePopup as Deck_CardStatsPopup;
		}

		pointerInstance.State = TutorialPointer.States.None;
		
		TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
		
		currentStep++;
	}

	/// <summary>
	/// Blocks exit without a response, disables the popup's CloseButton child and points at the
	/// popup's pointAtDesc target. It then waits until the popup compares equal to null, as it does
	/// once destroyed.
	/// </summary>
	private IEnumerator PresentUpgradeTips()
	{
		upgradePopup.CanExitWithNoResponse = false;

		var btn = Helper.FindInChildren<Button>(upgradePopup, "CloseButton");
		btn.interactable = false;
		
		PointAt(
			upgradePopup.pointAtDesc.pointAt
			, upgradePopup.pointAtDesc.state
			, upgradePopup.pointAtDesc.offset
		);

		while (upgradePopup != null)
		{
			yield return waitTimer;
		}

		currentStep++;
	}

	/// <summary>
	/// Waits for CardUpgradeUI to open and then for the deck screen to return. Nothing on the
	/// ceremony screen is changed.
	/// </summary>
	IEnumerator UpgradeCeremony()
	{
		pointerInstance.State = TutorialPointer.States.None;
		
		yield return WaitForScreen("CardUpgradeUI");
		yield return WaitForScreen("DeckSelectionUI");
		
		currentStep++;
		yield return null;
	}

	/// <summary>
	/// Reached by the normal flow and by both early exits. Incrementing past Complete gives
	/// NUMBER_OF_STEPS, which ends Execute.
	/// </summary>
	IEnumerator Complete()
	{
		Result = TutorialController.StepResult.Completed;
		UIManager.canEsacpeWithBack = true;
		
		pointerInstance.State = TutorialPointer.States.None;

		currentStep++;
		yield return null;
	}

	/// <summary>
	/// Keeps the amount from the last level-up cost entry of the form friendlyID:amount whose key
	/// is the card's own friendlyID, and returns true when it is at most the floored VS. For
	/// example, with VS 5.9 and amount 5, it returns true. With no match or an unparsable amount,
	/// cost is 0.
	/// </summary>
	bool EvaluateMetacardForUpgrade(MetaCard metacard)
	{
		CardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(metacard.FID);

		int cost = 0;
		int vs = Mathf.FloorToInt(metacard.VS);

		if (definition.levelUpCost == null)
		{
			return false;
		}
			
		foreach (string c in definition.levelUpCost)
		{
			var costSplit = c.Split(':');
			if (costSplit.Length == 2)
			{
				if (costSplit[0] == definition.friendlyID)
				{
					int.TryParse(costSplit[1], out cost);
				}
			}
		}

		return cost <= vs;
	}
}
