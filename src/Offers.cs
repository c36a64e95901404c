/*
 * Plain data types for black market offers, bonus items, display settings and update messages. The
 * helper methods derive facts from CardFID: whether it is a commodity, its part before the first
 * underscore, and which currency it stands for.
 */
using System;
using WyrmTale;
using Zeus.UI;

public class BlackMarketBonusItem
{
    public int SlotId;
    public string CardFID;
    public int Qty;
    public int ProgressCurrent;
    public int ProgressTotal;
    public bool Claimed;
    public DisplayInfo Display;

    public bool isCommodity()
    {
        // Any CardFID that begins with "commodity" counts as a commodity.
        return CardFID.StartsWith("commodity");
    }

    public string CardFID_NoLvl()
    {
        // Keeps the text before the first underscore, so "dragon_3" gives "dragon"; a FID with no
        // underscore is returned whole.
        return CardFID.Split('_')[0];
    }
    
    public CurrencyType GetCurrencyType()
    {
        bool isGold = CardFID.StartsWith("commodityGold");
        // Everything not beginning with "commodityGold", including non-commodities, reports the
        // Hard currency.
        return isGold ? CurrencyType.Soft : CurrencyType.Hard;
    }
}

public class BlackMarketData
{
    public BlackMarketBonusItem BonusItem = null;
    /// <summary>
    /// Defaults to an empty array, so the offers can be iterated without a null check.
    /// </summary>
    public BlackMarketOffer[] Offers = new BlackMarketOffer[0];
}

public class BlackMarketOffer
{
    public int SlotId;
    public string CardFID;
    public int Qty;
    public int PurchaseLimit;
    public int PurchasedCount;
    public int Cost;
    public CurrencyType CurrencyType;
    public DisplayInfo Display;
    public bool Claimed;

    public string GetCost()
    {
        // A zero cost shows the localized free label instead of a price.
        if (Cost == 0)
        {
            return LocalisationManager.Instance.LookupString("matchmaking.arena.free");
        }
        // Builds a TextMeshPro sprite tag for the currency icon followed by the formatted cost.
        string currencySprite = CurrencyType == CurrencyType.Soft? "<sprite name=\"IconCurrencySoft\"> ":"<sprite name=\"IconCurrencyHard\"> ";
        return $"{currencySprite}{LocalisationManager.Instance.FormatIntToString(Cost)}";
    }
    
    public string CardFID_NoLvl()
    {
        return CardFID.Split('_')[0];
    }
}

public class DisplayInfo
{
    public string Style;
    public string CardFID;
    public string TitleKey;
    public string SubtitleKey;
    public string ContentsLocKey;
    public string ChestSprite;
    public string PopupRarityVFX;
    public string ChestBgVFX;
    public bool NewOffer;
}

public class BlackMarketUpdate
{
    public BlackMarketOffer UpdatedOffer;
    public BlackMarketBonusItem BonusItem;
}

public class BMClaimBonusUpdate
{
    public BlackMarketBonusItem BonusItem;
}
