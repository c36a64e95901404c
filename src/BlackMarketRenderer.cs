using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The black market category of the store: holds the market's items (the offers and the bonus item) by slot,
/// lays them out in slot order and plays the animations that run over all of them.
/// </summary>
public class BlackMarketRenderer : CategoryRenderer
{
    [SerializeField] private float refreshItemDelay = 0.1f;
    [SerializeField] private float disappearAnimationTime = 0.5f;

    private Dictionary<int, GameObject> items = new Dictionary<int, GameObject>();

    public void AddItem(int slotId, GameObject item)
    {
        items[slotId] = item;
        AttachItem(item.transform);
    }

    public void ClearItems()
    {
        foreach (GameObject item in items.Values)
        {
            Destroy(item);
        }
        items.Clear();
    }

    public override void Render()
    {
        foreach (int slotId in items.Keys.OrderBy(id => id))
        {
            items[slotId].transform.SetAsLastSibling();
        }
        base.Render();
    }

    /// <summary>The category's refresh button: the market's refresh popup (its cost, then refreshBlackMarketItems).</summary>
    public void RefreshButtonPressed()
    {
        BlackMarketManager.Instance.ShowRefreshMarketPopup();
    }

    /// <summary>The category's info button.</summary>
    public void InfoButtonPressed()
    {
        BlackMarketManager.Instance.ShowBlackMarketInfo();
    }

    public void UpdateItems(BlackMarketUpdate update)
    {
        GameObject item;
        if (items.TryGetValue(update.UpdatedOffer.SlotId, out item))
        {
            item.GetComponent<BlackMarketItem>().UpdateData(update.UpdatedOffer);
        }
        UpdateBonusItem(update.BonusItem);
    }

    public void UpdateItems(BMClaimBonusUpdate update)
    {
        UpdateBonusItem(update.BonusItem);
    }

    private void UpdateBonusItem(BlackMarketBonusItem bonusItem)
    {
        GameObject item;
        if (bonusItem != null && items.TryGetValue(bonusItem.SlotId, out item))
        {
            item.GetComponent<BonusItem>().UpdateData(bonusItem);
        }
    }

    /// <summary>
    /// Pulses the items in one after the other, slot by slot, once the market has been refreshed.
    /// </summary>
    public void PlayRefreshAnimation()
    {
        StartCoroutine(RefreshAnimation());
    }

    private IEnumerator RefreshAnimation()
    {
        foreach (int slotId in items.Keys.OrderBy(id => id).ToList())
        {
            GameObject item;
            if (!items.TryGetValue(slotId, out item))
            {
                continue;
            }
            BlackMarketItem marketItem = item.GetComponent<BlackMarketItem>();
            if (marketItem != null)
            {
                marketItem.PlayPulseAnimation();
            }
            else
            {
                item.GetComponent<BonusItem>().PlayPulseAnimation();
            }
            yield return new WaitForSeconds(refreshItemDelay);
        }
    }

    /// <summary>
    /// Plays the disappear animation of the market's items, then calls back (to clear and render the new items).
    /// </summary>
    public void PlayDisappearAnimation(Action callback)
    {
        foreach (GameObject item in items.Values)
        {
            BlackMarketItem marketItem = item.GetComponent<BlackMarketItem>();
            if (marketItem != null)
            {
                marketItem.PlayDisappearAnimation();
            }
        }
        StartCoroutine(CallAfter(disappearAnimationTime, callback));
    }

    private IEnumerator CallAfter(float delay, Action callback)
    {
        yield return new WaitForSeconds(delay);
        callback();
    }
}
