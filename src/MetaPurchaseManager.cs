/*
 * Loads purchasable items from "Purchase.JSON" and answers lookups by item id and by contained
 * reward id. Each PurchaseItem stores its prices as "commodity:amount" strings, which the cost
 * properties parse on every access, returning 99999999 when a commodity is absent or malformed.
 * RequestPurchase checks affordability locally and forwards the purchase to ProfileManager. On a
 * successful gem-priced purchase it sends spending analytics before calling the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

[Serializable]
public class PurchaseItem
{
    /// <summary>
    /// Marker for an absent price; the CanBuyWith properties treat any cost equal to it as
    /// unavailable.
    /// </summary>
    private const int goldCostNotFound = 99999999;
    private const int gemCostNotFound = 99999999;
    private const int tokenCostNotFound = 99999999;

    public string[] items;
    public string[] visibilityCriteria;
    public string[] costs;
    public string id;
    public string context;

    // For Server Side Revenue reporting
    public bool discountWeapon; // Whether this item includes a discount weapon (red medal)
    public string cardIcon; // Icon reward (if discountWeapon is true, this is the discount)

    // Buyablity
    public bool CanBuyWithGold { get { return GoldCost != goldCostNotFound; } }
    public bool CanBuyWithGems { get { return GemCost != gemCostNotFound; } }
    public bool CanBuyWithTokens { get { return TokenCost != tokenCostNotFound; } }


    // Costs
    public int GoldCost { get { return CommodityCost("commodityGold", goldCostNotFound); } }
    /// <summary>
    /// Returns the same value as GoldCost, and DiscountedGemCost and DiscountTokenCost likewise
    /// match their base costs.
    /// </summary>
    public int DiscountGoldCost
    {
        get
        {
            var gc = CommodityCost("commodityGold", goldCostNotFound);
            return gc;
        }
    }

    public int GemCost { get { return CommodityCost("commodityGem", gemCostNotFound); } }
    public int DiscountedGemCost
    {
        get
        {
            var gc = CommodityCost("commodityGem", gemCostNotFound);
            return gc;
        }
    }

    public int TokenCost { get { return CommodityCost("commodityToken", tokenCostNotFound); } }
    public int DiscountTokenCost
    {
        get
        {
            return TokenCost;
        }
    }

    /// <summary>
    /// Gold takes precedence, so an item priced in both gold and gems is checked only against the
    /// player's gold. An item with neither price, such as a token-only item, is never affordable
    /// here.
    /// </summary>
    public bool CanAfford()
    {
        var g = DiscountGoldCost;
        if (g != goldCostNotFound)
            return MonoSingletonAuto<ProfileManager>.Instance.Gold() >= g;

        var gm = DiscountedGemCost;
        if (gm != gemCostNotFound)
            return MonoSingletonAuto<ProfileManager>.Instance.Gems() >= gm;

        return false;
    }

    private int CommodityCost(string commodity, int notFound)
    {
        // Matches by substring and uses the first entry that contains the commodity name; costs
        // must not be null. With costs {"commodityGold:500","commodityGem:20"}, GemCost is 20 and
        // TokenCost is 99999999.
        var c = System.Array.FindIndex(costs, 0, x => x.Contains(commodity));
        if (c == -1)
            return notFound;
        var split = costs[c].Split(':');
        if (split.Length != 2)
            return notFound;
        int result;
        if (!int.TryParse(split[1], out result))
            return notFound;
        return result;
    }

    public string Commodity()
    {
        return costs[0];
    }

    /// <summary>
    /// Reads only the first cost entry. "commodityGem:20" sets commodity and value and returns
    /// true. A non-numeric amount leaves commodity unchanged but overwrites value with 0 before
    /// returning false.
    /// </summary>
    public bool ExtractCommodityTypeAndValue(ref string commodity, ref int value)
    {
        var split = costs[0].Split(':');

        if (split.Length == 2 && int.TryParse(split[1], out value))
        {
            commodity = split[0];
            return true;
        }

        return false;
    }
}

public sealed class MetaPurchaseManager : MonoSingletonAuto<MetaPurchaseManager>
{
    private List<PurchaseItem> metaPurchaseItems;
    private Dictionary<string, List<PurchaseItem>> metaPurchaseIDToItemMap;
    private Dictionary<string, PurchaseItem> metaPurchaseUIDToItemMap;

    public int EnumerateData()
    {
        return (int)LoadTask.EnumerationComplete.One;
    }

    public void LoadData()
    {
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("Purchase.JSON",
            (string data) =>
            {
                metaPurchaseItems = EPSJson.ToObject<List<PurchaseItem>, ListPurchaseItem>(data, EPSJson.JsonLib.UnityJson);
                BuildPurchaseMap();
            });
    }

    /// <summary>
    /// Indexes each item under every id in its items array, so one item can appear in several
    /// lists. It is also indexed under its own id, where a later item with the same id replaces an
    /// earlier one.
    /// </summary>
    private void BuildPurchaseMap()
    {
        metaPurchaseIDToItemMap = new Dictionary<string, List<PurchaseItem>>();
        metaPurchaseUIDToItemMap = new Dictionary<string, PurchaseItem>();
        foreach (var item in metaPurchaseItems)
        {
            if (item.items != null)
            {
                foreach (var itemId in item.items)
                {
                    if (!metaPurchaseIDToItemMap.ContainsKey(itemId))
                        metaPurchaseIDToItemMap[itemId] = new List<PurchaseItem>();
                    metaPurchaseIDToItemMap[itemId].Add(item);
                }
            }
            metaPurchaseUIDToItemMap[item.id] = item;
        }
    }


    public List<PurchaseItem> GetPurchaseItemsByCardID(string friendlyID)
    {
        List<PurchaseItem> result = null;
        // Returns null both before loading finishes and for an unknown id.
        if (metaPurchaseIDToItemMap == null || !metaPurchaseIDToItemMap.TryGetValue(friendlyID, out result))
            return null;
        return result;
    }

    public List<PurchaseItem> GetPurchaseItemsByCardIDAndContext(string friendlyID, string context)
    {
        var items = GetPurchaseItemsByCardID(friendlyID);
        if (items == null)
            return null;

        // Gives an empty list, not null, when the id is known but no item has the requested
        // context.
        var valid = items.Where(x => x.context == context).Select(x => x).ToList();

        return valid;
    }

    public PurchaseItem GetPurchaseItem(string uid)
    {
        PurchaseItem item = null;
        // Must run after the load callback has built the maps, since this map is not checked for
        // null.
        if (!metaPurchaseUIDToItemMap.TryGetValue(uid, out item))
            return null;
        return item;
    }

    public bool CanAffordItem(PurchaseItem item)
    {
        return item.CanAfford();
    }

    /// <summary>
    /// Returns false at once for an unknown or unaffordable item, and true once the request is
    /// sent. del receives the server error flag later, after any analytics.
    /// </summary>
    public bool RequestPurchase(string uid, ServerDataManager.ServerResponseDel del)
    {
        var item = GetPurchaseItem(uid);

        if (item == null || !CanAffordItem(item))
            return false;

        MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseItem(item.id, (bool error) =>
            {
                if (!error && item.CanBuyWithGems)
                {
                    // A gold reward entry marks a gold-for-gems purchase. Its amount is parsed
                    // from the text after the colon, so the entry must look like
                    // "commodityGold:1000" or Int32.Parse throws.
                    var goldPurchase = item.items.FirstOrDefault(s => s.Contains("commodityGold"));

                    if (goldPurchase == null)
                    {
                        // Spend Gems
                        if (item.GemCost != 0)
                        {
							MonoSingletonAuto<Analytics>.Instance
								.Send(AnalyticsEvents.Standard.CurrencySpent(
									item.id,
									0,
									item.CanBuyWithGems ? item.GemCost : 0,
									item.items.Length,
									item.context), (IAnalyticsPayload)null);
                        }
                    }
                    else
                    {
                        // Buy gold with gems
                        MonoSingletonAuto<Analytics>.Instance
							.Send(AnalyticsEvents.Standard.CurrencySpent_GoldBought(
								item.id,
								item.CanBuyWithGems ? item.GemCost : 0,
								Int32.Parse(goldPurchase.Split(':')[1]),
								item.items.Length,
								item.context), (IAnalyticsPayload)null);
                    }

                    MonoSingletonAuto<UserAcquisition>.Instance
                        .trackEvent(UserAcquisitionEvent.SpentCredits);
                }

                del(error);
            });

        return true;
    }

    /// <summary>
    /// Wrapper type passed to EPSJson together with the list type when the file is read with the
    /// Unity JSON library.
    /// </summary>
    public class ListPurchaseItem
    {
        public List<PurchaseItem> data;
    }
}
