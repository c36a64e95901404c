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
		public static string interaction_context;

		[SerializeField]
		RectTransform StoreRoot;
		[SerializeField]
		ScrollRect InnerScrollRect;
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

		private BlackMarketRenderer blackMarketRenderer;
		private bool waitingOnPurchase;
		private bool waitingOnChest;

		private float StartTime;
		private bool screenActive = true;
		private float blackMarketAnimationDelay = 0.5f;
		private bool offerActive;

		private static Action cachedCallback;
		private Dictionary<string, RectTransform> contents = new Dictionary<string, RectTransform>();

		public override void SetupScreen(UIState state, UIManager uiManager)
		{
			base.SetupScreen(state, uiManager);
			this.offerActive = true;
			global::MetaCard metaCard = ProfileManager.Instance.CardByFriendlyID("offer", "offerStarterBundle");
			bool flag = metaCard == null;
			if (flag)
			{
				this.offerActive = false;
			}
			else
			{
				bool flag2 = metaCard.Value > 0L;
				if (flag2)
				{
					this.offerActive = false;
				}
				else
				{
					bool flag3 = metaCard.TimeStamps[0].IsInThePast();
					if (flag3)
					{
						this.offerActive = false;
					}
				}
			}
			foreach (StoreContentCategory metaStoreContent in StoreContentManager.Instance.GetActiveCategories())
			{
				bool flag4 = metaStoreContent.CategoryName == "offer" && !this.offerActive;
				if (!flag4)
				{
					this.RenderCategory(metaStoreContent);
				}
			}
			OfferTimer componentInChildren = base.GetComponentInChildren<OfferTimer>();
			bool flag5 = componentInChildren != null;
			if (flag5)
			{
				componentInChildren.initialise(metaCard.TimeStamps[0].Time());
			}
			this.iosHomeBar.SetActive(uiManager.screenType == AtypicalScreenTypes.iPhoneX);
		}

		public void Update()
		{
			bool flag = this.offerActive;
			global::MetaCard metaCard = ProfileManager.Instance.CardByFriendlyID("offer", "offerStarterBundle");
			bool flag2 = metaCard == null;
			if (flag2)
			{
				this.offerActive = false;
			}
			else
			{
				bool flag3 = metaCard.Value > 0L;
				if (flag3)
				{
					this.offerActive = false;
				}
				else
				{
					bool flag4 = metaCard.TimeStamps[0].IsInThePast();
					if (flag4)
					{
						this.offerActive = false;
					}
				}
			}
			bool flag5 = flag != this.offerActive;
			if (flag5)
			{
				GameObject gameObject = GameObject.Find("SpecialOffers(Clone)");
				bool flag6 = gameObject != null;
				if (flag6)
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
			Action<string> action = (Action<string>)this.state.FetchHandler(UIState.EventKeys.UpdateNavbar);
			action("Shop");
		}

		public override void StopScreen(bool clearRenderBuffer)
		{
			base.StopScreen(clearRenderBuffer);
			this.screenActive = false;
			BlackMarketManager.Instance.bmItemUpdateEvent -= new EventHandler<BMUpdateEventArgs>(this.OnBlackMarketUpdate);
			BlackMarketManager.Instance.bmBonusItemUpdateEvent -= new EventHandler<BMClaimBonusEventArgs>(this.OnBlackMarketUpdate);
			BlackMarketManager.Instance.marketRefreshedEvent -= new EventHandler(this.OnMarketRefreshed);
			BlackMarketManager.Instance.SetCallbacks(null, null);
			float num = Time.realtimeSinceStartup - this.StartTime;
			interaction_context = (string.IsNullOrEmpty(StoreUI.interaction_context) ? "navBar" : StoreUI.interaction_context);
			Analytics.Instance.Send(AnalyticsEvents.Standard.StoreInteraction("store", num, (this.Outcome.Count > 0) ? this.Outcome.ToArray<string>() : new string[]
			{
				"no_purchase"
			}, interaction_context, BlackMarketManager.Instance.Analytics.BlackMarketSeen), null);
			StoreUI.interaction_context = string.Empty;
			BlackMarketManager.Instance.Analytics.BlackMarketSeen = false;
		}

		private void RenderBlackMarket(bool marketRefresh)
		{
			BlackMarketData blackMarketData = BlackMarketManager.Instance.BlackMarketData;
			bool flag = blackMarketData == null || blackMarketData.Offers == null;
			if (!flag)
			{
				this.blackMarketRenderer = this.contents["blackmarket"].gameObject.GetComponent<BlackMarketRenderer>();
				foreach (global::BlackMarketOffer blackMarketOffer in blackMarketData.Offers)
				{
					bool flag2 = blackMarketOffer.Cost <= 0;
					string text = flag2 ? "BlackMarketItemFree" : "BlackMarketItem";
					global::BlackMarketItem blackMarketItem = Resources.Load<global::BlackMarketItem>("StoreAssets/Prefabs/BlackMarket/" + text + blackMarketOffer.Display.Style);
					bool flag3 = blackMarketItem == null;
					if (flag3)
					{
						StoreUI.logger.ErrorFormat("Prefab for the black market item name={0} style={1} does not exist, check design on the metagame server !", text, blackMarketOffer.Display.Style);
						return;
					}
					global::BlackMarketItem blackMarketItem2 = UnityEngine.Object.Instantiate<global::BlackMarketItem>(blackMarketItem);
					blackMarketItem2.Init(blackMarketOffer, this.cardSprites, new Action<string>(this.ScrollToCategory), blackMarketData.BonusItem.Claimed);
					bool flag4 = marketRefresh && !flag2;
					if (flag4)
					{
						blackMarketItem2.PlayHiddenAnimation();
					}
					this.blackMarketRenderer.AddItem(blackMarketOffer.SlotId, blackMarketItem2.gameObject);
				}
				global::BonusItem bonusItem = Resources.Load<global::BonusItem>("StoreAssets/Prefabs/BlackMarket/BlackMarketBonusItem" + blackMarketData.BonusItem.Display.Style);
				bool flag5 = bonusItem == null;
				if (flag5)
				{
					StoreUI.logger.ErrorFormat("Prefab for the bonus black market item with style={0} does not exist, check design on the metagame server !", new object[]
					{
						blackMarketData.BonusItem.Display.Style
					});
				}
				else
				{
					global::BonusItem bonusItem2 = UnityEngine.Object.Instantiate<global::BonusItem>(bonusItem);
					bonusItem2.Init(blackMarketData.BonusItem, this.cardSprites);
					this.blackMarketRenderer.AddItem(blackMarketData.BonusItem.SlotId, bonusItem2.gameObject);
					bool flag6 = marketRefresh;
					if (flag6)
					{
						this.blackMarketRenderer.PlayRefreshAnimation();
					}
					bool flag7 = !marketRefresh;
					if (flag7)
					{
						BlackMarketManager.Instance.bmItemUpdateEvent += new EventHandler<BMUpdateEventArgs>(this.OnBlackMarketUpdate);
						BlackMarketManager.Instance.bmBonusItemUpdateEvent += new EventHandler<BMClaimBonusEventArgs>(this.OnBlackMarketUpdate);
						BlackMarketManager.Instance.marketRefreshedEvent += new EventHandler(this.OnMarketRefreshed);
						BlackMarketManager.Instance.SetCallbacks(new Action<string>(this.ScrollToCategory), new Action<string>(this.LogBlackMarketItem));
					}
				}
			}
		}

		private void OnBlackMarketUpdate(object sender, BMUpdateEventArgs args)
		{
			bool flag = base.gameObject != null;
			if (flag)
			{
				this.blackMarketRenderer.UpdateItems(args.update);
			}
		}

		private void OnBlackMarketUpdate(object sender, BMClaimBonusEventArgs args)
		{
			bool flag = base.gameObject != null;
			if (flag)
			{
				this.blackMarketRenderer.UpdateItems(args.update);
			}
		}

		private void OnMarketRefreshed(object sender, EventArgs args)
		{
			bool flag = base.gameObject != null;
			if (flag)
			{
				global::MonoSingleton<GlobalMenuController>.Instance.UpdateBackendControlledData();
				Action callback = delegate()
				{
					this.blackMarketRenderer.ClearItems();
					this.RenderBlackMarket(true);
					this.blackMarketRenderer.Render();
				};
				this.blackMarketRenderer.PlayDisappearAnimation(callback);
			}
		}

		private void LogBlackMarketItem(string item)
		{
			bool flag = base.gameObject != null;
			if (flag)
			{
				this.Outcome.Add(item);
			}
		}

		private void RenderCategory(StoreContentCategory category)
		{
			global::CategoryRenderer categoryRenderer = Resources.Load<global::CategoryRenderer>("StoreAssets/Prefabs/Category/" + category.CategoryStyle);
			GameObject gameObject = Resources.Load<GameObject>("StoreAssets/Prefabs/Item/Placeholder");
			bool flag = categoryRenderer == null;
			if (flag)
			{
				Debug.LogError(string.Format("Couldn't find template {0} for category {1}", category.CategoryStyle, category.CategoryName));
			}
			else
			{
				global::CategoryRenderer categoryRenderer2 = UnityEngine.Object.Instantiate<global::CategoryRenderer>(categoryRenderer);
				categoryRenderer2.transform.SetParent(this.StoreRoot, false);
				categoryRenderer2.name = category.CategoryName.ToLower();
				this.contents.Add(category.CategoryName.ToLower(), categoryRenderer2.transform as RectTransform);
				bool flag2 = category.CategoryName.ToLower().Equals("blackmarket");
				if (!flag2)
				{
					foreach (StoreContentItem item in category.Content)
					{
						Transform item2 = this.RenderItem(item);
						categoryRenderer2.AttachItem(item2);
					}
				}
				else
				{
					bool flag3 = global::BlackMarketManager.Instance.BlackMarketOutOfDate();
					if (flag3)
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
					bool transitionToGachaScreen = global::BlackMarketManager.Instance.TransitionToGachaScreen;
					if (transitionToGachaScreen)
					{
						global::BlackMarketManager.Instance.TransitionToGachaScreen = false;
						this.ScrollToCategory("blackmarket");
					}
				}
				categoryRenderer2.SetHeader(category.LocalisationKey, category.CategoryName);
				categoryRenderer2.Render();
			}
		}

		private Transform RenderItem(StoreContentItem item)
		{
			global::ItemRenderer itemRenderer = Resources.Load<global::ItemRenderer>("StoreAssets/Prefabs/Item/" + item.Style);
			bool flag = itemRenderer == null;
			if (flag)
			{
				throw new Exception(string.Format("Couldn't find template {0} for category {1}", item.Style, item.Name));
			}
			global::ItemRenderer itemRenderer2 = UnityEngine.Object.Instantiate<global::ItemRenderer>(itemRenderer);
			itemRenderer2.ProcessData(item);
			itemRenderer2.OnPurchaseItem += this.ItemPurchasedPressed;
			bool flag2 = item.Style == "ChestItem" && !string.IsNullOrEmpty(item.pfxName);
			if (flag2)
			{
				GameObject gameObject = Resources.Load<GameObject>("StoreAssets/Prefabs/Pfx/" + item.pfxName);
				bool flag3 = gameObject != null;
				if (flag3)
				{
					GameObject gameObject2 = UnityEngine.Object.Instantiate<GameObject>(gameObject, itemRenderer2.gameObject.transform);
					ParticleSystem[] componentsInChildren = gameObject2.GetComponentsInChildren<ParticleSystem>();
					foreach (ParticleSystem particleSystem in componentsInChildren)
					{
						Renderer component = particleSystem.GetComponent<Renderer>();
						component.sortingOrder = 9;
					}
				}
			}
			return itemRenderer2.transform;
		}

		private void ItemPurchasedPressed(StoreContentItem item)
		{
			MonoSingletonAuto<CrashLog>.Instance.LeaveBreadcrumb("Started Purchase Flow for {0}", new object[]
			{
				item.Name
			});
			string style = item.Style;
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
					bool flag = purchaseItem.context == "coins";
					if (flag)
					{
						string text = LocalisationManager.Instance.LookupString(item.Name, new object[0]);
						string text2 = purchaseItem.CanBuyWithGems ? ("<sprite name=\"IconCurrencyHard\">" + LocalisationManager.Instance.FormatIntToString(purchaseItem.GemCost, false)) : ("<sprite name=\"IconCurrencySoft\">" + LocalisationManager.Instance.FormatIntToString(purchaseItem.GoldCost, false));
						bool flag2 = (purchaseItem.CanBuyWithGems && (long)purchaseItem.GemCost > ProfileManager.Instance.Gems()) || (purchaseItem.CanBuyWithGold && (long)purchaseItem.GoldCost > ProfileManager.Instance.Gold());
						if (flag2)
						{
							text2 = "<color=white>" + text2;
						}
						string fileName = Path.GetFileName(item.Image);
						ItemPurchasePopup itemPurchasePopup = ItemPurchasePopup.LaunchPurchasePopup(text, text2, fileName);
						itemPurchasePopup.SetPrimaryButtonAction(delegate
						{
							this.ItemPurchased(item);
						});
						string[] array = purchaseItem.items[0].Split(new char[]
						{
							':'
						});
						itemPurchasePopup.ShowQuantity(array[1]);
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
				global::PurchaseItem purchaseItem2 = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(item.PurchaseID);
				string fidString = string.Format(item.itemFID, ProfileManager.Instance.GetProfile().PlayerRank);
				ChestPurchasePopup chestPurchasePopup = ChestPurchasePopup.Launch(fidString);
				int num = purchaseItem2.CanBuyWithGems ? purchaseItem2.GemCost : purchaseItem2.GoldCost;
				long num2 = purchaseItem2.CanBuyWithGems ? ProfileManager.Instance.Gems() : ProfileManager.Instance.Gold();
				string text3 = (num2 < (long)num) ? "<color=white>" : string.Empty;
				text3 += (purchaseItem2.CanBuyWithGems ? ("<sprite name=\"IconCurrencyHard\"> " + purchaseItem2.GemCost) : ("<sprite name=\"IconCurrencySoft\"> " + purchaseItem2.GoldCost));
				chestPurchasePopup.SetCost(text3);
				chestPurchasePopup.SetButtonCallback(delegate
				{
					this.ItemPurchased(item);
				});
				PopupManager.LaunchPopup(chestPurchasePopup, false);
			}
		}

		private void ItemPurchased(StoreContentItem item)
		{
			bool flag = this.waitingOnPurchase;
			if (!flag)
			{
				this.waitingOnPurchase = true;
				long cachedGoldNumber = ProfileManager.Instance.Gold();
				long cachedGemNumber = ProfileManager.Instance.Gems();
				bool flag2 = !string.IsNullOrEmpty(item.IapID);
				if (flag2)
				{
					this.IAPPurchaseHandler(item, cachedGemNumber);
				}
				else
				{
					bool flag3 = !string.IsNullOrEmpty(item.PurchaseID);
					if (flag3)
					{
						this.MetaPurchaseHandler(item, cachedGoldNumber);
					}
					else
					{
						this.Outcome.Add("purchase_invalid");
						this.waitingOnPurchase = false;
					}
				}
			}
		}

		public void SnapToCategory(string categoryName)
		{
			string key = categoryName.ToLower();
			bool flag = this.contents.ContainsKey(key);
			if (flag)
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
			bool flag = base.gameObject == null;
			if (!flag)
			{
				string key = categoryName.ToLower();
				bool flag2 = this.contents.ContainsKey(key);
				if (flag2)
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
			Canvas.ForceUpdateCanvases();
			this.StoreRoot.anchoredPosition = this.InnerScrollRect.transform.InverseTransformPoint(this.StoreRoot.position) - this.InnerScrollRect.transform.InverseTransformPoint(target.position);
		}

		private IEnumerator ScrollTo(RectTransform target, float transitionTime, float boarderOffset = 16f)
		{
			yield return new WaitForSeconds(0.1f);
			float cachedElasticity = this.InnerScrollRect.elasticity;
			this.InnerScrollRect.elasticity = 0f;
			Canvas.ForceUpdateCanvases();
			Vector2 startPosition = this.StoreRoot.anchoredPosition;
			Vector2 targetPosition = this.InnerScrollRect.transform.InverseTransformPoint(this.StoreRoot.position) - this.InnerScrollRect.transform.InverseTransformPoint(target.position);
			targetPosition.y -= boarderOffset;
			float timer = 0f;
			while (this.StoreRoot.anchoredPosition != targetPosition)
			{
				timer += Time.deltaTime;
				this.StoreRoot.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, timer / transitionTime);
				bool flag = timer > transitionTime;
				if (flag)
				{
					break;
				}
				yield return null;
			}
			yield return null;
			this.InnerScrollRect.elasticity = cachedElasticity;
		}

		private void CurrencyAwardCeremony(TextMeshProUGUI label, long cahcedCurrencyNumber, StoreContentItem item, int currencyAmount, Transform targetTransform, Views.AnimatedCoin currencyObject, bool isGold)
		{
			label.text = LocalisationManager.Instance.FormatIntToString(cahcedCurrencyNumber, false);
			CurrencyPurchaseCeremony currencyPurchaseCeremony = UnityEngine.Object.Instantiate<CurrencyPurchaseCeremony>(this.currencyPurchaseCeremony, base.transform);
			currencyPurchaseCeremony.transform.localScale = Vector3.one;
			currencyPurchaseCeremony.transform.localPosition = Vector3.zero;
			Sprite spriteByName = this.cardSprites.GetSpriteByName(Path.GetFileName("StoreAssets/" + item.Image));
			currencyPurchaseCeremony.Initialise(spriteByName, this.currencyStartPoint, targetTransform, currencyObject, cahcedCurrencyNumber, currencyAmount, label);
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
			string key = dlParams.PathAndQuery.Remove(0, 1);
			bool flag = this.contents.ContainsKey(key);
			if (flag)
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
			global::IAPManager.IapItem iapItem = iapItems.Find((global::IAPManager.IapItem x) => x.ProductId == item.IapID);
			bool flag = iapItem != null;
			if (flag)
			{
				global::OfferManager.OfferData offer = MonoSingletonAuto<OfferManager>.Instance.GetOfferByIAP(iapItem.ProductId);
				MonoSingletonAuto<PurchaseManager>.Instance.RequestPurchase(offer.friendlyID, iapItem, delegate(PurchaseManager.PurchaseErrorCodes errorCode, string errorText)
				{
					this.IAPPostPurcahseHandler(errorCode, errorText, offer, cachedGemNumber, item);
				}, delegate(bool serverError, bool isGracefullError)
				{
					StoreUI.UpdateLabels();
					bool flag2 = this.waitingOnChest;
					if (flag2)
					{
						this.OpenChest(item);
						this.waitingOnChest = false;
					}
				});
				UserAcquisitionEvent addSession = UserAcquisitionEvent.InitiatedCheckout;
				addSession.addPartnerParameter("iapID", offer.iapID);
				MonoSingletonAuto<UserAcquisition>.Instance.trackEvent(addSession);
			}
		}

		private void IAPPostPurcahseHandler(PurchaseManager.PurchaseErrorCodes errorCode, string errorText, global::OfferManager.OfferData offer, long cachedGemNumber, StoreContentItem item)
		{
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
			StoreUI.UpdateLabels();
			this.waitingOnPurchase = false;
		}

		private void MetaPurchaseHandler(StoreContentItem item, long cachedCoinNumber)
		{
			bool flag = MonoSingletonAuto<MetaPurchaseManager>.Instance.RequestPurchase(item.PurchaseID, delegate(bool error)
			{
				this.MetaPurcahsePostPurchaseHandler(error, item, cachedCoinNumber);
			});
			bool flag2 = !flag;
			if (flag2)
			{
				this.MetaPurchaseFailure(item);
			}
		}

		private void MetaPurcahsePostPurchaseHandler(bool error, StoreContentItem item, long cachedCoinNumber)
		{
			bool flag = !error;
			if (flag)
			{
				this.Outcome.Add("meta_purchase_made");
				Action action = (Action)this.state.FetchHandler(UIState.EventKeys.UpdateBackendData);
				if (action != null)
				{
					action();
				}
				global::PurchaseItem purchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(item.PurchaseID);
				bool flag2 = purchaseItem.context == "chests";
				if (flag2)
				{
					this.OpenChest(item);
				}
				else
				{
					bool flag3 = purchaseItem.context == "coins";
					if (flag3)
					{
						int currencyAmount = 0;
						string[] array = purchaseItem.items[0].Split(new char[]
						{
							':'
						});
						bool flag4 = array.Length > 1;
						if (flag4)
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
				this.Outcome.Add("meta_purchase_incomplete");
				Debug.LogError(MonoSingletonAuto<ServerDataManager>.Instance.GetErrorString());
				PopupManager.Instance.CloseAllPopups();
			}
			this.waitingOnPurchase = false;
		}

		private void MetaPurchaseFailure(StoreContentItem item)
		{
			bool flag = true;
			global::PurchaseItem purchaseItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(item.PurchaseID);
			bool flag2 = purchaseItem == null;
			if (flag2)
			{
				Debug.Log("Can't find item with purchase id: " + item.PurchaseID);
				return;
			}
			else
			{
				string text = string.Empty;
				string text2 = string.Empty;
				bool canBuyWithGold = purchaseItem.CanBuyWithGold;
				if (!canBuyWithGold)
				{
					text = LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.title", new object[0]);
					text2 = LocalisationManager.Instance.LookupString("store.popup.notEnoughGems.desc", new object[0]);
				}
				else if (canBuyWithGold == flag)
				{
					text = LocalisationManager.Instance.LookupString("store.popup.notEnoughGold.title", new object[0]);
					text2 = LocalisationManager.Instance.LookupString("store.popup.notEnoughGold.desc", new object[0]);
				}
				GenericPopup genericPopup = GenericPopup.LaunchTwoButtonPopup(text, text2, LocalisationManager.Instance.LookupString("store.popup.notEnough.button", new object[0]), "Cancel");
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
			this.Outcome.Add("meta_purchase_restricted");
			this.waitingOnPurchase = false;
		}

		private void OpenChest(StoreContentItem item)
		{
			UIManager uimanager = UnityEngine.Object.FindObjectOfType<UIManager>();
			uimanager.ShowNewScreen("GachaScreenUI", delegate(ScreenBase sceenBase)
			{
				GachaScreenUI gachaScreenUI = UnityEngine.Object.FindObjectOfType<GachaScreenUI>();
				string[] rarities = (MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards != null) ? MonoSingletonAuto<ProfileManager>.Instance.VeryRawRewards.FriendlyIDs : null;
				global::ChestCardDefinition card = (item.itemFID != null) ? (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(string.Format(item.itemFID, MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank)) as global::ChestCardDefinition) : (MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition("chestArena1Tutorial_0") as global::ChestCardDefinition);
				gachaScreenUI.StartGachaSequence(card, rarities, null);
				MonoSingletonAuto<Analytics>.Instance.Send(AnalyticsEvents.Metagame.ChestOpened(card.friendlyID, rarities, 0, "store_purchase"), null);
			});
		}

		private static void UpdateLabels()
		{
			global::ItemRenderer[] array = UnityEngine.Object.FindObjectsOfType<global::ItemRenderer>();
			foreach (global::ItemRenderer itemRenderer in array)
			{
				itemRenderer.UpdateLabels();
			}
		}

		private static readonly ILog logger = LogManager.GetLogger(typeof(StoreUI));
	}
}
