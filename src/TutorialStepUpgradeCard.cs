/*
 * Runs a front-end tutorial that takes the player from the home screen to the deck screen, points
 * at one upgradeable card, walks them through its upgrade and then sends them back home. Execute
 * waits for NewStartupUI, builds stepMap, then runs the coroutine mapped to currentStep again and
 * again. Each step coroutine moves currentStep itself, usually by one, or jumps to Complete to end
 * early. Steps share currentStep, the deck screen and upgrade popup found in HighlightCard, and
 * StateFlags, which is edited locally and pushed to TutorialController after each change.
 */
using DG.Tweening;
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

public class TutorialStepUpgradeCard : FrontendTutorialStep
{
	private static readonly ILog logger = LogManager.GetLogger(typeof(TutorialStepUpgradeCard));

	/// <summary>
	/// Only deck cards whose cardType equals this value can be picked in HighlightCard.
	/// </summary>
	[SerializeField]
	private UI.DeckCardController.Type cardType = UI.DeckCardController.Type.Commodity;
	[SerializeField] private string cardToUpgradeName = string.Empty;
	
	/// <summary>
	/// dialogueDesc1 is shown while pointing at the Deck button and dialogueDesc2 while pointing at
	/// the chosen card. The texts of 3 and 4 fill the two pages of the speech bubble in
	/// PresentUpgradeTips, and 5 opens SendHome.
	/// </summary>
	[SerializeField]
	private TutorialDialogueDesc dialogueDesc1;

	[SerializeField]
	private TutorialDialogueDesc dialogueDesc2;
	
	[SerializeField]
	private TutorialDialogueDesc dialogueDesc3;
	
	[SerializeField]
	private TutorialDialogueDesc dialogueDesc4;
	
	[SerializeField]
	private TutorialDialogueDesc dialogueDesc5;

    /// <summary>
    /// Prefab that is instantiated under UIRoot as the speech bubble, used only when
    /// ShowUpgradeTips is true.
    /// </summary>
    [SerializeField]
	private StandaloneSpeechController StandaloneBubble;
	
	/// <summary>
	/// When false, PresentUpgradeTips only points at the popup's target and waits for the popup to
	/// go away. When true, it first runs the two-page speech bubble.
	/// </summary>
	[SerializeField]
	private bool ShowUpgradeTips = false;

	/// <summary>
	/// Funnel triggers sent through Analytics. The ones sent in this class are
	/// UpgradeInDeckPrompted, InDeckScreenForUpgrade and TapCardToUpgradePrompted.
	/// </summary>
	[SerializeField]
	private FunnelEvents UpgradeInDeckPrompted = FunnelEvents.UpgradeInDeckPrompted;
	[SerializeField]
	private FunnelEvents InDeckScreenForUpgrade = FunnelEvents.InDeckScreenForUpgrade;
	
	[SerializeField]
	private FunnelEvents TapCardToUpgradePrompted = FunnelEvents.TapCardToUpgradePrompted;
	[SerializeField]
	private FunnelEvents TappedCardToUpgrade = FunnelEvents.TappedCardToUpgrade;
	
	[SerializeField]
	private FunnelEvents PressUpgradePrompted = FunnelEvents.PressUpgradePrompted;
	[SerializeField]
	private FunnelEvents UpgradeButtonPressed = FunnelEvents.UpgradeButtonPressed;
	[SerializeField]
	private FunnelEvents UpgradeUIClosed = FunnelEvents.UpgradeUIClosed;
	[SerializeField]
	private FunnelEvents InfoPopupClosed = FunnelEvents.InfoPopupClosed;

	/// <summary>
	/// Offset passed to PointAt when the pointer is aimed at the chosen card.
	/// </summary>
	private readonly Vector3 cardOffset = new Vector3(-2f, -0.12f);

	public override string StepName { get { return "Upgrade a Card"; } }

	// 'Gamey bits, increment this and add to stepmap when adding steps
	enum Steps
	{
		/// <summary>
		/// Steps advance with currentStep++, so the declaration order is the play order and Setup
		/// must stay 0. NUMBER_OF_STEPS is only the loop bound in Execute, not a step.
		/// </summary>
		Setup = 0,
		WaitForDeckScreen,
		HighlightCard,
		PresentUpgradeTips,
		UpgradeCeremony,
        SendHome,
		Complete,
		NUMBER_OF_STEPS,
	}

	private Steps currentStep;
	private DeckSelectionUI deckScreen;
	/// <summary>
	/// Assigned by HighlightCard once the card-stats popup opens. PresentUpgradeTips then polls it
	/// until it compares equal to null.
	/// </summary>
	private Deck_CardStatsPopup upgradePopup;

	/// <summary>
	/// Each pass runs the current step's coroutine to its end. A step that returned without
	/// changing currentStep would simply run again. For example, a successful Setup moves 0 to 1,
	/// and Complete moves currentStep to NUMBER_OF_STEPS, which ends the loop.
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
	/// Static, so it holds delegates bound to whichever instance last called BuildSteps; Execute
	/// rebuilds it on every run. Every Steps value below NUMBER_OF_STEPS needs an entry, or the
	/// lookup in Execute throws.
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
			{Steps.SendHome, SendHome},
			{Steps.Complete, Complete},
		};
	}

	/// <summary>
	/// Turns off back-button escape until Complete turns it on again, and reparents the tutorial UI
	/// under UIRoot. If no card from Cards("creep") passes EvaluateMetacardForUpgrade, the result
	/// is set to completed and the sequence jumps straight to Complete.
	/// </summary>
	IEnumerator Setup()
	{
		UIManager.canEsacpeWithBack = false;
		TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);
		
		MetaCard[] creepCards = MonoSingletonAuto<ProfileManager>.Instance.Cards("creep");
		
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
			// Clears DisableObjectives in the local flags, then pushes the whole flag set to
			// TutorialController.
			StateFlags = StateFlags & ~TutorialController.StateFlags.DisableObjectives;
			TutorialController.Instance.SetFlags(StateFlags);

			var navbar = GameObject.FindObjectOfType<NavbarController>();
			var deckButton = navbar.transform.Find("Deck");
			PointAt(deckButton, TutorialPointer.States.UpRight, NavBarOffset);

			MonoSingletonAuto<Analytics>.Instance.SendFunnelEvent(
				AnalyticsEvents.Funnel.FunnelTrigger(UpgradeInDeckPrompted)
			);

			while (!uiManager.isLoadingScreen())
			{
				//Check for loading screen, cause it's waaaay faster than waiting for screen to change sometimes
				yield return null;
			}

			// The outro starts on the first loading screen, before WaitForScreen confirms that the
			// deck screen has arrived.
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
		
		// Adds DisableNavBar. The flag stays in StateFlags for the rest of the sequence, because
		// later steps only OR in or clear other flags.
		StateFlags = StateFlags | TutorialController.StateFlags.DisableNavBar;
		TutorialController.Instance.SetFlags(StateFlags);

		pointerInstance.State = TutorialPointer.States.None;

		deckScreen = GameObject.FindObjectOfType<DeckSelectionUI>();
		if (deckScreen != null)
		{
			deckScreen.DisableButtonsForTutorial();
		}

		// The first pass turns off every card that has a cardReference. Cards without a reference
		// are skipped by both passes.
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

			// Picks the first card, in FindObjectsOfType order, that matches cardType and has
			// enough copies for its next level. For example, Qty 12 with NextLevelCardsNeeded 10
			// qualifies and Qty 9 does not. Any later card that qualifies stays disabled.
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
		
		// Polls once per frame. The as cast yields null for any other popup type, so only a
		// Deck_CardStatsPopup ends the wait.
		while (upgradePopup == null)
		{
			yield return null;
			var activePopup = PopupManager.Instance.CurrentPopup;
			upgradePopup = activePopup as Deck_CardStatsPopup;
		}

		// Keeps the popup from being dismissed without a response and disables its details button.
		upgradePopup.SetStats(true);
		upgradePopup.CanExitWithNoResponse = false;
		
		var detailsButton = upgradePopup.GetDetailsButton();
		detailsButton.interactable = false;
		
		pointerInstance.State = TutorialPointer.States.None;
		
		TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
		
		currentStep++;
	}

	/// <summary>
	/// Without tips, it points at the popup's own pointAtDesc target and waits for the popup to
	/// close. With tips, it first blocks the upgrade and close buttons and shows page one of the
	/// bubble until a mouse release. It then shows page two and re-enables only the upgrade button.
	/// </summary>
	private IEnumerator PresentUpgradeTips()
	{
		if (!ShowUpgradeTips)
		{
			PointAt(
				upgradePopup.pointAtDesc.pointAt
				, upgradePopup.pointAtDesc.state
				, upgradePopup.pointAtDesc.offset
			);

			while (upgradePopup != null)
			{
				// The loop ends once upgradePopup compares equal to null, as a destroyed Unity
				// object does.
				yield return waitTimer;
			}
            
			currentStep++;
			yield break;

		}


		yield return null;
		
		upgradePopup.CanExitWithNoResponse = false;
		upgradePopup.GetUpgradeButton().interactable = false;
		
		var btn = Helper.FindInChildren<Button>(upgradePopup, "CloseButton");
		btn.interactable = false;
		
		StandaloneSpeechController bubble =
			Instantiate(StandaloneBubble,
			new Vector3(0,0,0),
			Quaternion.identity,
			uiManager.UIRoot);
		
		bubble.TitleText.text = LocalisationManager.Instance.LookupString("new.tutorial.highcrest");
		
		// The added Canvas with overrideSorting draws the bubble on the Popup UI Fx sorting layer
		// instead of inheriting its parent's sort order.
		var canv = bubble.gameObject.AddComponent(typeof(Canvas)) as Canvas;
		canv.overrideSorting = true;
		canv.sortingLayerName = "Popup UI Fx";
		
		bubble.transform.localPosition = new Vector3(-1100f, -400f);
		bubble.SetWidth(1250f);

		bubble.BodyText.text = LocalisationManager.Instance.LookupString(dialogueDesc3.dialogueText);

		TutorialController.Instance.tutorialGameplayUI.ShowTapToContinue(true);

		// Releasing mouse button 0 or 1 moves the bubble on to its second page.
		while (!Input.GetMouseButtonUp(0) && !Input.GetMouseButtonUp(1))
		{
			yield return null;
		}
		
		TutorialController.Instance.tutorialGameplayUI.HidePersistentText();
		
		bubble.SetAnimTrigger("Exit");
		
		// Gives the Exit animation half a second before the bubble is refreshed with the second
		// page.
		yield return new WaitForSeconds(0.5f);
		TutorialController.Instance.tutorialGameplayUI.ResetPersistantTextSorting();
		
		bubble.SetAnimTrigger("Refresh");
		
		bubble.BodyText.text = LocalisationManager.Instance.LookupString(dialogueDesc4.dialogueText);
		bubble.TitleText.text = LocalisationManager.Instance.LookupString("new.tutorial.highcrest");
		
		bubble.transform.localPosition = new Vector3(-1100f, -400f);
		
		// The upgrade button is re-enabled only after the second page is up; the close button
		// stays disabled.
		upgradePopup.GetUpgradeButton().interactable = true;

		// When the upgrade begins, this handler destroys the captured bubble and hides the
		// pointer.
		upgradePopup.PreUpgradeAction += () => {
			Destroy(bubble.gameObject);
			pointerInstance.State = TutorialPointer.States.None;
		};
		 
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
	/// Waits for the ceremony screen to open, turns off skipping on it if it is found, then waits
	/// for the return to the deck screen.
	/// </summary>
	IEnumerator UpgradeCeremony()
	{
		pointerInstance.State = TutorialPointer.States.None;
		
		yield return WaitForScreen("CardUpgradeUI");
		
		var ceremony = FindObjectOfType<CardUpgradeUI>();
		if (ceremony != null)
		{
			ceremony.CanSkip = false;
		}

		yield return WaitForScreen("DeckSelectionUI");
		
		currentStep++;
		yield return null;
	}

    /// <summary>
    /// Cards stay non-interactive during the one-second pause and the tap wait. They are re-enabled
    /// once the pointer is aimed at Home.
    /// </summary>
    IEnumerator SendHome()
	{
		TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc5
			, false
			, true
		);
		
		UI.DeckCardController[] cardControllers = FindObjectsOfType<UI.DeckCardController>();
		foreach (UI.DeckCardController card in cardControllers)
		{
			if (card.cardReference == null) continue;

			card.Interactive = false;
		}

		yield return new WaitForSeconds(1f);
		
		yield return WaitForTap();
		
		StateFlags = StateFlags & ~TutorialController.StateFlags.DisableObjectives;
		// Turns objectives back on and adds DisableNavBarExceptDeckAndHome before pointing at
		// Home.
		StateFlags = StateFlags | TutorialController.StateFlags.DisableNavBarExceptDeckAndHome;
		TutorialController.Instance.SetFlags(StateFlags);

		var navbar = GameObject.FindObjectOfType<NavbarController>();
		var homeButton = navbar.transform.Find("Home");
		PointAt(homeButton, TutorialPointer.States.UpRight, NavBarOffset);
		
		TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
		
		foreach (UI.DeckCardController card in cardControllers)
		{
			if (card.cardReference == null) continue;

			card.Interactive = true;
		}

		// popup records whether the pointer is hidden for an open popup. The pointer is hidden
		// once when any popup opens and re-aimed at Home once it closes, checked each waitTimer
		// tick until NewStartupUI is current.
		bool popup = false;
		while (uiManager.currentScreen != "NewStartupUI")
		{
			if (!popup && PopupManager.Instance.CurrentPopup != null)
			{
				popup = true;
				pointerInstance.State = TutorialPointer.States.None;
			}
			else if (popup && PopupManager.Instance.CurrentPopup == null)
			{
				popup = false;
				PointAt(homeButton, TutorialPointer.States.UpRight, NavBarOffset);
			}
			yield return waitTimer;
		}

		currentStep++;
    }

	/// <summary>
	/// Reached both at the end of the normal flow and as the early exit. Incrementing past Complete
	/// gives NUMBER_OF_STEPS, which ends Execute.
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
	/// Reads each level-up cost entry as key:amount and keeps the amount of the last entry whose
	/// key equals the card's friendlyID. Other keys and entries without exactly one colon are
	/// ignored. VS is floored before comparing: with entry "x:20" for card x and VS 20.7, 20 &lt;=
	/// 20 gives true. If no entry matches, or the last match fails to parse, cost is 0 and any VS
	/// of at least zero passes.
	/// </summary>
	bool EvaluateMetacardForUpgrade(MetaCard metacard)
	{
		CardDefinition definition = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(metacard.FID);

		int cost = 0;
		int vs = Mathf.FloorToInt(metacard.VS);

		// A card definition with no level-up cost list never qualifies.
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
