/*
 * RenderCard draws a card from its FrontendCardReference. The Render variants and SetupForGacha
 * then adjust the frame, the quantity and the cost display. The pointer handlers share the
 * dragging flag and the drag start position. A drag moves the card with the pointer. A drop on a
 * card of the same type exchanges the two cards' parents, sibling indices, in-deck flags and
 * positions, and fires OnSwap on both. The drag's end then puts the dragged card back at its
 * recorded start, which a swap has already replaced.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using log4net;

namespace UI
{
	/// <summary>
	/// A card in the deck screens, the card request list, the card stats popup and the chest summary:
	/// shows a FrontendCardReference (art, level, cards towards the next level, elixir cost); it is tapped (OnCardClick:
	/// the deck screen opens an interactive card's stats, the card request picks it) and, when interactive, dragged onto
	/// another card to swap them (OnSwap).
	/// </summary>
	public class DeckCardController : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(DeckCardController));

		public enum Type
		{
			Commodity,	// troops and spells
			Hero,
			Tower,
		}

		#region Inspector Variables
		[SerializeField] private SpriteAtlasMap cardSprites;
		[SerializeField] private Image cardImage;
		[SerializeField] private TextMeshProUGUI levelLabel;
		[SerializeField] private TextMeshProUGUI quantityLabel;
		[SerializeField] private TextMeshProUGUI elixirLabel;
		[SerializeField] private Slider progressSlider;
		[SerializeField] private TextMeshProUGUI progressLabel;
		[SerializeField] private GameObject currencyReqContainer;	// the card's elixir cost
		[SerializeField] private GameObject upgradeReadyIndicator;
		[SerializeField] private GameObject newCardIndicator;
		[SerializeField] private GameObject lockedOverlay;
		[SerializeField] private GameObject heroFrame;
		[SerializeField] private GameObject towerFrame;
		[SerializeField] private GameObject regularFrame;
		[SerializeField] private GameObject[] nonBasicInformation;	// what the card stats popup hides (progress, badges)
		#endregion

		/// <summary>
		/// This is set even when RenderCard gets null, in which case the visuals keep showing the
		/// previous card.
		/// </summary>
		public FrontendCardReference cardReference;
		public Type cardType;
		/// <summary>
		/// OnDrop exchanges this flag between the two cards.
		/// </summary>
		public bool isInDeck;

		/// <summary>
		/// When false, OnBeginDrag ignores the card, so it cannot be dragged.
		/// </summary>
		public bool Interactive { get; set; } = true;
		public bool DontDrag { get; set; }
		public bool DontTap { get; set; }

		public event Action<DeckCardController> OnCardClick;
		public event Action<DeckCardController> OnDragBegin;
		public event Action<DeckCardController> OnDragEnd;
		public event Action<DeckCardController, DeckCardController> OnSwap;	// (dragged card, card it was dropped on)

		/// <summary>
		/// Remembered so that later RenderCard calls keep the choice. The cost is also shown only
		/// for Commodity cards.
		/// </summary>
		private bool showCardCurrencyReq = true;
		private bool dragging;
		/// <summary>
		/// OnEndDrag returns the card here. OnDrop replaces it with the target's position, so a
		/// swapped card lands in its new place.
		/// </summary>
		private Vector3 dragStartPosition;

		public static Type ToCardType(string cardType)
		{
			// Matching ignores case and null reads as empty. "Hero" gives Hero, while "Spell" or
			// null gives Commodity.
			switch ((cardType ?? string.Empty).ToLower())
			{
				case "hero":
					return Type.Hero;
				case "tower":
					return Type.Tower;
				default:
					return Type.Commodity;
			}
		}

		public void ShouldShowCardCurrencyReq(bool show)
		{
			showCardCurrencyReq = show;
			if (currencyReqContainer != null)
				currencyReqContainer.SetActive(show);
		}

		/// <summary>
		/// Both are set so the width holds whether a layout group or the RectTransform alone sizes
		/// the card.
		/// </summary>
		public void SetWidth(float width)
		{
			var layout = GetComponent<LayoutElement>();
			if (layout != null)
				layout.preferredWidth = width;
			var rect = transform as RectTransform;
			if (rect != null)
				rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
		}

		public void RenderCard(FrontendCardReference card, bool inDeck = false)
		{
			cardReference = card;
			isInDeck = inDeck;
			if (card == null)
			{
				logger.Warn("RenderCard without a card");
				return;
			}
			cardType = ToCardType(card.CardType);
			SetFrame(cardType);

			if (cardImage != null && cardSprites != null)
				cardImage.sprite = cardSprites.GetSpriteByName(card.ImagePath);

			if (levelLabel != null)
			{
				// The level text is given Level + 1, so a stored level of 0 is passed as 1.
				levelLabel.text = card.isMaxLevel()
					? LocalisationManager.Instance.LookupString("deck.card.max")
					: LocalisationManager.Instance.LookupString("deck.card.level", card.Level + 1);
			}
			if (quantityLabel != null)
				quantityLabel.text = string.Empty;
			if (elixirLabel != null)
				elixirLabel.text = card.ElixirCost.ToString();
			// Only Commodity cards show the elixir cost, and only when the cost display has not
			// been turned off.
			if (currencyReqContainer != null)
				currencyReqContainer.SetActive(showCardCurrencyReq && cardType == Type.Commodity);

			RenderProgress(card);

			if (newCardIndicator != null)
				newCardIndicator.SetActive(card.isNewCard);
			if (lockedOverlay != null)
				lockedOverlay.SetActive(!card.isUnlocked);
		}

		public void RenderRegularCard(FrontendCardReference card)
		{
			RenderCard(card);
			// The type read from CardType is overridden here. This also changes which cards OnDrop
			// accepts as swap partners.
			cardType = Type.Commodity;
			SetFrame(cardType);
		}

		public void RenderHero(FrontendCardReference card)
		{
			RenderCard(card);
			cardType = Type.Hero;
			SetFrame(cardType);
		}

		public void RenderTower(FrontendCardReference card)
		{
			RenderCard(card);
			cardType = Type.Tower;
			SetFrame(cardType);
		}

		/// <summary>A card of a chest's summary: the card with the number of it the chest gave.</summary>
		public void SetupForGacha(ChestViewerUI.CardCollection reward)
		{
			// Because Interactive is false, OnBeginDrag ignores the card and it cannot be dragged.
			Interactive = false;
			RenderCard(reward.Card);
			// The reward's own sprite, when it has one, replaces the atlas sprite that RenderCard
			// chose.
			if (cardImage != null && reward.AssociatedSprite != null)
				cardImage.sprite = reward.AssociatedSprite;
			if (quantityLabel != null)
				quantityLabel.text = "x" + LocalisationManager.Instance.FormatIntToString(reward.Quantity);
			// This runs after RenderCard so the cost ends hidden, and the cleared flag keeps it
			// hidden on later renders.
			ShouldShowCardCurrencyReq(false);
		}

		/// <summary>Hides all but the art, level and name (the card stats popup).</summary>
		public void DisableNonBasicInformation()
		{
			if (nonBasicInformation != null)
			{
				foreach (var go in nonBasicInformation)
				{
					if (go != null)
						go.SetActive(false);
				}
			}
			if (progressSlider != null)
				progressSlider.gameObject.SetActive(false);
			if (upgradeReadyIndicator != null)
				upgradeReadyIndicator.SetActive(false);
			if (newCardIndicator != null)
				newCardIndicator.SetActive(false);
			if (quantityLabel != null)
				quantityLabel.text = string.Empty;
		}

		private void RenderProgress(FrontendCardReference card)
		{
			bool maxLevel = card.isMaxLevel();
			if (progressSlider != null)
			{
				progressSlider.gameObject.SetActive(card.isUnlocked && !maxLevel);
				// Example: with Qty 30 and 20 needed, the slider shows 1 (clamped), the label
				// reads "30/20" and the upgrade badge shows. At max level the slider is hidden,
				// the label is empty and the badge is off.
				progressSlider.value = maxLevel ? 1f : Mathf.Min((float)card.Qty / card.NextLevelCardsNeeded, 1f);
			}
			if (progressLabel != null)
			{
				progressLabel.text = maxLevel
					? string.Empty
					: LocalisationManager.Instance.FormatIntToString(card.Qty) + "/" + LocalisationManager.Instance.FormatIntToString(card.NextLevelCardsNeeded, true);
			}
			if (upgradeReadyIndicator != null)
				upgradeReadyIndicator.SetActive(card.isUnlocked && !maxLevel && card.Qty >= card.NextLevelCardsNeeded);
		}

		private void SetFrame(Type type)
		{
			if (heroFrame != null)
				heroFrame.SetActive(type == Type.Hero);
			if (towerFrame != null)
				towerFrame.SetActive(type == Type.Tower);
			if (regularFrame != null)
				regularFrame.SetActive(type == Type.Commodity);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			// Taps are ignored while this card is being dragged.
			if (DontTap || dragging)
				return;
			if (OnCardClick != null)
				OnCardClick(this);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			if (!Interactive || DontDrag)
				return;
			dragging = true;
			// The start is recorded so that OnEndDrag can put the card back.
			dragStartPosition = transform.position;
			if (OnDragBegin != null)
				OnDragBegin(this);
		}

		public void OnDrag(PointerEventData eventData)
		{
			if (!dragging)
				return;
			// Screen coordinates are written straight into the world position, keeping the card's
			// z.
			transform.position = new Vector3(eventData.position.x, eventData.position.y, transform.position.z);
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			if (!dragging)
				return;
			dragging = false;
			// Unity's input module calls OnDrop on the target before this. After a swap, the card
			// therefore moves to the target's old position.
			transform.position = dragStartPosition;
			if (OnDragEnd != null)
				OnDragEnd(this);
		}

		/// <summary>Another card was dropped on this one: the two swap places (a deck card for a library card).</summary>
		public void OnDrop(PointerEventData eventData)
		{
			if (eventData.pointerDrag == null)
				return;
			var dragged = eventData.pointerDrag.GetComponent<DeckCardController>();
			// Only a card that is being dragged, is not this one and has the same type may swap. A
			// hero can only swap with a hero.
			if (dragged == null || dragged == this || !dragged.dragging || dragged.cardType != cardType)
				return;
			if (!Interactive && !dragged.Interactive)
				return;

			var position = transform.position;
			var draggedParent = dragged.transform.parent;
			var draggedIndex = dragged.transform.GetSiblingIndex();
			var parent = transform.parent;
			var index = transform.GetSiblingIndex();
			// The first argument false keeps local transform values, so each card takes the
			// other's slot in its new parent's layout.
			dragged.transform.SetParent(parent, false);
			dragged.transform.SetSiblingIndex(index);
			transform.SetParent(draggedParent, false);
			transform.SetSiblingIndex(draggedIndex);

			bool draggedInDeck = dragged.isInDeck;
			dragged.isInDeck = isInDeck;
			isInDeck = draggedInDeck;
			// This card goes to where the dragged card started. The dragged card's start becomes
			// this card's position, so OnEndDrag lands it there.
			transform.position = dragged.dragStartPosition;
			dragged.dragStartPosition = position;

			// Subscribers of both cards get (dragged, target). A handler subscribed on both cards
			// runs twice.
			if (dragged.OnSwap != null)
				dragged.OnSwap(dragged, this);
			if (OnSwap != null)
				OnSwap(dragged, this);
		}
	}
}
