/*
 * Guides the player through replacing the hero in their deck. Execute first steers them to the
 * deck screen with the pointer and a dialogue. It then locks all cards except unlocked heroes and
 * repeatedly animates the pointer from a library hero onto the in-deck hero until a swap event
 * fires. Closures over local flags carry drag and swap state from the card events into the
 * coroutine. Afterwards it restores scrolling and card input, sends the SwappedHero funnel event
 * and points at the Home button until the startup screen is current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static AnalyticsEvents;
using I2.Loc;
using UI;
using UI.Screens;
using UnityEngine;
using Zeus.UI;
using UnityEngine.UI;

/// <summary>
/// Change hero (Playing cards)
/// </summary>
public class TutorialStepChangeHero : Tutorial.FrontendTutorialStep
{
	[SerializeField]
	private TutorialDialogueDesc dialogueDesc1;

	[SerializeField]
	private float LerpTimeForTutorialPointer = 1f;

	/// <summary>
	/// Each funnel field defaults to its matching enum value, but because the fields are
	/// serialized, the event sent can be changed per instance in the inspector.
	/// </summary>
	[SerializeField]
	private FunnelEvents SwapHeroInDeckPrompted = FunnelEvents.SwapHeroInDeckPrompted;

	[SerializeField]
	private FunnelEvents InDeckScreenForHeroSwap = FunnelEvents.InDeckScreenForHeroSwap;

	[SerializeField]
	private FunnelEvents SwapHeroPrompted = FunnelEvents.SwapHeroPrompted;

	[SerializeField]
	private FunnelEvents SwappedHero = FunnelEvents.SwappedHero;

	/// <summary>
	/// Added to both lerp endpoints, shifting the pointer by -0.42 in x and -0.12 in y from each
	/// hero card's position.
	/// </summary>
	private readonly Vector3 cardOffset = new Vector3(-0.42f, -0.12f, 0);

	/// <inheritdoc/>
	public override string StepName
	{
		get
		{
			return string.Format("Change Hero");
		}
	}

	/// <inheritdoc/>
	public override IEnumerator Execute(Action earlyComplete)
	{
		Result = Tutorial.TutorialController.StepResult.Completed;
		yield return base.Execute(earlyComplete);

		//used for not making chest button clickable while explaining deck screen
		RegularChestController[] rcc = FindObjectsOfType<RegularChestController>();
		foreach (RegularChestController r in rcc)
		{
			if (r.Chest == null) continue;
			r.GetComponent<Button>().interactable = false;
		}

		Tutorial.TutorialController.Instance.tutorialGameplayUI.transform.SetParent(uiManager.UIRoot, false);

		bool changed = false;
		bool tipPresented = false;
		TutorialPointer pointerInstance = FindObjectOfType<TutorialPointer>() ?? Instantiate(pointerPrefab);
		DeckSelectionUI deckScreen = null;
		// Runs until a swap sets changed. When the needed heroes are not found, the whole pass
		// repeats on the next frame.
		while (!changed)
		{
			//go to deck screen
			yield return new WaitForEndOfFrame();
			if (uiManager.currentScreen != nameof(DeckSelectionUI))
			{
				Tutorial.TutorialController.Instance.tutorialGameplayUI.ShowCharacterText(dialogueDesc1);
				StateFlags = StateFlags & ~Tutorial.TutorialController.StateFlags.HighlightNavBarExceptDeckAndHome;
				Tutorial.TutorialController.Instance.SetFlags(StateFlags);
				var navbarButton = FindObjectOfType<NavbarController>().transform.Find("Deck");

				PointAt(navbarButton, TutorialPointer.States.UpRight, NavBarOffset);

				Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(SwapHeroInDeckPrompted));
				// The loading screen appearing is taken as the sign that Deck was tapped. The text
				// is then dismissed, and the coroutine waits for the deck screen itself before
				// disabling the navbar.
				while (!uiManager.isLoadingScreen())
				{
					yield return null;
				}

				Tutorial.TutorialController.Instance.tutorialGameplayUI.TriggerCharacterAndTextOutro();
				yield return WaitForScreen(nameof(DeckSelectionUI));
				Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(InDeckScreenForHeroSwap));

				StateFlags = StateFlags | Tutorial.TutorialController.StateFlags.DisableNavBar;
				Tutorial.TutorialController.Instance.SetFlags(StateFlags);
				pointerInstance.State = TutorialPointer.States.None;
				// disable all buttons
				while (deckScreen == null)
				{
					deckScreen = FindObjectOfType<DeckSelectionUI>();
					yield return new WaitForEndOfFrame();
				}

				deckScreen.DisableButtonsForTutorial();
			}
			DeckCardController deckHero = null;
			List<DeckCardController> otherHeroes = new List<DeckCardController>();
			// Only unlocked cards with a reference are touched. Heroes lose tapping and are split
			// into the in-deck hero (the last one found wins) and the library heroes, and every
			// other card is made non-interactive.
			foreach (DeckCardController card in FindObjectsOfType<DeckCardController>())
			{
				if (card.cardReference == null || !card.cardReference.isUnlocked) continue;
				if (card.cardType == DeckCardController.Type.Hero)
				{
					card.DontTap = true;
					if (card.isInDeck)
					{
						deckHero = card;
					}
					else
					{
						otherHeroes.Add(card);
					}
					continue;
				}
				card.Interactive = false;
			}

			// Without an in-deck hero and at least one library hero no swap is possible, so the
			// scan is retried on the next pass.
			if (deckHero == null || otherHeroes.Count == 0) continue;
			// Vertical scrolling of the library's first-child ScrollRect is locked while the swap
			// is prompted and unlocked again once the outer loop ends.
			ScrollRect scrollRect = GameObject.Find("Library").transform.GetChild(0).GetComponent<ScrollRect>();
			if (scrollRect != null) scrollRect.vertical = false;

			var dragBegin = false;
			var dragEnd = false;
			deckHero.OnDragBegin += card => dragBegin = true;
			deckHero.OnDragEnd += card => dragEnd = true;
			deckHero.OnSwap += (card1, card2) => changed = true;

			foreach (DeckCardController card in otherHeroes)
			{
				card.OnDragBegin += card2 => dragBegin = true;
				card.OnDragEnd += card2 => dragEnd = true;
				card.OnSwap += (card1, card2) => changed = true;
			}

			// do some swapping
			while (!changed)
			{
				// Each cycle waits a second and animates the pointer from the first library hero
				// to the in-deck hero. It then clears the drag flags so that only a new drag
				// counts.
				yield return new WaitForSeconds(1);
				pointerInstance.State = TutorialPointer.States.UpLeft;
				pointerInstance.StartLerpAnimation(otherHeroes[0].transform.position + cardOffset,
					deckHero.transform.position + cardOffset, LerpTimeForTutorialPointer, true);
				Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(SwapHeroPrompted));

				dragBegin = false;
				dragEnd = false;

				while (!dragBegin && !changed) yield return new WaitForEndOfFrame();
				// The pointer hides as soon as a drag starts. A drag that ends without a swap
				// pauses 0.5 s, and then the prompt repeats.
				pointerInstance.State = TutorialPointer.States.None;

				while (!dragEnd && !changed) yield return new WaitForEndOfFrame();
				if (!changed) yield return new WaitForSeconds(0.5f);
			}
		}

		ScrollRect scrollRectLib = GameObject.Find("Library").transform.GetChild(0).GetComponent<ScrollRect>();
		if (scrollRectLib != null) scrollRectLib.vertical = true;
		Analytics.Instance.SendFunnelEvent(AnalyticsEvents.Funnel.FunnelTrigger(SwappedHero));
		pointerInstance.State = TutorialPointer.States.None;
		pointerInstance.StopAllCoroutines();

		PlayerPrefsHelper.WriteInt("LastArenaOpeningAnimationSeen", 0);
		StateFlags = StateFlags & ~Tutorial.TutorialController.StateFlags.HighlightNavBarExceptDeckAndHome;
		Tutorial.TutorialController.Instance.SetFlags(StateFlags);
		DeckCardController[] cardControllers = FindObjectsOfType<DeckCardController>();
		var homeButton = FindObjectOfType<NavbarController>().transform.Find("Home");
		PointAt(homeButton, TutorialPointer.States.UpRight, NavBarOffset);

		// Every card with a reference is made interactive again, including the non-hero cards
		// locked during the prompt.
		foreach (DeckCardController card in cardControllers)
		{
			if (card.cardReference == null) continue;
			card.Interactive = true;
		}
		bool popup = false;
		// Hides the pointer while a popup is open and points at Home again when it closes. The
		// popup flag records the last state applied, so each change happens only once.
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
				PointAt(homeButton, TutorialPointer.States.UpRight, NavBarOffset);
			}
			yield return waitTimer;
		}
		yield return WaitForScreen(nameof(NewStartupUI));
		pointerInstance.State = TutorialPointer.States.None;
	}
}
