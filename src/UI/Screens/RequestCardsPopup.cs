/*
 * Popup for choosing one card to request from the clan. Create instantiates the prefab and calls
 * Init, which reads the CardLimits for the clan level, builds the capacity label, and clones a
 * DeckCardController for each eligible hero, tower and creep card in the profile. Clicking a card
 * stores it as selectedCard and enables the Request button. Pressing that button or Enter passes
 * the selected card's reference to the callback and closes the popup.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;
using JetBrains.Annotations;
using ZALVATIA;
using Zeus.UI;

namespace UI.Screens
{
public class RequestCardsPopup : AbstractPopupController {

    const string prefabPath = "UIScreensTemp/Popup/Clans/RequestCardsPopup";

    [SerializeField]
	float LibraryCardWidth = 200f;
	[SerializeField]
	private TextMeshProUGUI RequestCapLabel;
    [SerializeField]
    private Button RequestButton;
    [SerializeField]
    private ScrollRect ContentScrollRect;
    [SerializeField]
    private RectTransform allCardsContent;
    [SerializeField]
    private PrefabLink cardLink;
    [SerializeField]
    private RuntimeAnimatorController cardAnimatorController;
    [SerializeField]
    private string cardSelectedSFX = "ui_subClick";

    private DeckCardController cardTemplate;
    private DeckCardController selectedCard;
    private System.Action<FrontendCardReference> callback;
    /// <summary>
    /// Holds every card clone; the click handler and Update use it to send NotSelected to all cards
    /// except the chosen one.
    /// </summary>
    private List<DeckCardController> cardItems = new List<DeckCardController>();

    public static RequestCardsPopup Create(System.Action<FrontendCardReference> callback, int clanLevel)
    {
        var popup = Instantiate(Resources.Load<RequestCardsPopup>(prefabPath));
        popup.Init(callback, clanLevel);
        return popup;
    }

    /// <summary>
    /// Get the card limits text
    /// </summary>
    /// <returns>The string</returns>
    private string GetCardLimits(CardLimits cardLimits)
    {
        var ret = new List<string>();
        // A part is added only for rarities with a positive limit. For example, common 2 and rare
        // 1 give "2 <rarity1> or 1 <rarity2>", each part in its rarity colour; if every limit is
        // zero the result is an empty string.
        if (cardLimits.common > 0)
        {
            ret.Add(string.Format("<color=#{0}>{1} {2}</color>",
                ColorUtility.ToHtmlStringRGB(FrontendCardReference.COLOR_COMMON), cardLimits.common,
                LocalisationManager.Instance.LookupString("deck.popup.rarity1")));
        }
        if (cardLimits.rare > 0)
        {
            ret.Add(string.Format("<color=#{0}>{1} {2}</color>",
                ColorUtility.ToHtmlStringRGB(FrontendCardReference.COLOR_RARE), cardLimits.rare,
                LocalisationManager.Instance.LookupString("deck.popup.rarity2")));
        }
        if (cardLimits.epic > 0)
        {
            ret.Add(string.Format("<color=#{0}>{1} {2}</color>",
                ColorUtility.ToHtmlStringRGB(FrontendCardReference.COLOR_EPIC), cardLimits.epic,
                LocalisationManager.Instance.LookupString("deck.popup.rarity3")));
        }
        if (cardLimits.mythic > 0)
        {
            ret.Add(string.Format("<color=#{0}>{1} {2}</color>",
                ColorUtility.ToHtmlStringRGB(FrontendCardReference.COLOR_MYTHIC), cardLimits.mythic,
                LocalisationManager.Instance.LookupString("deck.popup.rarity4")));
        }

        string orString = string.Format(" {0} ", LocalisationManager.Instance.LookupString("social.clans.request.or"));
        return String.Join(orString, ret.ToArray());
    }

    /// <summary>
    /// Set members so the click on delegate controls this popup
    /// </summary>
    public void Init(System.Action<FrontendCardReference> callback, int clanLevel)
    {
        this.callback = callback;
        // The template is hidden so that only clones, which InflateCardPrefab re-activates, appear
        // in the list.
        cardTemplate = cardLink.GetPrefabInstance().GetComponent<DeckCardController>();
		cardTemplate.gameObject.SetActive(false);

        // Stays disabled until a card is clicked.
        RequestButton.interactable = false;

        // cardsToRequest is indexed by clanLevel directly, while the label shows clanLevel + 1, so
        // level 0 displays as 1.
        CardLimits cardLimits = FriendsManager.Instance.GetSocialSettings().cardsToRequest[clanLevel];
        RequestCapLabel.text = LocalisationManager.Instance.LookupString("social.clans.request.capacity", clanLevel + 1) +
            " " + GetCardLimits(cardLimits);

        RenderCards(allCardsContent, cardLimits);

        ContentScrollRect.StopMovement();
        // Stops any scroll momentum, then tweens to the top of the list (normalized position 1)
        // over 0.2 seconds.
        DOTween.To(() => ContentScrollRect.verticalNormalizedPosition, x => ContentScrollRect.verticalNormalizedPosition = x, 1.0f, 0.2f);
    }

    void Update()
	{
        // Enter behaves like the Request button and does nothing until a card is selected.
        if(Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) ) {
            RequestButtonPressed();
        }

        if(selectedCard == null) {
		return;
	}
	// Each frame while a card is selected, NotSelected is reset and fired again on every other
	// card.
	foreach (var item in cardItems) {
            item.GetComponent<Animator>().ResetTrigger("NotSelected");
            if (item.gameObject != selectedCard.gameObject) {
			item.GetComponent<Animator>().SetTrigger("NotSelected");
		}
	}
	}

    /// <summary>
    /// Perform Request of cards.
    /// </summary>
    public void RequestButtonPressed() {
        if (selectedCard == null) {
            return;
        }
        // The callback runs before the popup closes.
        callback(selectedCard.cardReference);
        CloseButtonPressed();
    }

    /// <summary>
    /// Close this instance.
    /// </summary>
    public override void Close() {
        GameObject.Destroy(gameObject);
    }

    public override void SetInteractive(bool isInteractive) {
    }

    /// <summary>
	/// Read the profile data
	/// </summary>
	private List<FrontendCardReference> FetchStructuredCardData(CardLimits cardLimits)
	{
		var cardInstances = new List<MetaCard>();
		cardInstances.AddRange(MonoSingletonAuto<ProfileManager>.Instance.Cards("hero"));
		cardInstances.AddRange(MonoSingletonAuto<ProfileManager>.Instance.Cards("tower"));
		cardInstances.AddRange(MonoSingletonAuto<ProfileManager>.Instance.Cards("creep"));
        // Rarities with a positive limit are kept as lower-case names and compared against each
        // card's lower-cased Rarity.
        HashSet<string> raritySet = new HashSet<string>();
        if (cardLimits.common > 0)
        {
            raritySet.Add("common");
        }
        if (cardLimits.rare > 0)
        {
            raritySet.Add("rare");
        }
        if (cardLimits.epic > 0)
        {
            raritySet.Add("epic");
        }
        if (cardLimits.mythic > 0)
        {
            raritySet.Add("mythic");
        }

        // Disabled cards are dropped. The rest are sorted by TypeSortVal ascending, then
        // RaritySortVal descending, then ElixirCost descending.
        return cardInstances.Select(c => new FrontendCardReference(c)).Where(c =>
                raritySet.Contains(c.Rarity.ToLower()) && !c.Disabled)
            .OrderBy(c => c.TypeSortVal)
            .ThenByDescending(c => c.RaritySortVal)
            .ThenByDescending(c => c.ElixirCost).ToList();
	}

    /// Render Library
    private void RenderCards(Transform librarySlotParent, CardLimits cardLimits) {
		var frontendCardData = FetchStructuredCardData(cardLimits);
        InstantiateCardPrefabs(frontendCardData, librarySlotParent, LibraryCardWidth, false, true);
    }

	private void InstantiateCardPrefabs(IEnumerable<FrontendCardReference> cards, Transform parent, float width, bool isInDeck, bool hideElixir = false)
	{
		foreach (var card in cards)
		{
			// Cards with a NextLevelCost of 0 get no clone and never enter cardItems.
			if (card.NextLevelCost == 0) continue;

			var instance = InflateCardPrefab(parent);
            if (hideElixir) {
                instance.ShouldShowCardCurrencyReq(false);
            }
            cardItems.Add(instance);
            instance.Interactive = false;
            instance.RenderCard(card, isInDeck);
			instance.SetWidth(width);
		}
	}

	/// Inflate View and add to parent transform
	[NotNull, Pure]
	private DeckCardController InflateCardPrefab(Transform parent)
	{
		var instance = UnityEngine.GameObject.Instantiate(cardTemplate) as DeckCardController;
		instance.gameObject.SetActive(true);
		instance.transform.SetParent(parent, false);
		instance.transform.localScale = Vector3.one;
        instance.GetComponent<Animator>().runtimeAnimatorController = cardAnimatorController;
        // The handler captures this clone. It enables Request, stores the clone as the selection,
        // marks every other clone NotSelected, marks this clone Selected and posts the selection
        // sound.
        instance.OnCardClick += card =>
        {
            RequestButton.interactable = true;
            selectedCard = instance;
            foreach (var c in cardItems)
            {
                if (c != instance)
                {
                    c.GetComponent<Animator>().SetTrigger("NotSelected");
                }
            }
            instance.GetComponent<Animator>().SetTrigger("Selected");
            Fabric.EventManager.Instance.PostEvent(cardSelectedSFX);
        };
        return instance;
	}
}
}
