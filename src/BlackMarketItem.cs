using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zeus.UI;
using System;
using System.Collections;
using System.Globalization;

/// <summary>
/// Handles working with a BlackMarketItem and showing its details.
/// It will take care of animations (where and when the item is scaled up 
/// or down to be selected or replaced).
/// </summary>
public class BlackMarketItem : MonoBehaviour {

	private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger (typeof(BlackMarketItem));

	[SerializeField]
	private TextMeshProUGUI Name;

	[SerializeField]
	private TextMeshProUGUI Subtitle;

	[SerializeField]
	private TextMeshProUGUI Quantity;

	[SerializeField]
	private TextMeshProUGUI Cost;

	[SerializeField]
	private Image CardImage;

	[SerializeField]
	private Image RarityGlow;

	[SerializeField]
	private GameObject NewTag;

	[SerializeField]
	private GameObject CollectedSlot;

	[SerializeField]
	private Image CollectedImage;

	[SerializeField]
	private ChestAttachPoint ChestContainer;

	[SerializeField]
	private GameObject NotPurchasedStatePanel;

	[SerializeField]
	private GameObject SoldOutStatePanel;

	[SerializeField]
	private Animator itemAnimator;

	[SerializeField]
	private Slider ProgressBar;

	[SerializeField]
	private Image ProgressFillImage;

	[SerializeField]
	private TextMeshProUGUI ProgressText;

	[SerializeField]
	private Sprite progressGreen;

	[SerializeField]
	private Sprite progressBlue;

	// Card Rarity Glow Sprites
	[SerializeField]
	private Sprite cardRarityGlowRare;

	[SerializeField]
	private Sprite cardRarityGlowEpic;

	[SerializeField]
	private Sprite cardRarityGlowMythic;

	// Sfx fields
	[SerializeField]
	private string RefreshPopSFX = "refresh_pop";

	// Animation fields
	[SerializeField]
	private Transform CurrencyStartingPoint;

	[SerializeField]
	private StoreCurrencyStream CurrencyStreamPrefab;

	[SerializeField]
	private CardStream CardStreamPrefab;

	[SerializeField]
	private GameObject RarityVfxContainer;

	[SerializeField]
	private GameObject ChestVfxContainer;

	// Internal values.
	private BlackMarketOffer data;
	private Action<string> ScrollStoreToCategory;
	private BlackMarketCardPurchasePopup itemPurchasePopupInstance;
	private FrontendCardReference card;
	/// <summary>
	/// Balances read at the end of Buy. UpdateData hands the matching one to the currency stream,
	/// together with the offer quantity.
	/// </summary>
	private long GoldValueCached;
	private long GemValueCached;
	/// <summary>
	/// Stops a second not-enough-currency popup from starting while the chest popup is still
	/// closing. ShowNotEnoughCurrencyPop clears it.
	/// </summary>
	private bool CurrencyPopupLaunched;

	/// <summary>
	/// Builds the view once per offer. Chests show the chest model and an optional subtitle. Every
	/// other card shows art, rarity VFX, quantity and a progress bar.
	/// </summary>
	public void Init(BlackMarketOffer data, SpriteAtlasMap cardSprites, Action<string> scrollStoreToCategory, bool bonusItemClaimed) {
		this.data = data;
		ScrollStoreToCategory = scrollStoreToCategory;

		// The collected slot stays visible until the bonus item is claimed.
		CollectedSlot.SetActive (!bonusItemClaimed);

		SetUpdatableInfo (data);

		Cost.text = data.GetCost ();
		Quantity.text = string.Format ("x{0}", LocalisationManager.Instance.FormatIntToString (data.Qty));
		NewTag.SetActive (data.Display.NewOffer);

		bool isChest = CardTypeExt.From (data.CardFID) == CardType.CHEST;
		ChestContainer.gameObject.SetActive (isChest);
		CardImage.gameObject.SetActive (!isChest);
		RarityGlow.gameObject.SetActive (!isChest);
		ProgressBar.gameObject.SetActive (!isChest);
		// Chests have no quantity or progress, so these are hidden for them.
		Quantity.gameObject.SetActive (!isChest);

		if (isChest) {
			ChestCardDefinition chestDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition> (data.CardFID);
			Name.text = LocalisationManager.Instance.LookupString (chestDef.localisedName);
			ChestContainer.AttachChest (chestDef, false);

			bool hasSubtitle = !string.IsNullOrEmpty (data.Display.SubtitleKey);
			Subtitle.gameObject.SetActive (hasSubtitle);
			if (hasSubtitle) {
				Subtitle.text = LocalisationManager.Instance.LookupString (data.Display.SubtitleKey);
			}

			// Add Chest BG VFX if there is a matching resource present.
			if (!string.IsNullOrEmpty (data.Display.ChestBgVFX)) {
				// Resources.Load returns null when no prefab has that name. In that case no
				// background effect is added.
				GameObject chestBgVfx = Resources.Load<GameObject> ("StoreAssets/Prefabs/Pfx/" + data.Display.ChestBgVFX);
				if (chestBgVfx != null) {
					Instantiate (chestBgVfx, ChestVfxContainer.transform);
				}
			}
		} else {
			var cardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition (data.CardFID);
			card = new FrontendCardReference (cardDef, true);
			Name.text = LocalisationManager.Instance.LookupString (card.FriendlyName);
			CardImage.sprite = cardSprites.GetSpriteByName (card.ImagePath);
			// Rarity is lowercased here, and SetRarityVfx title-cases it again to build the prefab
			// name.
			SetRarityVfx (card.Rarity.ToLower (), card.FID);
			SetProgressBar (card);

			// show the localised rarity name, and use different localisation text for free offer
			if (data.Cost != 0) {
				Subtitle.text = card.GetRarityText ();
			} else {
				Subtitle.text = LocalisationManager.Instance.LookupString ("store.blackmarket.free.item");
			}
		}
	}

	/// <summary>
	/// Common hides the glow. Rarities other than rare, epic and mythic keep whatever sprite was
	/// assigned before.
	/// </summary>
	private void SetRarityGlow(FrontendCardReference card) {
		RarityGlow.gameObject.SetActive (!card.Rarity.ToLower ().Equals ("common"));
		switch (card.Rarity.ToLower ()) {
		case "rare":
			RarityGlow.sprite = cardRarityGlowRare;
			break;
		case "epic":
			RarityGlow.sprite = cardRarityGlowEpic;
			break;
		case "mythic":
			RarityGlow.sprite = cardRarityGlowMythic;
			break;
		}
	}

	private void SetRarityVfx(string rarity, string friendlyID) {
		// Disable previous VFX, if any.
		RarityGlow.gameObject.SetActive (false);

		// Common cards get no VFX. So does any FID starting with "commodity", in any case. The
		// glow stays hidden either way.
		if (rarity.Equals ("common") || friendlyID.ToLower().StartsWith("commodity")) {
			return;
		}

		// Example: "epic" becomes "Epic", which loads BlackMarketItemCardVFXEpic. A rarity with no
		// matching prefab adds nothing.
		var rarityCapitalised = CultureInfo.InvariantCulture.TextInfo.ToTitleCase (rarity.ToLower ());
		GameObject rarityPrefab = Resources.Load<GameObject> ("StoreAssets/Prefabs/Pfx/BlackMarketItemCardVFX" + rarityCapitalised);
		if (rarityPrefab != null) {
			Instantiate (rarityPrefab, RarityVfxContainer.transform);
		}
	}

	private void SetProgressBar(FrontendCardReference card) {
		// Get the updated quantity for the card from the profile.
		var profileCard = MonoSingletonAuto<ProfileManager>.Instance.CardLikeFriendlyID (card.CardType, card.FID);
		// When the player owns the card, the profile copy replaces the definition, so the bar
		// shows the owned quantity.
		if (profileCard != null) {
			card = new FrontendCardReference (profileCard);
		}

		// Example: 12 owned of 20 needed gives 0.6. The Slider clamps values above its maximum. If
		// NextLevelCardsNeeded is 0, the float division gives infinity or NaN instead of throwing.
		this.ProgressBar.value = (float)card.Qty / card.NextLevelCardsNeeded;
		ProgressText.text = string.Format ("{0}/{1}", 
			LocalisationManager.Instance.FormatIntToString (card.Qty, false), 
			LocalisationManager.Instance.FormatIntToString (card.NextLevelCardsNeeded, false));
		// The bar is green once the card is at max level or already holds enough copies to level
		// up, and blue otherwise.
		ProgressFillImage.sprite = card.isMaxLevel () || card.Qty >= card.NextLevelCardsNeeded ? progressGreen : progressBlue;

		CardType cardType = CardTypeExt.From (data.CardFID);
		// Coin and gem offers still go through the lookups above, and only then hide the bar.
		if (cardType == CardType.COINS || cardType == CardType.GEMS) {
			ProgressBar.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// Rebuilds the card reference from its definition so the bar picks up the latest profile
	/// quantity. Chests have no bar.
	/// </summary>
	private void SetProgressBar() {
		CardType cardType = CardTypeExt.From (data.CardFID);
		if (cardType != CardType.CHEST) {
			var unitCardDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition (data.CardFID);
			var card = new FrontendCardReference (unitCardDef, true);
			SetProgressBar (card);
		}
	}

	/// <summary>
	/// Sets the changable data, meant to be set on init and then updated later. This is a separate function from Init(),
	/// because the UI is only supposed to update after a packet is recieved, not when its presented to the user.
	/// </summary>
	/// <param name="data">Data, with updated info.</param>
	private void SetUpdatableInfo(BlackMarketOffer data) {
		CollectedImage.gameObject.SetActive (data.Claimed);

		// Both panels use the same comparison, so exactly one of them is active. A purchase limit
		// of 0 shows sold out.
		NotPurchasedStatePanel.SetActive (data.PurchasedCount < data.PurchaseLimit);
		SoldOutStatePanel.SetActive (data.PurchasedCount >= data.PurchaseLimit);
	}

	/// <summary>
	/// Updates the item with the updated data recieved from the server
	/// </summary>
	/// <param name="newData">New data.</param>
	public void UpdateData(BlackMarketOffer newData) {
		// View might not be present to show anything.
		UIManager uiManager = GameObject.FindObjectOfType<UIManager> ();
		if (uiManager == null) {
			return;
		}

		// The type and the claim transition must be read from the old data before it is replaced
		// below.
		CardType itemCardType = CardTypeExt.From (data.CardFID);
		bool claimedUpdate = false;
		if (!data.Claimed && newData.Claimed) {
			claimedUpdate = true;
		}

		// Update the local card object with the new one.
		data = newData;

		// Refreshing the profile, because some underlying systems need their data up-to-date 
		// before purchases are recorded.
		if (itemCardType != CardType.COINS && itemCardType != CardType.GEMS) {
			MonoSingleton<GlobalMenuController>.Instance.UpdateBackendControlledData();
		}
			
		SetUpdatableInfo (data);
		SetProgressBar ();

		// Play item-specific claim animation, if this update indicates an item successfully claimed.
		bool isFree = data.Cost <= 0;
		// The animation plays only on the not-claimed to claimed transition. The reward step below
		// still runs on every update that gets past the UIManager check.
		if (claimedUpdate) {
			itemAnimator.SetTrigger (isFree ? "ItemPurchasedFree" : "ItemPurchasedStandard");
		}

		switch (itemCardType) {
		case CardType.CHEST:
			OpenChest ();
			break;
		case CardType.COINS:
		case CardType.GEMS:
			var storedCurrency = itemCardType == CardType.COINS ? GoldValueCached : GemValueCached;
			var currencyStreamObject = Instantiate (CurrencyStreamPrefab, gameObject.transform);
			PlayCurrencySFX (itemCardType, currencyStreamObject);
			currencyStreamObject.StartStream (CurrencyStartingPoint, itemCardType, storedCurrency, data.Qty);
			break;
		case CardType.OTHER_CARDS:
			var cardStreamObject = Instantiate (CardStreamPrefab, gameObject.transform);
			// Takes the ceremony origin and rotations from the card popup opened in Buy, then
			// closes that popup.
			cardStreamObject.ShowCardStream (uiManager.UIWorldCamera, itemPurchasePopupInstance.GetCardCeremonyOrigin (), itemPurchasePopupInstance.GetCardRotations (), card.ImagePath, data.Qty);
			itemPurchasePopupInstance.CloseButtonPressed ();
			break;
		}
	}

	private void PlayCurrencySFX(CardType cardType, StoreCurrencyStream currencyStream) {
		string soundEventCollect = string.Empty;
		string soundEventCollectionDone = string.Empty;
		if (cardType == CardType.COINS) {
			soundEventCollect = "ui_quests_coin";
			soundEventCollectionDone = "ui_quests_coinTail";
		} else {
			soundEventCollect = "ui_quests_gem";
			soundEventCollectionDone = "ui_quests_gemTail";
		}

		// The collect sound starts now. When the stream reports it has finished, the sound is
		// stopped immediately and the tail sound plays.
		Fabric.EventManager.Instance.PostEvent (soundEventCollect);
		currencyStream.OnAnimationFinished = () => {
			Fabric.EventManager.Instance.PostEvent (soundEventCollect, Fabric.EventAction.StopSoundImmediately);
			Fabric.EventManager.Instance.PostEvent (soundEventCollectionDone);
		};
	}

	/// <summary>
	/// Triggers a resize event on the item, so that it can create an illusion
	/// of breathing when animating.
	/// </summary>
	public void PlayPulseAnimation() {
		itemAnimator.SetTrigger ("ItemRefreshed");

		// Play a sound when the item Refreshed.
		Fabric.EventManager.Instance.PostEvent (RefreshPopSFX);
	}
		
	/// <summary>
	/// Triggers the disappear animation, which plays just before destroying an item, so that the transition
	/// looks smoother.
	/// </summary>
	public void PlayDisappearAnimation() {
		itemAnimator.SetTrigger ("ItemDisappeared");
	}

	/// <summary>
	/// Plays the 'item hidden' animation which will toggle the alpha.
	/// </summary>
	public void PlayHiddenAnimation() {
		itemAnimator.Play ("MarketItemHidden");
	}
		
	/// <summary>
	/// This is being used to layout what appears as the table background. This is to create the illusion that
	/// the cards are placed on it. Cards will follow the background, and animate based on its positions.
	/// </summary>
	public void SetAndStretchToParentSize(RectTransform parent, Transform childTransform) {
		// Anchors at 0 and 1 with zero offsets make this item's rect cover its parent exactly.
		// Passing false to SetParent keeps local values rather than the world position.
		childTransform.SetParent (parent, false);
		RectTransform rect = this.GetComponent<RectTransform> ();
		rect.anchorMin = new Vector2 (0, 0);
		rect.anchorMax = new Vector2 (1, 1);
		rect.pivot = new Vector2 (0.5f, 0.5f);
		rect.anchoredPosition3D = Vector3.zero; 
		rect.offsetMax = Vector2.zero; 
		rect.offsetMin = Vector2.zero; 
	}
	
	private void OpenChest() {
		// Without a profile card for this chest there is nothing to open, so no gacha is
		// requested.
		MetaCard metaCard = MonoSingletonAuto<ProfileManager>.Instance.FindCard (data.CardFID);
		if (metaCard == null) {
			return;
		}

		// The gacha screen opens only from this callback, and only when the server reports no
		// error.
		MonoSingletonAuto<ProfileManager>.Instance.RequestPullRegularGacha(metaCard.IID, 
			skipGacha: false, 
			doLoadingOverlay: false, 
			serverCB: (bool error) => {
				if (!error) {
					OnGatchaDataReceived();
				} else {
					Logger.Warn("Failed to fetch gacha rewards from the server ...");
				}
			});
	}

	private void OnGatchaDataReceived() {
		// The top bar shows what the chest gave.
		MonoSingleton<GlobalMenuController>.Instance.UpdateBackendControlledData();
		// VeryRawRewards may be null. With no reward IDs, the gacha screen is not shown.
		string[] rewardCards = MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null ?
			MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
		if (rewardCards == null) {
			Logger.Warn("Failed to load chest rewards...");
			return;
		}

		UIManager uiManager = GameObject.FindObjectOfType<UIManager> ();
		uiManager.ShowNewScreen ("GachaScreenUI", (Zeus.UI.ScreenBase sceenBase) => {
			// Mark that we are transitioning between chest to gacha screen.
			BlackMarketManager.Instance.TransitionToGachaScreen = true;

			// Start the intro to the gacha screen, this will goto the next state of bm screen.
			GachaScreenUI scrpt = GameObject.FindObjectOfType<GachaScreenUI>();
			ChestCardDefinition cDef = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition (data.CardFID) as ChestCardDefinition;
			scrpt.StartGachaSequence(cDef, rewardCards);
		});
	}

	/// <summary>
	/// Exectutes the buying action of the item, which if not free,
	/// will just show a popup for confirmation, and once the user accepts
	/// it, will make the call to the BlackMarketManager::BuyItem(string slotId).
	/// </summary>
	public void Buy() {
		// Final guard against double purchase. This will also be verified on the server.
		if (data.PurchasedCount >= data.PurchaseLimit) {
			return;
		}

		// A cost of 0 or below buys directly, with no confirmation popup and no affordability
		// check.
		bool isFree = data.Cost <= 0;
		if (isFree) {
			BlackMarketManager.Instance.BuyItem (data.SlotId);
        } else {
			CardType cardType = CardTypeExt.From (data.CardFID);
			
			// Cards are checked for funds before their popup opens. Chests are checked when
			// confirm is pressed, so the chest popup always opens.
			if (cardType != CardType.CHEST && !CanAfford ()) {
				ShowNotEnoughCurrencyPopup ();
				return;
			}
					
			if (cardType == CardType.CHEST) {
				BlackMarketChestPurchasePopup chestConfirmationPopup = BlackMarketChestPurchasePopup.LaunchPurchasePopup (data);

				Action onChestPurchasePrimaryClick = () => {
					// When funds are short, the chest popup closes first and the currency popup
					// appears after its exit animation.
					if (!CanAfford ()) {
						if (!CurrencyPopupLaunched) {
							CurrencyPopupLaunched = true;
							StartCoroutine (ShowNotEnoughCurrencyPop (chestConfirmationPopup));
						}
					} else {
						BlackMarketManager.Instance.BuyItem (data.SlotId);
					}
				};
				chestConfirmationPopup.SetPrimaryButtonAction (onChestPurchasePrimaryClick);
				PopupManager.LaunchPopup (chestConfirmationPopup, false);
			} else {
				itemPurchasePopupInstance = BlackMarketCardPurchasePopup.LaunchPurchasePopup (card, data);
				itemPurchasePopupInstance.SetPrimaryButtonAction (() => {
					BlackMarketManager.Instance.BuyItem (data.SlotId);
				});
				PopupManager.LaunchPopup (itemPurchasePopupInstance, false);
			}
		}

		// Reached on every path except the purchase-limit guard and a card shortfall. UpdateData
		// starts the currency stream from these values.
		GoldValueCached = MonoSingletonAuto<ProfileManager>.Instance.Gold ();
		GemValueCached = MonoSingletonAuto<ProfileManager>.Instance.Gems ();
	}

	IEnumerator ShowNotEnoughCurrencyPop(BlackMarketChestPurchasePopup chestConfirmationPopup) {
		chestConfirmationPopup.CloseButtonPressed ();
		// Waiting for the exit animation keeps the two popups from overlapping. The flag is
		// cleared only after the new popup is launched.
		yield return new WaitUntil (() => chestConfirmationPopup.IsExitAnimationFinished ());
		ShowNotEnoughCurrencyPopup ();
		CurrencyPopupLaunched = false;
	}

	private bool CanAfford() {
		// Any currency other than GOLD is compared against gems.
		if (data.CurrencyType == CurrencyType.GOLD) {
			return MonoSingletonAuto<ProfileManager>.Instance.Gold () >= data.Cost;
		} else {
			return MonoSingletonAuto<ProfileManager>.Instance.Gems () >= data.Cost;
		}
	}

	private void ShowNotEnoughCurrencyPopup() {
		string title = string.Empty;
		string description = string.Empty;
		// A currency other than GOLD or GEMS leaves the title and description empty.
		switch (data.CurrencyType) {
		case CurrencyType.GOLD:
			title = LocalisationManager.Instance.LookupString ("store.popup.notEnoughGold.title");
			description = LocalisationManager.Instance.LookupString ("store.popup.notEnoughGold.desc");
			break;
		case CurrencyType.GEMS:
			title = LocalisationManager.Instance.LookupString ("store.popup.notEnoughGems.title");
			description = LocalisationManager.Instance.LookupString ("store.popup.notEnoughGems.desc");
			break;
		}

		GenericPopup popup = GenericPopup.LaunchTwoButtonPopup(title, 
			description, 
			LocalisationManager.Instance.LookupString ("store.popup.notEnough.button"),
			"Cancel");
		popup.SetPrimaryButtonAction (() => {
			// Moves the store to its gold or gems section, then closes every open popup.
			ScrollStoreToCategory.Invoke (data.CurrencyType == CurrencyType.GOLD ? "gold" : "gems");
			PopupManager.Instance.CloseAllPopups ();
		});
		popup.SetSecondaryButtonAction (() => {
			PopupManager.Instance.CloseAllPopups ();
		});
		PopupManager.LaunchPopup(popup, false);
	}
}
