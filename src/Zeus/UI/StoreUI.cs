/*
 * Builds the shop screen from the active store categories by loading category and item prefabs
 * from Resources, and keeps a lowercase name-to-root map that scrolling, snapping and deep links
 * use. The starter-bundle offer is hidden once it is bought, expired or absent. The black market
 * is drawn into its own category, and its manager events are subscribed during that render and
 * removed in StopScreen. Item presses go through an optional confirmation popup and then to either
 * a store IAP path or an in-game currency path, with one purchase in flight at a time. Each path
 * records outcome tags that StopScreen sends in one analytics event, together with the time spent
 * since StartScreen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fabric;
using log4net;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Zeus.UI
{
	public class StoreUI : ScreenBase
	{
		/// <summary>
		/// Set from outside before the store closes; StopScreen reports it, using "navBar" when it
		/// is empty, and then clears it for the next visit.
		/// </summary>
		public static string interaction_context;

		[SerializeField]
		RectTransform StoreRoot;
		[SerializeField]
		ScrollRect InnerScrollRect;
		/// <summary>
		/// Outcome tags for the current visit; the set collapses repeats, StartScreen clears it and
		/// StopScreen sends it, or "no_purchase" when it is empty.
		/// </summary>
		HashSet<string> Outcome = new HashSet<string>();

		[Header("Currency Stream")]
		[SerializeField]
		private Transform currencyStartPoint;
		[SerializeField]
		private Views.AnimatedCoin coinObject;
		[SerializeField]
		private Views.AnimatedCoin gemObject;
		[SerializeField]
		private CurrencyPurchaseCeremony currencyPurchaseCeremony;
		[SerializeField]
		private SpriteAtlasMap cardSprites;
		[SerializeField]
		private string goldPurchaseAudioKey = "ui_shop_purchase_coins";
		[SerializeField]
		private string gemsPurchaseAudioKey = "ui_shop_purchase_gems";
		[SerializeField]
		private GameObject iosHomeBar;

		private const string BLACK_MARKET_CATEGORY = "blackmarket";
		private const string SPECIAL_OFFER_CATEGORY = "offer";

		/// <summary>
		/// Taken from the "blackmarket" category root in RenderBlackMarket; the update, refresh and
		/// re-render callbacks all assume that render has already happened.
		/// </summary>
		private BlackMarketRenderer blackMarketRenderer;
		/// <summary>
		/// Set when a purchase starts and cleared by the completion and failure paths; while it is
		/// set, ItemPurchased ignores further presses, including double taps.
		/// </summary>
		private bool waitingOnPurchase;
		/// <summary>
		/// Set when an IAP for a SpecialOfferItem completes; the second IAP callback then opens the
		/// chest and clears it.
		/// </summary>
		private bool waitingOnChest;

		private float StartTime;
		private bool screenActive = true;
		private float blackMarketAnimationDelay = 0.5f;
		private bool offerActive;

		private static Action cachedCallback;
		/// <summary>
		/// Keys are lowercased category names, filled by RenderCategory; Dictionary.Add throws if
		/// two categories lowercase to the same name.
		/// </summary>
		private Dictionary<string, RectTransform> contents = new Dictionary<string, RectTransform>();

		public override void SetupScreen(UIState state, UIManager uiManager)
		{
			base.SetupScreen(state, uiManager);
			// The offer starts active and is switched off by any failing test: no card, a positive
			// Value (for example 1, meaning already owned), or a first timestamp in the past.
			this.offerActive = true;
			global::MetaCard metaCard = ProfileManager.Instance.CardByFriendlyID("offer", "offerStarterBundle");
			if (metaCard == null)
			{
				this.offerActive = false;
			}
			else
			{
				if (metaCard.Value > 0L)
				{
					this.offerActive = false;
				}
				else
				{
					if (metaCard.TimeStamps[0].IsInThePast())
					{
						this.offerActive = false;
					}
				}
			}
			// Every active category is rendered except "offer" while the offer is inactive, so
			// contents never gains an "offer" key in that case.
			foreach (StoreContentCategory metaStoreContent in StoreContentManager.Instance.GetActiveCategories())
			{
				if (!(metaStoreContent.CategoryName == "offer" && !this.offerActive))
				{
					this.RenderCategory(metaStoreContent);
				}
			}
			OfferTimer componentInChildren = base.GetComponentInChildren<OfferTimer>();
			if (componentInChildren != null)
			{
				// The countdown is given the same first timestamp whose expiry switches the offer
				// off.
				componentInChildren.initialise(metaCard.TimeStamps[0].Time());
			}
			// The home bar overlay is shown only on the iPhoneX screen type.
			this.iosHomeBar.SetActive(uiManager.screenType == AtypicalScreenTypes.iPhoneX);
		}

		public void Update()
		{
			// Repeats the SetupScreen test every frame, so an offer bought or expired while the
			// store is open is noticed at once.
			bool wasOfferActive = this.offerActive;
			global::MetaCard metaCard = ProfileManager.Instance.CardByFriendlyID("offer", "offerStarterBundle");
			if (metaCard == null)
			{
				this.offerActive = false;
			}
			else
			{
				if (metaCard.Value > 0L)
				{
					this.offerActive = false;
				}
				else
				{
					if (metaCard.TimeStamps[0].IsInThePast())
					{
						this.offerActive = false;
					}
				}
			}
			// A change in either direction removes the scene object found by the name
			// SpecialOffers(Clone); a failed lookup does nothing.
			if (wasOfferActive != this.offerActive)
			{
				GameObject gameObject = GameObject.Find("SpecialOffers(Clone)");
				if (gameObject != null)
				{
					UnityEngine.Object.Destroy(gameObject);
				}
			}
		}

		public override void StartScreen()
		{
			base.StartScreen();
			this.Outcome.Clear();
			this.StartTime = Time.realtimeSinceStartup;
			// The nav bar handler is cast to Action<string> directly, so a handler of another type
			// throws here.
			Action<string> action = (Action<string>)this.state.FetchHandler(UIState.EventKeys.UpdateNavbar);
			action("Shop");
		}

		public override void StopScreen(bool clearRenderBuffer)
		{
			base.StopScreen(clearRenderBuffer);
			this.screenActive = false;
			// Delegate equality compares target and method, so these fresh delegates remove the
			// ones added by RenderBlackMarket(false).
			BlackMarketManager.Instance.bmItemUpdateEvent -= new EventHandler<BMUpdateEventArgs>(this.OnBlackMarketUpdate);
			BlackMarketManager.Instance.bmBonusItemUpdateEvent -= new EventHandler<BMClaimBonusEventArgs>(this.OnBlackMarketUpdate);
			BlackMarketManager.Instance.marketRefreshedEvent -= new EventHandler(this.OnMarketRefreshed);
			BlackMarketManager.Instance.SetCallbacks(null, null);
			// Real time is used, so the measured visit length is not changed by Time.timeScale.
			float timeInStore = Time.realtimeSinceStartup - this.StartTime;
			interaction_context = (string.IsNullOrEmpty(StoreUI.interaction_context) ? "navBar" : StoreUI.interaction_context);
			Analytics.Instance.Send(AnalyticsEvents.Standard.StoreInteraction("store", timeInStore, (this.Outcome.Count > 0) ? this.Outcome.ToArray<string>() : new string[]
			{
				"no_purchase"
			}, interaction_context, BlackMarketManager.Instance.Analytics.BlackMarketSeen), null);
			// Both values are reset after sending, so the next visit starts with no context and
			// the black market marked as unseen.
			StoreUI.interaction_context = string.Empty;
			BlackMarketManager.Instance.Analytics.BlackMarketSeen = false;
		}

		private void RenderBlackMarket(bool marketRefresh)
		{
			BlackMarketData blackMarketData = BlackMarketManager.Instance.BlackMarketData;
			// Without data or offers, nothing is drawn and no manager events are subscribed.
			if (!(blackMarketData == null || blackMarketData.Offers == null))
			{
				// The "blackmarket" entry must already be in contents; RenderCategory adds it
				// before calling here.
				this.blackMarketRenderer = this.contents["blackmarket"].gameObject.GetComponent<BlackMarketRenderer>();
				foreach (global::BlackMarketOffer blackMarketOffer in blackMarketData.Offers)
				{
					bool isFree = blackMarketOffer.Cost <= 0;
					// The prefab path joins a base name chosen by cost with the display style; a
					// cost of 0 or below picks BlackMarketItemFree followed by the style.
					string itemPrefabName = isFree ? "BlackMarketItemFree" : "BlackMarketItem";
					global::BlackMarketItem blackMarketItem = Resources.Load<global::BlackMarketItem>("StoreAssets/Prefabs/BlackMarket/" + itemPrefabName + blackMarketOffer.Display.Style);
					if (blackMarketItem == null)
					{
						StoreUI.logger.ErrorFormat("Prefab for the black market item name={0} style={1} does not exist, check design on the metagame server !", itemPrefabName, blackMarketOffer.Display.Style);
						// A missing prefab ends the whole render, so later offers, the bonus item
						// and the event subscriptions are all skipped.
						return;
					}
					global::BlackMarketItem blackMarketItemInstance = UnityEngine.Object.Instantiate<global::BlackMarketItem>(blackMarketItem);
					blackMarketItemInstance.Init(blackMarketOffer, this.cardSprites, new Action<string>(this.ScrollToCategory), blackMarketData.BonusItem.Claimed);
					// On a refresh, only paid items start hidden; free items appear at once.
					if (marketRefresh && !isFree)
					{
						blackMarketItemInstance.PlayHiddenAnimation();
					}
					this.blackMarketRenderer.AddItem(blackMarketOffer.SlotId, blackMarketItemInstance.gameObject);
				}
				global::BonusItem bonusItem = Resources.Load<global::BonusItem>("StoreAssets/Prefabs/BlackMarket/BlackMarketBonusItem" + blackMarketData.BonusItem.Display.Style);
				if (bonusItem == null)
				{
					StoreUI.logger.ErrorFormat("Prefab for the bonus black market item with style={0} does not exist, check design on the metagame server !", new object[]
					{
						blackMarketData.BonusItem.Display.Style
					});
				}
				else
				{
					global::BonusItem bonusItemInstance = UnityEngine.Object.Instantiate<global::BonusItem>(bonusItem);
					bonusItemInstance.Init(blackMarketData.BonusItem, this.cardSprites);
					this.blackMarketRenderer.AddItem(blackMarketData.BonusItem.SlotId, bonusItemInstance.gameObject);
					if (marketRefresh)
					{
						this.blackMarketRenderer.PlayRefreshAnimation();
					}
					// Subscriptions are made only on the first render (marketRefresh false), so a
					// refresh re-render does not add a second handler for each event. They are
					// reached only when the bonus prefab loaded.
					if (!marketRefresh)
					{
						BlackMarketManager.Instance.bmItemUpdateEvent += new EventHandler<BMUpdateEventArgs>(this.OnBlackMarketUpdate);
						BlackMarketManager.Instance.bmBonusItemUpdateEvent += new EventHandler<BMClaimBonusEventArgs>(this.OnBlackMarketUpdate);
						BlackMarketManager.Instance.marketRefreshedEvent += new EventHandler(this.OnMarketRefreshed);
						BlackMarketManager.Instance.SetCallbacks(new Action<string>(this.ScrollToCategory), new Action<string>(this.LogBlackMarketItem));
					}
				}
			}
		}

		/// <summary>
		/// Unity's overloaded null check skips the update once this object has been destroyed.
		/// </summary>
		private void OnBlackMarketUpdate(object sender, BMUpdateEventArgs args)
		{
			if (base.gameObject != null)
			{
				this.blackMarketRenderer.UpdateItems(args.update);
			}
		}

		/// <summary>
		/// This overload handles the bonus-claim event and forwards its update the same way the
		/// item-update overload does.
		/// </summary>
		private void OnBlackMarketUpdate(object sender, BMClaimBonusEventArgs args)
		{
			if (base.gameObject != null)
			{
				this.blackMarketRenderer.UpdateItems(args.update);
			}
		}

		private void OnMarketRefreshed(object sender, EventArgs args)
		{
			if (base.gameObject != null)
			{
				// The shared backend data is refreshed first; the rebuild waits until the old
				// items have played their disappear animation.
				global::MonoSingleton<GlobalMenuController>.Instance.UpdateBackendControlledData();
				Action callback = delegate()
				{
					// Clears, re-renders with the refresh flag so the hidden and refresh
					// animations play, then lays out again; RenderCategory's daily-refresh path
					// uses the same sequence.
					this.blackMarketRenderer.ClearItems();
					this.RenderBlackMarket(true);
					this.blackMarketRenderer.Render();
				};
				this.blackMarketRenderer.PlayDisappearAnimation(callback);
			}
		}

		/// <summary>
		/// Given to the black-market manager through SetCallbacks, so black-market purchases add
		/// their own tags to the visit's outcome set.
		/// </summary>
		private void LogBlackMarketItem(string item)
		{
			if (base.gameObject != null)
			{
				this.Outcome.Add(item);
			}
		}

		private void RenderCategory(StoreContentCategory category)
		{
			global::CategoryRenderer categoryRenderer = Resources.Load<global::CategoryRenderer>("StoreAssets/Prefabs/Category/" + category.CategoryStyle);
			GameObject gameObject = Resources.Load<GameObject>("StoreAssets/Prefabs/Item/Placeholder");
			// A missing category template only logs, so that category is absent from contents and
			// cannot be scrolled to.
			if (categoryRenderer == null)
			{
				Debug.LogError(string.Format("Couldn't find template {0} for category {1}", category.CategoryStyle, category.CategoryName));
			}
			else
			{
				global::CategoryRenderer categoryRendererInstance = UnityEngine.Object.Instantiate<global::CategoryRenderer>(categoryRenderer);
				// Passing false keeps local layout values, so the category takes its placement
				// from StoreRoot rather than from its old world position.
				categoryRendererInstance.transform.SetParent(this.StoreRoot, false);
				categoryRendererInstance.name = category.CategoryName.ToLower();
				// The entry is added before the black market renders, because RenderBlackMarket
				// reads it back from contents.
				this.contents.Add(category.CategoryName.ToLower(), categoryRendererInstance.transform as RectTransform);
				if (!category.CategoryName.ToLower().Equals("blackmarket"))
				{
					foreach (StoreContentItem item in category.Content)
					{
						// RenderItem throws on a missing item template, which stops this category
						// and every category after it.
						Transform itemTransform = this.RenderItem(item);
						categoryRendererInstance.AttachItem(itemTransform);
					}
				}
				else
				{
					// Stale data is drawn at once, and the daily refresh later rebuilds the items
					// with the refresh animation.
					if (global::BlackMarketManager.Instance.BlackMarketOutOfDate())
					{
						this.RenderBlackMarket(false);
						Action onRefreshData = delegate()
						{
							this.blackMarketRenderer.ClearItems();
							this.RenderBlackMarket(true);
							this.blackMarketRenderer.Render();
						};
						global::BlackMarketManager.Instance.MarketDailyRefresh(onRefreshData);
					}
					else
					{
						this.RenderBlackMarket(false);
					}
					// A one-shot request from elsewhere to land on the black market; it is cleared
					// here so the next visit does not jump again.
					bool transitionToGachaScreen = global::BlackMarketManager.Instance.TransitionToGachaScreen;
					if (transitionToGachaScreen)
					{
						global::BlackMarketManager.Instance.TransitionToGachaScreen = false;
						this.ScrollToCategory("blackmarket");
					}
				}
				// The header and final layout come after all items are attached.
				categoryRendererInstance.SetHeader(category.LocalisationKey, category.CategoryName);
				categoryRendererInstance.Render();
			}
		}

		private Transform RenderItem(StoreContentItem item)
		{
			global::ItemRenderer itemRenderer = Resources.Load<global::ItemRenderer>("StoreAssets/Prefabs/Item/" + item.Style);
			if (itemRenderer == null)
			{
				// Unlike a missing category template, a missing item template throws instead of
				// logging.
				throw new Exception(string.Format("Couldn't find template {0} for category {1}", item.Style, item.Name));
			}
			global::ItemRenderer itemRendererInstance = UnityEngine.Object.Instantiate<global::ItemRenderer>(itemRenderer);
			itemRendererInstance.ProcessData(item);
			// Each instance reports its presses to ItemPurchasedPressed, which decides whether to
			// confirm before buying.
			itemRendererInstance.OnPurchaseItem += this.ItemPurchasedPressed;
			// Only chest items with a named effect get particles, and a missing effect prefab is
			// silently skipped.
			if (item.Style == "ChestItem" && !string.IsNullOrEmpty(item.pfxName))
			{
				GameObject gameObject = Resources.Load<GameObject>("StoreAssets/Prefabs/Pfx/" + item.pfxName);
				if (gameObject != null)
				{
					GameObject pfxInstance = UnityEngine.Object.Instantiate<GameObject>(gameObject, itemRendererInstance.gameObject.transform);
					// GetComponentsInChildren includes the effect root itself, so every particle
					// renderer in the effect gets the same sorting order.
					ParticleSystem[] componentsInChildren = pfxInstance.GetComponentsInChildren<ParticleSystem>();
					foreach (ParticleSystem particleSystem in componentsInChildren)
					{
						Renderer component = particleSystem.GetComponent<Renderer>();
						component.sortingOrder = 9;
					}
				}
			}
			return itemRendererInstance.transform;
		}

		private void ItemPurchasedPressed(StoreContentItem item)
		{
			MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Started Purchase Flow for {0}", new object[]
			{
				item.Name
			});
			string style = item.Style;
			// Routing: ChestItem opens a chest popup; Currency with a PurchaseID whose context is
			// "coins" opens a confirmation popup; every other case buys directly.
			if (!(style == "ChestItem"))
			{
				if (!(style == "Currency"))
				{
					ItemPurchased(item);
				}
				else if (string.IsNullOrEmpty(item.PurchaseID))
				{
					ItemPurchased(item);
				}
				else
				{
					global::PurchaseItem purchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(item.PurchaseID);
					if (purchaseItem.context == "coins")
					{
						string title = LocalisationManager.Instance.LookupString(item.Name, new object[0]);
						// The price shows gems when gems are allowed and gold otherwise.
						string cost = purchaseItem.CanBuyWithGems ? ("<sprite name=\"IconCurrencyHard\">" + LocalisationManager.Instance.FormatIntToString(purchaseItem.GemCost, false)) : ("<sprite name=\"IconCurrencySoft\">" + LocalisationManager.Instance.FormatIntToString(purchaseItem.GoldCost, false));
						// The price is tinted when any allowed currency is short; for example, a
						// gem cost of 50 with 30 gems adds the white colour tag.
						if ((purchaseItem.CanBuyWithGems && (long)purchaseItem.GemCost > ProfileManager.Instance.Gems()) || (purchaseItem.CanBuyWithGold && (long)purchaseItem.GoldCost > ProfileManager.Instance.Gold()))
						{
							cost = "<color=white>" + cost;
						}
						string fileName = Path.GetFileName(item.Image);
						ItemPurchasePopup itemPurchasePopup = ItemPurchasePopup.LaunchPurchasePopup(title, cost, fileName);
						itemPurchasePopup.SetPrimaryButtonAction(delegate
						{
							this.ItemPurchased(item);
						});
						// The first item entry must have a ':' separator, because the text after
						// it is read as the quantity shown in the popup.
						string[] itemParts = purchaseItem.items[0].Split(new char[]
						{
							':'
						});
						itemPurchasePopup.ShowQuantity(itemParts[1]);
						PopupManager.LaunchPopup(itemPurchasePopup, false);
					}
					else
					{
						this.ItemPurchased(item);
					}
				}
			}
			else
			{
				// A chest's PurchaseID must resolve, because its cost fields are read below
				// without a null check.
				global::PurchaseItem chestPurchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(item.PurchaseID);
				// itemFID is a format string filled with the player's rank, so one store item maps
				// to a different chest definition per rank.
				string fidString = string.Format(item.itemFID, ProfileManager.Instance.GetProfile().PlayerRank);
				ChestPurchasePopup chestPurchasePopup = ChestPurchasePopup.Launch(fidString);
				int cost = chestPurchaseItem.CanBuyWithGems ? chestPurchaseItem.GemCost : chestPurchaseItem.GoldCost;
				long balance = chestPurchaseItem.CanBuyWithGems ? ProfileManager.Instance.Gems() : ProfileManager.Instance.Gold();
				// For example, a gem cost of 100 with a balance of 40 gives "<color=white><sprite
				// name="IconCurrencyHard"> 100".
				string costText = (balance < (long)cost) ? "<color=white>" : string.Empty;
				costText += (chestPurchaseItem.CanBuyWithGems ? ("<sprite name=\"IconCurrencyHard\"> " + chestPurchaseItem.GemCost) : ("<sprite name=\"IconCurrencySoft\"> " + chestPurchaseItem.GoldCost));
				chestPurchasePopup.SetCost(costText);
				chestPurchasePopup.SetButtonCallback(delegate
				{
					this.ItemPurchased(item);
				});
				PopupManager.LaunchPopup(chestPurchasePopup, false);
			}
		}

		private void ItemPurchased(StoreContentItem item)
		{
			if (!this.waitingOnPurchase)
			{
				this.waitingOnPurchase = true;
				// Balances are cached before the purchase, so the award ceremony can count up from
				// the old value after the server updates it.
				long cachedGoldNumber = ProfileManager.Instance.Gold();
				long cachedGemNumber = ProfileManager.Instance.Gems();
				// IapID takes priority, so an item that has both IDs is always bought through the
				// store.
				if (!string.IsNullOrEmpty(item.IapID))
				{
					this.IAPPurchaseHandler(item, cachedGemNumber);
				}
				else
				{
					if (!string.IsNullOrEmpty(item.PurchaseID))
					{
						this.MetaPurchaseHandler(item, cachedGoldNumber);
					}
					else
					{
						// An item with neither ID is recorded as invalid, and the guard is
						// released at once.
						this.Outcome.Add("purchase_invalid");
						this.waitingOnPurchase = false;
					}
				}
			}
		}

		public void SnapToCategory(string categoryName)
		{
			// Lowercasing makes the lookup match the keys RenderCategory stored.
			string key = categoryName.ToLower();
			if (this.contents.ContainsKey(key))
			{
				this.SnapTo(this.contents[key]);
			}
			else
			{
				Debug.Log("Cannot find catagory of name " + categoryName);
			}
		}

		public void ScrollToCategory(string categoryName)
		{
			// This is passed out as a callback to black-market items and the manager, so it can be
			// called after this object is destroyed; the null check stops a coroutine from
			// starting then.
			if (!(base.gameObject == null))
			{
				string key = categoryName.ToLower();
				if (this.contents.ContainsKey(key))
				{
					base.StartCoroutine(this.ScrollTo(this.contents[key], 0.5f, 16f));
				}
				else
				{
					Debug.Log("Cannot find category of name " + categoryName);
				}
			}
		}

		private void SnapTo(RectTransform target)
		{
			// Forcing a canvas update first makes the positions below reflect the latest layout.
			Canvas.ForceUpdateCanvases();
			// The offset is the root's position minus the target's, both in the scroll rect's
			// local space; a root at (0, 0) and a target at (0, -300) give (0, 300), moving the
			// content up by the target's depth.
			this.StoreRoot.anchoredPosition = this.InnerScrollRect.transform.InverseTransformPoint(this.StoreRoot.position) - this.InnerScrollRect.transform.InverseTransformPoint(target.position);
		}

		private IEnumerator ScrollTo(RectTransform target, float transitionTime, float boarderOffset = 16f)
		{
			// The short wait gives freshly built content time to lay out before positions are
			// measured.
			yield return new WaitForSeconds(0.1f);
			float cachedElasticity = this.InnerScrollRect.elasticity;
			// Elasticity is turned off so the scroll rect does not pull back against the scripted
			// movement.
			this.InnerScrollRect.elasticity = 0f;
			Canvas.ForceUpdateCanvases();
			Vector2 startPosition = this.StoreRoot.anchoredPosition;
			Vector2 targetPosition = this.InnerScrollRect.transform.InverseTransformPoint(this.StoreRoot.position) - this.InnerScrollRect.transform.InverseTransformPoint(target.position);
			// Lowering y stops the target boarderOffset units short of the snapped position,
			// leaving a margin.
			targetPosition.y -= boarderOffset;
			float timer = 0f;
			while (this.StoreRoot.anchoredPosition != targetPosition)
			{
				timer += Time.deltaTime;
				// Lerp clamps t at 1, so once timer reaches transitionTime the position equals the
				// target. With 0.5 s and 0.02 s frames, that takes about 25 frames.
				this.StoreRoot.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, timer / transitionTime);
				if (timer > transitionTime)
				{
					break;
				}
				yield return null;
			}
			yield return null;
			// The original elasticity is restored one frame after the movement ends.
			this.InnerScrollRect.elasticity = cachedElasticity;
		}

		private void CurrencyAwardCeremony(TextMeshProUGUI label, long cahcedCurrencyNumber, StoreContentItem item, int currencyAmount, Transform targetTransform, Views.AnimatedCoin currencyObject, bool isGold)
		{
			// The label is set back to the pre-purchase balance so the ceremony can count up from
			// it instead of jumping to the new value.
			label.text = LocalisationManager.Instance.FormatIntToString(cahcedCurrencyNumber, false);
			CurrencyPurchaseCeremony currencyPurchaseCeremony = UnityEngine.Object.Instantiate<CurrencyPurchaseCeremony>(this.currencyPurchaseCeremony, base.transform);
			currencyPurchaseCeremony.transform.localScale = Vector3.one;
			currencyPurchaseCeremony.transform.localPosition = Vector3.zero;
			// The sprite is found by the file name of the item image only.
			Sprite spriteByName = this.cardSprites.GetSpriteByName(Path.GetFileName("StoreAssets/" + item.Image));
			currencyPurchaseCeremony.Initialise(spriteByName, this.currencyStartPoint, targetTransform, currencyObject, cahcedCurrencyNumber, currencyAmount, label);
			// Exactly one of the gold and gem effects is shown, matching isGold; the same flag
			// picks the audio event.
			currencyPurchaseCeremony.GoldFX.SetActive(isGold);
			currencyPurchaseCeremony.GemFX.SetActive(!isGold);
			PopupManager.LaunchPopup(currencyPurchaseCeremony, false);
			currencyPurchaseCeremony.StartCeremony();
			if (isGold)
			{
				Fabric.EventManager.Instance.PostEvent(this.goldPurchaseAudioKey);
			}
			else
			{
				Fabric.EventManager.Instance.PostEvent(this.gemsPurchaseAudioKey);
			}
		}

		public override void HandleDeepLink(Uri dlParams)
		{
			base.HandleDeepLink(dlParams);
			// The leading '/' is removed, so a path of "/gems" gives the key "gems"; any query
			// string stays in the key and makes the lookup fail.
			string key = dlParams.PathAndQuery.Remove(0, 1);
			// This check is case-sensitive, while ScrollToCategory lowercases, so only lowercase
			// names pass here.
			if (this.contents.ContainsKey(key))
			{
				this.ScrollToCategory(key);
			}
			else
			{
				StoreUI.logger.Error("Deeplink attempted to open store to unexpected category " + key);
			}
		}

		private void IAPPurchaseHandler(StoreContentItem item, long cachedGemNumber)
		{
			List<global::IAPManager.IapItem> iapItems = MonoSingletonAuto<IAPManager>.Instance.IapItems;
			// A product ID that matches no known IAP item makes the method do nothing.
			global::IAPManager.IapItem iapItem = iapItems.Find((global::IAPManager.IapItem x) => x.ProductId == item.IapID);
			if (iapItem != null)
			{
				// The offer supplies the friendly ID for the request and, after success, the gem
				// amount for the ceremony.
				global::OfferManager.OfferData offer = MonoSingletonAuto<OfferManager>.Instance.GetOfferByIAP(iapItem.ProductId);
				// The first callback handles the purchase result; the second refreshes labels and
				// opens a chest only if the result handler has already set waitingOnChest.
				MonoSingletonAuto<PurchaseManager>.Instance.RequestPurchase(offer.friendlyID, iapItem, delegate(PurchaseManager.PurchaseErrorCodes errorCode, string errorText)
				{
					this.IAPPostPurcahseHandler(errorCode, errorText, offer, cachedGemNumber, item);
				}, delegate(bool serverError, bool isGracefullError)
				{
					StoreUI.UpdateLabels();
					if (this.waitingOnChest)
					{
						this.OpenChest(item);
						this.waitingOnChest = false;
					}
				});
				// A checkout-started event with the offer's IAP ID is tracked as soon as the
				// request has been made.
				UserAcquisitionEvent addSession = UserAcquisitionEvent.InitiatedCheckout;
				addSession.addPartnerParameter("iapID", offer.iapID);
				MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(addSession);
			}
		}

		private void IAPPostPurcahseHandler(PurchaseManager.PurchaseErrorCodes errorCode, string errorText, global::OfferManager.OfferData offer, long cachedGemNumber, StoreContentItem item)
		{
			// Every result is tagged by its lowercased code name, so Completed becomes
			// "iap_purchase_completed".
			this.Outcome.Add("iap_purchase_" + errorCode.ToString().ToLower());
			switch (errorCode)
			{
			case PurchaseManager.PurchaseErrorCodes.Completed:
			{
				ZALVATIA.EventManager.BroadcastEvent("OnShopPurchase", null, null);
				Action action = (Action)this.state.FetchHandler(UIState.EventKeys.UpdateBackendData);
				if (action != null)
				{
					action();
				}
				// Currency items play the gem ceremony from the cached gem balance; special offers
				// defer chest opening to the purchase manager's second callback.
				if (item.Style == "Currency")
				{
					int gemAmount = offer.gems;
					this.CurrencyAwardCeremony(MonoSingleton<GlobalMenuController>.Instance.GemValue, cachedGemNumber, item, gemAmount, MonoSingleton<GlobalMenuController>.Instance.GemTargetTransform, this.gemObject, false);
				}
				else if (item.Style == "SpecialOfferItem")
				{
					this.waitingOnChest = true;
				}
				break;
			}
			// Cancelled, Restricted and all other codes each show a one-button popup with their
			// own localised text.
			case PurchaseManager.PurchaseErrorCodes.Cancelled:
			{
				GenericPopup cpopup = GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("store.canceled.head", new object[0]), LocalisationManager.Instance.LookupString("store.canceled.body", new object[0]), "Ok");
				PopupManager.LaunchPopup(cpopup, false);
				break;
			}
			case PurchaseManager.PurchaseErrorCodes.Restricted:
			{
				GenericPopup cpopup = GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("store.popup.accountrestricted.title", new object[0]), LocalisationManager.Instance.LookupString("store.popup.accountrestricted.desc", new object[0]), "Ok");
				PopupManager.LaunchPopup(cpopup, false);
				break;
			}
			default:
			{
				GenericPopup cpopup = GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("store.error.title", new object[0]), LocalisationManager.Instance.LookupString("store.error.text", new object[0]), "Ok");
				PopupManager.LaunchPopup(cpopup, false);
				break;
			}
			}
			// Labels and the purchase guard are updated after every result code.
			StoreUI.UpdateLabels();
			this.waitingOnPurchase = false;
		}

		private void MetaPurchaseHandler(StoreContentItem item, long cachedCoinNumber)
		{
			bool purchaseRequested = MonoSingletonAuto<MetaPurchaseManager>.Instance.RequestPurchase(item.PurchaseID, delegate(bool error)
			{
				this.MetaPurcahsePostPurchaseHandler(error, item, cachedCoinNumber);
			});
			// A false return means no request was sent and no callback will run, so the failure
			// popup is shown right away.
			if (!purchaseRequested)
			{
				this.MetaPurchaseFailure(item);
			}
		}

		private void MetaPurcahsePostPurchaseHandler(bool error, StoreContentItem item, long cachedCoinNumber)
		{
			if (!error)
			{
				this.Outcome.Add("meta_purchase_made");
				Action action = (Action)this.state.FetchHandler(UIState.EventKeys.UpdateBackendData);
				if (action != null)
				{
					action();
				}
				global::PurchaseItem purchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(item.PurchaseID);
				// Chest purchases go straight to the gacha screen; coin purchases play the gold
				// ceremony; other contexts only refresh data and labels.
				if (purchaseItem.context == "chests")
				{
					this.OpenChest(item);
				}
				else
				{
					if (purchaseItem.context == "coins")
					{
						int currencyAmount = 0;
						// The amount is the text after ':' in the first item entry, so "name:500"
						// gives 500. Without a separator the amount stays 0, and a non-numeric
						// amount makes int.Parse throw.
						string[] array = purchaseItem.items[0].Split(new char[]
						{
							':'
						});
						if (array.Length > 1)
						{
							currencyAmount = int.Parse(array[1]);
						}
						this.CurrencyAwardCeremony(MonoSingleton<GlobalMenuController>.Instance.GoldValue, cachedCoinNumber, item, currencyAmount, MonoSingleton<GlobalMenuController>.Instance.CoinTargetTransform, this.coinObject, true);
					}
				}
				StoreUI.UpdateLabels();
			}
			else
			{
				// On error, all open popups are closed, including any confirmation that led here.
				this.Outcome.Add("meta_purchase_incomplete");
				Debug.LogError(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
				PopupManager.Instance.CloseAllPopups();
			}
			this.waitingOnPurchase = false;
		}

		private void MetaPurchaseFailure(StoreContentItem item)
		{
			global::PurchaseItem purchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(item.PurchaseID);
			if (purchaseItem == null)
			{
				Debug.Log("Can't find item with purchase id: " + item.PurchaseID);
				return;
			}
			else
			{
				string title = string.Empty;
				string description = string.Empty;
				// Items that can be bought with gold show the "not enough gold" text; all others
				// show the "not enough gems" text.
				bool canBuyWithGold = purchaseItem.CanBuyWithGold;
				if (!canBuyWithGold)
				{
					title = LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.title", new object[0]);
					description = LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.desc", new object[0]);
				}
				else if (canBuyWithGold)
				{
					title = LocalisationManager.Instance.LookupString("store.popup.notEnoughGold.title", new object[0]);
					description = LocalisationManager.Instance.LookupString("store.popup.notEnoughGold.desc", new object[0]);
				}
				GenericPopup genericPopup = GenericPopup.LaunchTwoButtonPopup(title, description, LocalisationManager.Instance.LookupString("store.popup.notEnough.button", new object[0]), "Cancel");
				// The primary button scrolls to the category selling the missing currency,
				// checking gold before gems, and then closes all popups.
				genericPopup.SetPrimaryButtonAction(delegate
				{
					bool canBuyWithGold2 = purchaseItem.CanBuyWithGold;
					if (canBuyWithGold2)
					{
						this.ScrollToCategory("gold");
					}
					else
					{
						bool canBuyWithGems = purchaseItem.CanBuyWithGems;
						if (canBuyWithGems)
						{
							this.ScrollToCategory("gems");
						}
					}
					PopupManager.Instance.CloseAllPopups();
				});
				genericPopup.SetSecondaryButtonAction(delegate
				{
					PopupManager.Instance.CloseAllPopups();
				});
				PopupManager.LaunchPopup(genericPopup, false);
			}
			Debug.LogError("Can't afford item");
			// A purchase that was not requested is tagged as restricted, and the guard is released
			// so the player can try again.
			this.Outcome.Add("meta_purchase_restricted");
			this.waitingOnPurchase = false;
		}

		private void OpenChest(StoreContentItem item)
		{
			UIManager uimanager = UnityEngine.Object.FindObjectOfType<UIManager>();
			uimanager.ShowNewScreen("GachaScreenUI", delegate(ScreenBase sceenBase)
			{
				GachaScreenUI gachaScreenUI = UnityEngine.Object.FindObjectOfType<GachaScreenUI>();
				// Rarities come from the profile's latest raw rewards and are null when there are
				// none.
				string[] rarities = (MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null) ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
				// Without an itemFID, a fixed tutorial chest definition is used; otherwise the
				// rank-specific one is built from itemFID.
				global::ChestCardDefinition card = (item.itemFID != null) ? (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(string.Format(item.itemFID, MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank)) as global::ChestCardDefinition) : (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition("chestArena1Tutorial_0") as global::ChestCardDefinition);
				gachaScreenUI.StartGachaSequence(card, rarities, null);
				// The chest-opened event is tagged "store_purchase" with a count of 0.
				MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Metagame.ChestOpened(card.friendlyID, rarities, 0, "store_purchase"), null);
			});
		}

		private static void UpdateLabels()
		{
			// Static, and uses a scene search, so it refreshes every active ItemRenderer,
			// including those outside this store.
			global::ItemRenderer[] itemRenderers = UnityEngine.Object.FindObjectsOfType<global::ItemRenderer>();
			foreach (global::ItemRenderer itemRenderer in itemRenderers)
			{
				itemRenderer.UpdateLabels();
			}
		}

		private static readonly ILog logger = LogManager.GetLogger(typeof(StoreUI));
	}
}
