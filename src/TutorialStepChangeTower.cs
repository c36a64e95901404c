/*
 * Brings the player to the deck screen and has them swap two tower cards, then sends them back to
 * the startup screen. Execute advances a Steps value: it highlights the Deck navbar button if the
 * deck screen is not open, then checks whether any tower card can be upgraded. In either case it
 * reaches SwitchTower and ExitScreen within the same pass of its loop. The helper coroutines share
 * the pointer passed to them, the StateFlags that control which navbar buttons are highlighted or
 * disabled, and the serialized funnel events sent at each prompt.
 */
using System;
using System.Collections;
using static AnalyticsEvents;
using I2.Loc;
using UI;
using UI.Screens;
using UnityEngine;
using UnityEngine.UI;
using Zeus.UI;

public class TutorialStepChangeTower : Tutorial.FrontendTutorialStep
{
	private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(TutorialStepChangeTower));

	[SerializeField]
	private TutorialDialogueDesc dialogueDesc1;

	[SerializeField]
	private TutorialDialogueDesc dialogueDesc2;

	private Steps step = Steps.HighlightDeck;

	/// <summary>
	/// Both offsets shift by -0.42 in x and -0.12 in y. cardOffset is used when pointing at a card
	/// or button, and lerpOffset for the endpoints of the swap animation.
	/// </summary>
	private readonly Vector3 cardOffset = new Vector3(-0.42f, -0.12f, 0f);
	private readonly Vector3 lerpOffset = new Vector3(-0.42f, -0.12f, 0f);
	[SerializeField]
	private FunnelEvents ManageTowersInDeckPrompted = FunnelEvents.ManageTowersInDeckPrompted;
	[SerializeField]
	private FunnelEvents InDeckScreenForTowerManagement = FunnelEvents.InDeckScreenForTowerManagement;
	[SerializeField]
	private FunnelEvents TapTowerToUpgradePromted = FunnelEvents.TapTowerToUpgradePromted;
	[SerializeField]
	private FunnelEvents TappedCardToUpgrade = FunnelEvents.TappedTowerToUpgrade;
	[SerializeField]
	private FunnelEvents TowerUpgradePrompted = FunnelEvents.TowerUpgradePrompted;
	[SerializeField]
	private FunnelEvents TowerUpgradeButtonPressed = FunnelEvents.TowerUpgradeButtonPressed;
	[SerializeField]
	private FunnelEvents UpgradeUIClosed = FunnelEvents.TowerUpgradeUIClosed;
	[SerializeField]
	private FunnelEvents TowerSwapPrompted = FunnelEvents.TowerSwapPrompted;
	[SerializeField]
	private FunnelEvents TowerSwapped = FunnelEvents.TowerSwapped;

	/// <inheritdoc/>
	public override string StepName
	{
		get
		{
			return string.Format("Change Tower");
		}
	}

	/// <inheritdoc/>
	public override IEnumerator Execute(Action earlyComplete)
	{
		// The whole navbar is disabled before the base step runs. HighlightDeckScreen opens just
		// Deck and Home, and only when the deck screen is not already showing.
		StateFlags = StateFlags | Tutorial.TutorialController.StateFlags.DisableNavBar;
		Tutorial.TutorialController.Instance.SetFlags(StateFlags);
		Result = Tutorial.TutorialController.StepResult.Completed;
		yield return base.Execute(earlyComplete);
		Tutorial.TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);

		bool changed = false;

		TutorialPointer pointerInstance = FindObjectOfType<TutorialPointer>() ?? Instantiate(pointerPrefab);
		DeckSelectionUI deckScreen = null;
		// Trace: HighlightDeck advances to ShowTowerUpgradeTip. An upgradeable tower sets
		// UpgradeTower, which advances to ShowSwitchTowerTip; otherwise ShowSwitchTowerTip is set
		// directly. That advances to SwitchTower, which moves to ExitScreen before running
		// SwitchTower, and ExitScreen sets changed, so one loop pass covers every step.
		Steps step = Steps.HighlightDeck;
		while (!changed)
		{
			if (step == Steps.HighlightDeck)
			{
				// With the deck screen already open, the highlight, button disabling and funnel
				// event are skipped, and only the step advances.
				if (uiManager.currentScreen != nameof(DeckSelectionUI))
				{
					yield return HighlightDeckScreen(pointerInstance);
					while (deckScreen == null)
					{
						deckScreen = FindObjectOfType<DeckSelectionUI>();
						yield return new WaitForEndOfFrame();
					}

					deckScreen.DisableButtonsForTutorial();
					Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(InDeckScreenForTowerManagement));
				}

				step++;
			}

			// Every card with a reference is locked on each pass. SwitchTower later enables only
			// the card to be dragged.
			DeckCardController[] cards = FindObjectsOfType<DeckCardController>();
			// disable all buttons
			foreach (DeckCardController cardController in cards)
			{
				if (cardController.cardReference == null) continue;
				cardController.Interactive = false;
			}

			if (step == Steps.ShowTowerUpgradeTip)
			{
				var firstCardUpgradeable = false;
				foreach (DeckCardController card in cards)
				{
					if (card.cardReference == null) continue;

					// A tower counts as upgradeable when its quantity reaches the cards needed for
					// the next level. For example, Qty 10 with NextLevelCardsNeeded 10 qualifies,
					// but Qty 9 does not. One such card is enough.
					if (card.cardReference.Qty >= card.cardReference.NextLevelCardsNeeded && card.cardType == DeckCardController.Type.Tower)
					{
						firstCardUpgradeable = true;
					}
				}

				if (firstCardUpgradeable)
				{
					step = Steps.UpgradeTower;
				}
				else
				{
					step = Steps.ShowSwitchTowerTip;
				}
			}

			if (step == Steps.UpgradeTower)
			{
				step++;
			}

			if (step == Steps.ShowSwitchTowerTip)
			{
				step++;
			}

			if (step == Steps.SwitchTower)
			{
				// Pauses one second before the swap prompt. The step moves to ExitScreen before
				// SwitchTower runs, so the following check in this same pass runs the exit.
				yield return new WaitForSeconds(1);
				step++;
				yield return SwitchTower(pointerInstance);

			}

			if (step == Steps.ExitScreen)
			{
				step++;
				changed = true;
				yield return ExitScreen(pointerInstance);
			}
		}
	}

	private IEnumerator HighlightDeckScreen(TutorialPointer pointerInstance)
	{
		// Swaps the full navbar disable for one that leaves Deck and Home usable, then points at
		// Deck and sends the prompt funnel event.
		StateFlags = StateFlags & ~Tutorial.TutorialController.StateFlags.DisableNavBar;
		StateFlags = StateFlags | Tutorial.TutorialController.StateFlags.DisableNavBarExceptDeckAndHome;
		Tutorial.TutorialController.Instance.SetFlags(StateFlags);

		var navbarButton = FindObjectOfType<NavbarController>().transform.Find("Deck");
		PointAt(navbarButton, TutorialPointer.States.UpRight, NavBarOffset);
		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(ManageTowersInDeckPrompted));

		// The loading screen appearing marks the tap on Deck. The DisableHighlighNavBarDeck flag
		// is then cleared and the navbar disabled again before waiting for the deck screen.
		while (!uiManager.isLoadingScreen())
		{
			yield return waitTimer;
		}

		StateFlags = StateFlags & ~Tutorial.TutorialController.StateFlags.DisableHighlighNavBarDeck;
		StateFlags = StateFlags | Tutorial.TutorialController.StateFlags.DisableNavBar;
		Tutorial.TutorialController.Instance.SetFlags(StateFlags);
		yield return WaitForScreen(nameof(DeckSelectionUI));

		StateFlags = StateFlags | Tutorial.TutorialController.StateFlags.DisableNavBar;
		Tutorial.TutorialController.Instance.SetFlags(StateFlags);
		pointerInstance.State = TutorialPointer.States.None;
	}

	private IEnumerator ShowTowerUpgradeTip(TutorialPointer pointerInstance)
	{
		pointerInstance.State = TutorialPointer.States.None;
		// Shows a text popup with two localization keys, using the Mason character choice and the
		// given prefab path, and waits until the popup begins closing.
		var popup = TutorialTextPopupController.Create(
			new[] { "tutorial.tower.3", "tutorial.tower.4" },
			TutorialStep_PresentFrontendText.CharacterChoice.Mason,
			"UIScreensTemp/Popup/TutorialTextPopupLOW"
		);
		var popupClosed = false;

		popup.OnPopupClosingBegins += () => popupClosed = true;
		PopupManager.LaunchPopup(popup);
		while (!popupClosed) yield return new WaitForEndOfFrame();
	}

	private IEnumerator UpgradeTower(TutorialPointer pointerInstance)
	{
		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(TowerUpgradePrompted));
		var stepCompleted = false;
		pointerInstance.State = TutorialPointer.States.None;
		while (!stepCompleted)
		{

			DeckCardController activeCard = null;
			DeckCardController[] cards = FindObjectsOfType<DeckCardController>();
			// Uses the same upgradeable rule as Execute. The last qualifying tower found becomes
			// the active card, which can be tapped but not dragged, while every other card with a
			// reference is made non-interactive.
			foreach (DeckCardController card in cards)
			{
				//disable everything except the card to be upgraded
				if (card.cardReference == null) continue;
				if (card.cardReference.Qty >= card.cardReference.NextLevelCardsNeeded && card.cardType == DeckCardController.Type.Tower)
				{
					activeCard = card;
					card.DontDrag = true;
				}
				else
				{
					card.Interactive = false;
				}
			}

			// When no tower qualifies, the error is logged and the loop is left without prompting.
			if (activeCard == null)
			{
				step = Steps.ShowSwitchTowerTip;
				logger.Error(new Exception("Failed to highlight card to upgrade. Bailing out of tutorial step"));
				break;
			}

			Deck_CardStatsPopup currentPopup;
			// If the card stats popup is not already open, the pointer indicates the active card
			// until a tap opens it. The popup is then set so it cannot be dismissed without a
			// response.
			if (!(PopupManager.Instance.CurrentPopup as Deck_CardStatsPopup))
			{
				PointAt(activeCard, TutorialPointer.States.UpRight, cardOffset);
				while (!(PopupManager.Instance.CurrentPopup as Deck_CardStatsPopup)) yield return new WaitForEndOfFrame();

				pointerInstance.State = TutorialPointer.States.None;

				PopupManager.Instance.CurrentPopup.CanExitWithNoResponse = false;
			}

			currentPopup = PopupManager.Instance.CurrentPopup as Deck_CardStatsPopup;
			// Just before the upgrade runs, every button in the popup is disabled so none can be
			// pressed during the upgrade.
			currentPopup.PreUpgradeAction += () =>
			{
				var buttons = currentPopup.GetComponentsInChildren<Button>();
				foreach (Button button in buttons)
				{
					button.enabled = false;
				}
			};

			yield return new WaitForSeconds(0.5f);

			// After a 0.5 s pause the pointer moves to the upgrade button. The popup's close
			// button is then made non-interactable, and the coroutine waits for the popup to begin
			// closing.
			PointAt(currentPopup.GetUpgradeButton(), TutorialPointer.States.UpRight, cardOffset);
			//Exit popup function
			var popupClosed = false;
			currentPopup.OnPopupClosingBegins += () =>
			{
				popupClosed = true;
			};
			((Button)Helper.FindInChildren<Button>(currentPopup, "CloseButton")).interactable = false;

			while (!popupClosed)
			{
				yield return new WaitForEndOfFrame();
			}
			pointerInstance.State = TutorialPointer.States.None;

			// Waits two seconds and until the deck screen is current, then reports the button
			// press and clears DontDrag on every tower card. The non-interactive state set on
			// other cards is not undone here.
			yield return new WaitForSeconds(2.0f);
			while (uiManager.currentScreen != nameof(DeckSelectionUI))
			{
				yield return new WaitForEndOfFrame();
			}

			Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(TowerUpgradeButtonPressed));
			stepCompleted = true;

			//re-enable all cards after step is completed
			foreach (DeckCardController card in cards)
			{
				if (card.cardReference == null) continue;
				if (card.cardType == DeckCardController.Type.Tower)
				{
					activeCard = card;
					card.DontDrag = false;
				}

			}
		}
	}

	private IEnumerator ShowSwitchTowerTip(TutorialPointer pointerInstance)
	{
		var currentPopup = PopupManager.Instance.CurrentPopup;
		while (currentPopup)
		{
			yield return new WaitForEndOfFrame();
		}

		pointerInstance.State = TutorialPointer.States.None;

		// Shows a single-key popup with the same character and prefab as the upgrade tip, then
		// waits until it begins closing.
		var popup = TutorialTextPopupController.Create(
			new[] { "tutorial.tower.5" },
			TutorialStep_PresentFrontendText.CharacterChoice.Mason,
			"UIScreensTemp/Popup/TutorialTextPopupLOW"
		);

		PopupManager.LaunchPopup(popup);
		var popupClosed = false;

		popup.OnPopupClosingBegins += () => popupClosed = true;
		while (!popupClosed) yield return new WaitForEndOfFrame();
	}

	private IEnumerator SwitchTower(TutorialPointer pointerInstance)
	{
		// All cards are locked first. Only the second card in the deck's tower content is then
		// enabled, for dragging but not tapping, so the deck must hold at least two tower cards or
		// the indexing throws.
		DeckCardController[] allCards = FindObjectsOfType<DeckCardController>();
		foreach (DeckCardController card in allCards)
		{
			if (card.cardReference == null) continue;
			card.Interactive = false;
		}

		Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc1);
		var dragCompleted = false;

		var uiElement = FindObjectOfType<DeckSelectionUI>();
		RectTransform towers = uiElement.deckTowerContent;

		DeckCardController[] cards = towers.gameObject.GetComponentsInChildren<DeckCardController>();
		DeckCardController activeCard = cards[1];
		DeckCardController cardToSwipeTo = cards[0];

		// A swap event from either the dragged card or its target ends the wait, while the pointer
		// lerps from the second card to the first over 0.5 s.
		activeCard.OnSwap += (card1, card2) => dragCompleted = true;
		cardToSwipeTo.OnSwap += (card1, card2) => dragCompleted = true;

		activeCard.DontTap = true;
		activeCard.DontDrag = false;
		activeCard.Interactive = true;

		pointerInstance.State = TutorialPointer.States.UpLeft;
		pointerInstance.StartLerpAnimation(activeCard.transform.position + lerpOffset, cardToSwipeTo.transform.position + lerpOffset, .5f, true);
		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(TowerSwapPrompted));

		while (!dragCompleted) yield return new WaitForEndOfFrame();
		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(TowerSwapped));
		pointerInstance.StopAllAnimations();
		pointerInstance.State = TutorialPointer.States.None;
		activeCard.DontTap = false;
	}

	private IEnumerator ExitScreen(TutorialPointer pointerInstance)
	{
		// After a 0.5 s pause, cards are locked while the second dialogue waits for a tap. They
		// are unlocked again once the character text plays its outro.
		yield return new WaitForSeconds(0.5f);

		DeckCardController[] cardControllers = FindObjectsOfType<DeckCardController>();
		foreach (DeckCardController card in cardControllers)
		{
			if (card.cardReference == null) continue;
			card.Interactive = false;
		}

		Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc2, false, true);
		yield return WaitForTap();

		Tutorial.TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
		foreach (DeckCardController card in cardControllers)
		{
			if (card.cardReference == null) continue;
			card.Interactive = true;
		}

		StateFlags = StateFlags & ~Tutorial.TutorialController.StateFlags.DisableNavBar;
		StateFlags = StateFlags | Tutorial.TutorialController.StateFlags.DisableNavBarExceptDeckAndHome;
		Tutorial.TutorialController.Instance.SetFlags(StateFlags);

		var navbarButton = FindObjectOfType<NavbarController>().transform.Find("Home");

		PointAt(navbarButton, TutorialPointer.States.UpRight, NavBarOffset);
		bool popup = false;
		// Hides the pointer while any popup is open and points at Home again when it closes, until
		// the startup screen is current.
		while (uiManager.currentScreen != nameof(NewStartupUI))
		{
			if (!popup && PopupManager.Instance.CurrentPopup != null)
			{
				popup = true;
				pointerInstance.State = TutorialPointer.States.None;
			}
			else if (popup && PopupManager.Instance.CurrentPopup == null)
			{
				popup = false;
				PointAt(navbarButton, TutorialPointer.States.UpRight, NavBarOffset);
			}
			yield return waitTimer;
		}
		pointerInstance.State = TutorialPointer.States.None;
	}

	/// <summary>
	/// Declaration order matters because Execute advances with ++, moving each step to the next
	/// declared value.
	/// </summary>
	private enum Steps
	{
		HighlightDeck,
		ShowTowerUpgradeTip,
		UpgradeTower,
		ShowSwitchTowerTip,
		SwitchTower,
		ExitScreen
	}
}
