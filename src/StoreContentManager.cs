/*
 * Loads the store layout JSON into categories and items, and filters them for the current player.
 * LoadData requests StoreLayout.JSON and, in its callback, rebuilds AllCategories from each
 * top-level field of the file. GetActiveCategories reads that list, so it only reflects a layout
 * once the callback has run. It applies rank, time window, VIP and test-group rules to each
 * category, then to a cloned copy of its contents, so the loaded data is never changed. Instance
 * is created on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using WyrmTale;

public class StoreContentCategory
{
    public string CategoryName;
    public string CategoryStyle;
    public string LocalisationKey;
    public DateTime AvailabilityStarts;
    public DateTime AvailabilityEnds;
    public int MinLevel;
    public int MaxLevel;
    public int[] StoreTestGroups;
    public bool VIPOnly;
    public List<StoreContentItem> Content;

    /// <summary>
    /// Copy constructor that gives the clone its own Content list, so removing entries leaves the
    /// original untouched. The items themselves and the StoreTestGroups array are still shared with
    /// the original.
    /// </summary>
    public StoreContentCategory(StoreContentCategory old)
    {
        CategoryName = old.CategoryName;
        CategoryStyle = old.CategoryStyle;
        AvailabilityStarts = old.AvailabilityStarts;
        AvailabilityEnds = old.AvailabilityEnds;
        MinLevel = old.MinLevel;
        MaxLevel = old.MaxLevel;
        VIPOnly = old.VIPOnly;
        LocalisationKey = old.LocalisationKey;
        StoreTestGroups = old.StoreTestGroups;
        Content = new List<StoreContentItem>(old.Content.Count);
        Content.AddRange(old.Content);
    }

    public StoreContentCategory()
    {
    }
}

public class StoreContentItem
{
    public enum StoreContentItemPaymentType
    {
        IAP,
        Commodity
    }

    public string Name;
    public string Style;
    public string Image;
    public string PopupImage;
    public bool VIPOnly;
    public StoreContentItemPaymentType PaymentType;
    public string IapID;
    public string PurchaseID;
    public string CommodityCost;
    public string itemType;
    public string itemFID;
    public string pfxName;
    public Color qtyColor;
    public int[] StoreTestGroups;
    public DateTime AvailabilityStarts;
    public DateTime AvailabilityEnds;
    public int MinLevel;
    public int MaxLevel;
    public int Quantity;
    public int AddedValue = 0;
}

public class StoreContentManager
{
    /// <summary>
    /// Cleared and refilled by each LoadData callback, whereas every load appends its parsed items
    /// to AllItems.
    /// </summary>
    private readonly List<StoreContentCategory> AllCategories = new List<StoreContentCategory>();
    private readonly List<StoreContentItem> AllItems = new List<StoreContentItem>();


    private static StoreContentManager m_inst;
    public static StoreContentManager Instance => m_inst ?? (m_inst = new StoreContentManager());
    public static readonly StoreContentManager otherInstance = new StoreContentManager();

    /// <summary>
    /// Always returns 1.
    /// </summary>
    public int BootFileEnumerator()
    {
        return 1;
    }
    
    //Store Layout JSON
    public string StoreFile { get; private set; }

    public StoreContentCategory[] GetActiveCategories()
    {
        var cards = MonoSingletonAuto<ProfileManager>.Instance.GetCards("player");
        var playerCard = cards.FirstOrDefault();
        if (playerCard == null)
        {
            // Throws when the profile has no card of type "player", before any filtering happens.
            throw new NullReferenceException("Client has no player card!");
        }

        int profileRank = MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank;
        DateTime nowUTC = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime();
        // The Unix epoch marks "no end date": LoadData turns a missing availableTil into 0
        // seconds, which is this value.
        DateTime offset = new DateTime(1970, 1, 1, 0, 0, 0);

        List<StoreContentCategory> validCategories = new List<StoreContentCategory>();
        foreach (StoreContentCategory category in AllCategories)
        {
            // A zero MinLevel or MaxLevel means no bound. With MinLevel 5 and rank 3 the category
            // is skipped; with MaxLevel 10 and rank 12 it is skipped too.
            if (category.MinLevel != 0 && category.MinLevel > profileRank)
            {
                continue;
            }

            if (category.MaxLevel != 0 && category.MaxLevel < profileRank)
            {
                continue;
            }

            // A missing availableFrom loads as the epoch, so it passes against any later server
            // time.
            if (category.AvailabilityStarts > nowUTC)
            {
                continue;
            }

            if (category.AvailabilityEnds != offset && category.AvailabilityEnds < nowUTC)
            {
                continue;
            }

            // VIP-only entries need a VIP value above zero.
            if (category.VIPOnly)
            {
                if (MonoSingletonAuto<ProfileManager>.Instance.VIP() <= 0)
                {
                    continue;
                }
            }

            // A null list means every test group; LoadData stores an empty list as null.
            if (category.StoreTestGroups != null)
            {
                if (category.StoreTestGroups.Contains((int)MetaConstsManager.metaConsts.storeTestGroup) == false)
                {
                    continue;
                }
            }

            // Filters a clone so AllCategories keeps every item for later calls.
            StoreContentCategory cloned = new StoreContentCategory(category);
            //Filter the contents of each store category
            for (int i = cloned.Content.Count - 1; i >= 0; i--)
            {
                StoreContentItem content = cloned.Content[i];
                bool shouldKeep = true;
                if (content.MinLevel != 0 && content.MinLevel > profileRank)
                {
                    shouldKeep = false;
                }

                if (content.MaxLevel != 0 && content.MaxLevel < profileRank)
                {
                    shouldKeep = false;
                }

                if (content.AvailabilityStarts > nowUTC)
                {
                    shouldKeep = false;
                }

                if (content.AvailabilityEnds != offset && content.AvailabilityEnds < nowUTC)
                {
                    shouldKeep = false;
                }

                if (content.VIPOnly)
                {
                    if (MonoSingletonAuto<ProfileManager>.Instance.VIP() <= 0)
                    {
                        shouldKeep = false;
                    }
                }

                if (content.StoreTestGroups != null)
                {
                    if (content.StoreTestGroups.Contains((int)MetaConstsManager.metaConsts.storeTestGroup) == false)
                    {
                        shouldKeep = false;
                    }
                }

                if (!shouldKeep)
                {
                    cloned.Content.RemoveAt(i);
                }
            }

            // A category is returned even when filtering removed all of its items, leaving an
            // empty Content list.
            validCategories.Add(cloned);
        }

        return validCategories.ToArray();
    }
    
    private static long LoadLong(object jsonVal)
    {
        // A missing field reads as 0; otherwise the value is unboxed directly as a long.
        if (jsonVal == null)
        {
            return 0;
        }
        return (long)jsonVal;
    }
    
    private static int LoadInt(object jsonVal)
    {
        // The long is truncated to int by the cast.
        return (int)LoadLong(jsonVal);
    }

    /// <summary>
    /// Parses "#RRGGBB" into an opaque colour, so "#FF8000" gives (255, 128, 0, 255). A missing
    /// value gives white, and a value without a leading '#' logs an error and gives white.
    /// Characters after the sixth hex digit are ignored.
    /// </summary>
    private static Color LoadColor(object jsonVal)
    {
        if (jsonVal == null) return Color.white;
        var jsonString = (string)jsonVal;
        if (jsonString[0] != '#')
        {
            Debug.LogError("Colour is not a hex code");
            return Color.white;
        }

        byte r = Convert.ToByte(jsonString.Substring(1, 2), 16);
        byte g = Convert.ToByte(jsonString.Substring(3, 2), 16);
        byte b = Convert.ToByte(jsonString.Substring(5, 2), 16);
        
        return new Color32(r, g, b, 255);
    }

    public void LoadData()
    {
        // The data arrives asynchronously, and all parsing happens inside this callback.
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile("StoreLayout.JSON",
            delegate(string data)
            {
                AllCategories.Clear();

                StoreFile = data;

                JSON storeLayoutJson = new JSON();
                storeLayoutJson.serialized = data;
                foreach (KeyValuePair<string, object> c in storeLayoutJson.fields)
                {
                    StoreContentCategory category = new StoreContentCategory();
                    category.CategoryName = c.Key;

                    JSON categoryJson = c.Value as JSON;
                    // Top-level fields that are not JSON objects are skipped and produce no
                    // category.
                    if (categoryJson == null)
                    {
                        continue;
                    }

                    category.CategoryStyle = categoryJson["categoryStyle"] as string;
                    category.MinLevel = LoadInt(categoryJson["minLevel"]);
                    category.MaxLevel = LoadInt(categoryJson["maxLevel"]);
                    // A missing isVIP field counts as false.
                    category.VIPOnly = (bool) (categoryJson["isVIP"] ?? false);

                    long available = LoadLong(categoryJson["availableFrom"]);
                    long available_til = LoadLong(categoryJson["availableTil"]);

                    // Both values are seconds after the epoch; 0 gives the epoch itself, which
                    // GetActiveCategories treats as no start limit or no end limit.
                    category.AvailabilityStarts =
                        new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(available);
                    category.AvailabilityEnds =
                        new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(available_til);

                    JSON[] itemsJson = categoryJson.ToArray<JSON>("items");
                    category.Content = new List<StoreContentItem>(itemsJson.Length);
                    category.LocalisationKey = categoryJson["localisationKey"] as string;
                    category.StoreTestGroups = categoryJson.ToArray<int>("StoreTestGroups");
                    // An empty list is stored as null, so filtering treats it as open to all test
                    // groups.
                    if (category.StoreTestGroups.Length == 0)
                    {
                        category.StoreTestGroups = null;
                    }
                    
                    foreach (JSON itemJson in itemsJson)
                    {
                        StoreContentItem item = new StoreContentItem();
                        item.Name = itemJson["name"] as string;
                        item.IapID = itemJson["iap"] as string;
                        item.PurchaseID = itemJson["purchaseId"] as string;
                        item.StoreTestGroups = itemJson.ToArray<int>("StoreTestGroups");
                        if (item.StoreTestGroups.Length == 0)
                        {
                            item.StoreTestGroups = null;
                        }

                        item.Image = itemJson["image"] as string;
                        item.PopupImage = itemJson["popupImage"] as string;
                        item.Style = itemJson["itemStyle"] as string;
                        item.MinLevel = LoadInt(itemJson["minLevel"]);
                        item.MaxLevel = LoadInt(itemJson["maxLevel"]);
                        item.qtyColor = LoadColor(itemJson["qtyColour"]);
                        item.Quantity = LoadInt(itemJson["quantity"]);
                        item.VIPOnly = (bool) (itemJson["isVIP"] ?? false);

                        long item_available = LoadLong(itemJson["availableFrom"]);
                        long item_available_til = LoadLong(itemJson["availableTil"]);

                        item.AvailabilityStarts =
                            new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(item_available);
                        item.AvailabilityEnds =
                            new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(item_available_til);
                        
                        item.itemType = itemJson["itemType"] as string;
                        item.itemFID = itemJson["itemFID"] as string;
                        item.AddedValue = LoadInt(itemJson["addedValue"]);
                        item.pfxName = itemJson["pfxName"] as string;

                        category.Content.Add(item);
                        // Each item is kept both in its category and in the flat AllItems list.
                        AllItems.Add(item);
                    }

                    AllCategories.Add(category);
                }
            });
    }
}
