/*
 * Turns black market events into analytics sends. Init subscribes three handlers to a
 * BlackMarketManager's item, bonus and refresh events. Each handler builds a Metagame event and
 * sends it through the Analytics singleton. Item updates count as free claims when the offer cost
 * is zero and as purchases otherwise, and they also pass a purchase outcome tag to the optional
 * AddToOutcome callback. Bonus chest openings are reported by calling OnBonusChestOpened directly
 * rather than through an event.
 */
using System;

/// <summary>
/// Handles Analytics recording for BlackMarket items related events.
/// </summary>
public class BlackMarketAnalytics {
	private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger (typeof(BlackMarketAnalytics));

	private const string BLACKMARKET_PURCHASE = "blackmarket_purchase";

	public Action<string> AddToOutcome { get; set; }

	/// <summary>
	/// Used to check if a black market and its items have been seen or not.
	/// </summary>
	public bool BlackMarketSeen { get; set; }

	/// <summary>
	/// Each call adds another set of subscriptions, so calling it twice on one manager sends
	/// duplicate analytics events.
	/// </summary>
	public void Init(BlackMarketManager bm) {
		bm.bmItemUpdateEvent += OnBlackMarketItemUpdated;
		bm.bmBonusItemUpdateEvent += OnBonusItemUpdated;
		bm.marketRefreshedEvent += OnMarketRefreshed;
	}

	private void OnBlackMarketItemUpdated (object sender, BMUpdateEventArgs args) {
		// Only a cost of exactly 0 selects the free-claim event; any other cost, including a
		// negative one, records a purchase.
		AnalyticsEvents.Metagame metaEvent = args.update.UpdatedOffer.Cost == 0 ?
			AnalyticsEvents.Metagame.BlackMarketFreeItemClaimedEvent (args.update.UpdatedOffer) :
			AnalyticsEvents.Metagame.BlackMarketPurchaseEvent (args.update.UpdatedOffer);
		MonoSingletonAuto<Analytics>.Instance.Send (metaEvent);

		// The callback is optional; when it is unset, the analytics event above is still sent.
		if (AddToOutcome != null) {
			AddToOutcome.Invoke (BLACKMARKET_PURCHASE);
		}
	}

	private void OnBonusItemUpdated (object sender, BMClaimBonusEventArgs args) {
		// Unclaimed bonus updates are ignored, so only actual claims are recorded.
		if (!args.update.BonusItem.Claimed)
			return;
		
		AnalyticsEvents.Metagame metaEvent = AnalyticsEvents.Metagame.BlackMarketBonusClaimedEvent (args.update.BonusItem);
		MonoSingletonAuto<Analytics>.Instance.Send (metaEvent);
	}

	private void OnMarketRefreshed (object sender, EventArgs args) {
		AnalyticsEvents.Metagame metaEvent = AnalyticsEvents.Metagame.BlackMarketRefreshedEvent ();
		MonoSingletonAuto<Analytics>.Instance.Send (metaEvent);
	}

	public void OnBonusChestOpened(string chestFID, string[] rewardCards) {
		AnalyticsEvents.Metagame metaEvent = AnalyticsEvents.Metagame.ChestOpened (chestFID, rewardCards, 0, "blackmarket_bonus");
		MonoSingletonAuto<Analytics>.Instance.Send (metaEvent);
	}
}
