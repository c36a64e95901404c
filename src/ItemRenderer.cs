/*
 * Fills one store entry's UI from a StoreContentItem. ProcessData sets the title, quantity colour
 * and added-value badge, then the price. An IAP item gets its localized price from IAPManager and
 * its gem count from OfferManager. An item with a PurchaseID resolves a purchase item, whose gold
 * or gem cost UpdateLabels writes. Finally it sets the icon and a chest text describing the next
 * chest's guarantees. Null UI fields are skipped, and ItemPurchased raises OnPurchaseItem with the
 * item last passed to ProcessData.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Zeus.UI;
using Sprite = UnityEngine.Sprite;

public class ItemRenderer : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Quantity;
    public TextMeshProUGUI Cost;
    public TextMeshProUGUI AddedValue;
    public TextMeshProUGUI ChestValueText;
    public Image CostUnits;
    public Image Icon;

    public delegate void PurchaseItem(StoreContentItem item);

    public event PurchaseItem OnPurchaseItem;

    protected StoreContentItem item;


    [SerializeField] private SpriteAtlasMap cardSprites;
    [SerializeField] protected Sprite GemCurrencyIcon;
    [SerializeField] protected Sprite GoldCurrencyIcon;
    
    public TextMeshProUGUI ArenaLabel; 

    /// <summary>
    /// Set only in the PurchaseID branch of ProcessData; UpdateLabels does nothing while this is
    /// null.
    /// </summary>
    private global::PurchaseItem pItem;
    
    public virtual void ProcessData(StoreContentItem data)
    {
        this.item = data;

        if (Title != null)
        {
            Title.text = LocalisationManager.Instance.LookupString(data.Name);
        }

        if (Quantity != null)
        {
            Quantity.color = data.qtyColor;
        }
        
        if (AddedValue != null)
        {
            // The badge is hidden first and shown again only when AddedValue is nonzero.
            AddedValue.transform.parent.gameObject.SetActive(false);
        }

        if (AddedValue != null && data.AddedValue != 0)
        {
            AddedValue.transform.parent.gameObject.SetActive(true);
            AddedValue.text = LocalisationManager.Instance.LookupString("store.sale.addedValueLabel", data.AddedValue);
        }

        if (Cost != null)
        {
            if (!string.IsNullOrEmpty(data.IapID))
            {
                List<IAPManager.IapItem> items = MonoSingletonAuto<IAPManager>.Instance.IapItems;
                // Matches the store item's IapID against each product's ProductId.
                IAPManager.IapItem iapItem = items.Find(x => x.ProductId == item.IapID);

                if (iapItem != null)
                {
                    //IAP Offer - Set loc price string
                    Cost.text = iapItem.LocalizedPriceString;
                    if (CostUnits != null)
                    {
                        CostUnits.gameObject.SetActive(false);
                    }

                    if (Quantity != null)
                    {
                        ////Set "Number of Gems"
                        var iapOffer = MonoSingletonAuto<OfferManager>.Instance.GetOfferByIAP(iapItem.ProductId);
                        int gemsCount = iapOffer.gems;
                        // The size tag shrinks the "x" prefix in front of the formatted gem count.
                        Quantity.text = "<size=80>x</size>" + LocalisationManager.Instance.FormatIntToString(gemsCount);
                    }
                }
                else
                {
                    // When the product is missing from IAPManager's list, the entry removes its
                    // own GameObject after 0.1 s, but the rest of ProcessData still runs.
                    Destroy(this.gameObject, 0.1f);
                }
            }
            else if (!string.IsNullOrEmpty(data.PurchaseID))
            {
                pItem = MonoSingletonAuto<MetaPurchaseManager>.Instance.GetPurchaseItem(data.PurchaseID);
                if (pItem == null)
                {
                    Debug.Log("Can't find item with purchase id: " + data.PurchaseID);
                }
                // Called even when no purchase item was found; UpdateLabels then returns early and
                // leaves Cost as it is.
                UpdateLabels();
            }
        }

        if (Icon != null)
        {
            // The sprite is looked up by the image file name without folder or extension, so
            // "Chests/chest_a.png" gives "chest_a".
            Icon.sprite = cardSprites.GetSpriteByName(Path.GetFileNameWithoutExtension(data.Image));
        }
        if (ChestValueText != null)
        {
            // itemFID acts as a format string with the player's rank as {0}, so "chest_{0}" at
            // rank 7 gives "chest_7". The text then describes the chest reached through that
            // chest's levelUpID.
            ChestCardDefinition currentChest = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(string.Format(item.itemFID, MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank));
            ChestCardDefinition nextChest = MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<ChestCardDefinition>(currentChest.levelUpID);
            // Only the highest guaranteed rarity is shown, mythic before epic before rare. The
            // ".1" key is used for counts above 1 and ".2" for exactly 1. If none is guaranteed,
            // the text is left unchanged.
            if (nextChest.guaranteedMythics > 0)
            {
                string chestText = nextChest.guaranteedMythics > 1 ? "shop.chest.mythic.body.1" : "shop.chest.mythic.body.2";
                ChestValueText.text = LocalisationManager.Instance.LookupString(chestText, nextChest.guaranteedMythics);
            }
            else if (nextChest.guaranteedEpics > 0)
            {
                string chestText = nextChest.guaranteedEpics > 1 ? "shop.chest.epic.body.1" : "shop.chest.epic.body.2";
                ChestValueText.text = LocalisationManager.Instance.LookupString(chestText, nextChest.guaranteedEpics);
            }
            else if (nextChest.guaranteedRares > 0)
            {
                string chestText = nextChest.guaranteedRares > 1 ? "shop.chest.rare.body.1" : "shop.chest.rare.body.2";
                ChestValueText.text = LocalisationManager.Instance.LookupString(chestText, nextChest.guaranteedRares);
            }
        }
    }

    public virtual void ItemPurchased()
    {
        // The null-conditional call makes a purchase with no subscribers a no-op.
        OnPurchaseItem?.Invoke(item);
    }

    public virtual void UpdateLabels()
    {
        if (pItem == null)
        {
            return;
        }

        // Gold takes precedence when an item can be bought with either currency.
        if (pItem.CanBuyWithGold)
        {
            Cost.text = string.Empty;
            if (MonoSingletonAuto<ProfileManager>.Instance.Gold() < pItem.GoldCost)
            {
                // When the player cannot afford it, a white colour tag is prepended; for example,
                // 50 gold against a cost of 100 gives "<color=white>100".
                Cost.text += "<color=white>";
            }

            Cost.text += LocalisationManager.Instance.FormatIntToString(pItem.GoldCost);
            CostUnits.sprite = GoldCurrencyIcon;
        }
        else if (pItem.CanBuyWithGems)
        {
            Cost.text = string.Empty;
            if (MonoSingletonAuto<ProfileManager>.Instance.Gems() < pItem.GemCost)
            {
                Cost.text += "<color=white>";
            }

            Cost.text += LocalisationManager.Instance.FormatIntToString(pItem.GemCost);
            CostUnits.sprite = GemCurrencyIcon;
        }

        if (Quantity != null)
        {
            // Shows the largest count found after the first ':' across the purchase entries, and
            // an entry without ':' counts as 1. For example, "gems:500" and "chest" give 500. Max
            // needs at least one entry.
            int tQuantity = pItem.items.Select(i =>
            {
                string[] strings = i.Split(':');
                if (strings.Length >= 2)
                {
                    return int.Parse(strings[1]);
                }

                return 1;
            }).Max();
            Quantity.text = "<size=80>x</size>" + LocalisationManager.Instance.FormatIntToString(tQuantity);
        }
    }
}
