using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UI.Screens
{
	using UnityEngine.UI;
	using Zeus.UI;

	/// <summary>
	/// The deck screen: the player's hero, tower and troop cards. The cards in the deck (the active hero, the first
	/// two towers, the first eight troops) are shown in the deck rows, the others in the library; a card can be
	/// dragged onto another to swap them, and a tap opens the card's stats popup.
	/// </summary>
	public class DeckSelectionUI : ScreenBase
	{
		public const int DeckTowers = 2;
		public const int DeckTroops = 8;

		[Header("Cards")]
		[SerializeField]
		private DeckCardController cardTemplate;

		[SerializeField]
		private RectTransform deckContent;

		public RectTransform deckTowerContent;

		[SerializeField]
		private RectTransform libraryContent;

		[Space(10f)]
		[SerializeField]
		private GameObject transitionOverlay;

		[Header("Tutorial")]
		[SerializeField]
		private Button[] DisabledInTutorial;

		public override void StartScreen()
		{
			base.StartScreen();
			// The top bar follows the profile (the gold an upgrade took).
			var updateBackendData = (System.Action)state.FetchHandler(UIState.EventKeys.UpdateBackendData);
			// The handler may not be registered; the cards are shown either way.
			if (updateBackendData != null)
			{
				updateBackendData();
			}
			ShowCards();
		}

		public void DisableButtonsForTutorial()
		{
			foreach (Button button in DisabledInTutorial)
			{
				if (button != null)
				{
					button.interactable = false;
				}
			}
		}

		public void HideTransisitionOverlay()
		{
			if (transitionOverlay != null)
			{
				transitionOverlay.SetActive(false);
			}
		}

		private void ShowCards()
		{
			ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;

			MetaCard activeHero = profile.GetActiveHeroCard();
			foreach (MetaCard hero in profile.Cards("hero"))
			{
				AddCard(hero, hero == activeHero ? deckContent : libraryContent, hero == activeHero);
			}

			List<MetaCard> towers = profile.GetCards("tower");
			for (int i = 0; i < towers.Count; i++)
			{
				// Deck membership depends only on position: the profile's first DeckTowers towers
				// are the deck, and OnSwap relies on that order.
				AddCard(towers[i], i < DeckTowers ? deckTowerContent : libraryContent, i < DeckTowers);
			}

			List<MetaCard> troops = profile.GetCards("creep");
			for (int i = 0; i < troops.Count; i++)
			{
				AddCard(troops[i], i < DeckTroops ? deckContent : libraryContent, i < DeckTroops);
			}
		}

		private void AddCard(MetaCard card, RectTransform parent, bool inDeck)
		{
			// The copy is activated explicitly, so the template itself may stay inactive.
			DeckCardController cardController = Instantiate(cardTemplate, parent, false);
			cardController.gameObject.SetActive(true);
			cardController.RenderCard(new FrontendCardReference(card), inDeck);
			cardController.OnCardClick += OnCardClick;
			cardController.OnSwap += OnSwap;
		}

		/// <summary>Two cards swapped places: the profile keeps the screen's order of their kind, the deck's first.</summary>
		private void OnSwap(DeckCardController dragged, DeckCardController target)
		{
			ProfileManager profile = MonoSingletonAuto<ProfileManager>.Instance;
			string cardType = dragged.cardReference.CardType;
			// The new order is read back from the screen: the deck rows come before the library,
			// and only cards of the dragged card's type are kept. So the first DeckTowers towers
			// and the first DeckTroops troops become the next deck. deckContent holds both the
			// hero and the troops, which is why the type filter is needed.
			profile.SetCardOrder(cardType, new[] { deckContent, deckTowerContent, libraryContent }
				.SelectMany(content => content.GetComponentsInChildren<DeckCardController>())
				.Where(card => card.cardReference.CardType == cardType)
				.Select(card => profile.FindCard(card.cardReference.IID)));
		}

		private void OnCardClick(DeckCardController card)
		{
			if (!card.Interactive)
			{
				return;
			}
			Deck_CardStatsPopup popup = card.cardType == DeckCardController.Type.Hero
				? Deck_HeroStatsPopup.Create(card.cardReference)
				: Deck_CardStatsPopup.Create(card.cardReference, card.cardType == DeckCardController.Type.Tower);
			if (popup == null)
			{
				return;
			}

			if (transitionOverlay != null)
			{
				transitionOverlay.SetActive(true);
			}
			// The overlay stays up until the popup starts closing.
			popup.OnPopupClosingBegins += HideTransisitionOverlay;
			PopupManager.LaunchPopup(popup);
		}
	}
}
