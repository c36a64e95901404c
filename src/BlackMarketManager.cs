/*
 * Keeps one shared black market state for the client and runs its server round trips: loading,
 * daily and manual refresh, buying an offer and claiming the bonus item. Requests go through
 * ProfileManager, and each completion callback clears a busy flag and then applies a stored update
 * or raises an event. A purchase or claim applies the update stored by SetItemUpdate or
 * SetBonusItemUpdate when its callback fires, then clears it. Listeners learn of changes through
 * the three events, and SetCallbacks supplies the UI hooks used by the refresh popup and by
 * analytics.
 */
using System;
using log4net;
using UnityEngine;
using Zeus.UI;

public class BMUpdateEventArgs : EventArgs
{
    public BlackMarketUpdate update;
}

public class BMClaimBonusEventArgs : EventArgs
{
    public BMClaimBonusUpdate update;
}

/// <summary>
/// Lazily created singleton; its two busy flags let only one load or refresh and only one purchase
/// or claim be in flight at a time.
/// </summary>
public class BlackMarketManager
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(BlackMarketManager));

    private static BlackMarketManager instance;

    private Action<string> ScrollStoreToCategory;

    private BlackMarketData _blackMarketData;

    private BlackMarketUpdate bmUpdate;
    private BMClaimBonusUpdate bmBonusUpdate;

    /// <summary>
    /// The two flags are separate, so a purchase can run during a load; a second call of the same
    /// kind while its flag is set returns without doing anything.
    /// </summary>
    private bool loadingBlackMarket, purchaseInProgress;

    private BlackMarketManager()
    {
        Analytics = new BlackMarketAnalytics();
        Analytics.Init(this);
    }

    public static BlackMarketManager Instance
    {
        // Created on first access; after Reset the next access builds a fresh manager, with new
        // Analytics and no data, events or callbacks.
        get { return instance ?? (instance = new BlackMarketManager()); }
    }

    public static void Reset()
    {
        instance = null;
    }

    public BlackMarketAnalytics Analytics { get; private set; }

    public bool TransitionToGachaScreen { get; set; }

    public BlackMarketData BlackMarketData
    {
        get { return _blackMarketData; }
        // Replaces null Offers with an empty array, so loops such as GetPendingFreeItems and the
        // slot bounds check can read Offers.Length.
        set
        {
            _blackMarketData = value;

            if (_blackMarketData.Offers == null)
            {
                _blackMarketData.Offers = new BlackMarketOffer[] { };
            }
        }
    }

    public event EventHandler<BMUpdateEventArgs> bmItemUpdateEvent;
    public event EventHandler<BMClaimBonusEventArgs> bmBonusItemUpdateEvent;
    public event EventHandler marketRefreshedEvent;

    public void SetItemUpdate(BlackMarketUpdate bmUpdate)
    {
        this.bmUpdate = bmUpdate;
    }

    public void SetBonusItemUpdate(BMClaimBonusUpdate bmBonusUpdate)
    {
        this.bmBonusUpdate = bmBonusUpdate;
    }

    public void OnBonusChestOpened(string chestFID, string[] rewardCards)
    {
        Analytics.OnBonusChestOpened(chestFID, rewardCards);
    }

    /// <summary>
    /// Does nothing until SetCallbacks has supplied a scroll callback, because the popup needs it.
    /// </summary>
    public void ShowRefreshMarketPopup()
    {
        if (ScrollStoreToCategory != null)
            PopupManager.LaunchPopup(RefreshMarketPopup.Create(ScrollStoreToCategory));
    }

    private void OnMarketRefreshed(BlackMarketData data)
    {
        // Goes through the property setter, so the null-Offers guard runs again before listeners
        // are told.
        BlackMarketData = data;

        if (marketRefreshedEvent != null)
            marketRefreshedEvent(this, new EventArgs());
    }

    public void SetCallbacks(Action<string> scrollStoreToCategory, Action<string> addToOutcome)
    {
        ScrollStoreToCategory = scrollStoreToCategory;
        Analytics.AddToOutcome = addToOutcome;
    }

    public DateTime GetMarketUpdateTime()
    {
        // Server time plus one day, cut to midnight with the same Kind; server time 10:30 on day 5
        // gives 00:00 on day 6.
        var bjNow = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime().AddDays(1.0f);
        var gmtTomorrow = new DateTime(bjNow.Year, bjNow.Month, bjNow.Day, 0, 0, 0, 0, bjNow.Kind);

        return gmtTomorrow;
    }

    /// <summary>
    /// True when the last natural reset is more than one day before the next midnight, that is,
    /// before today's midnight. A reset at 09:00 on day 4, checked on day 5, gives 39 hours (1.625
    /// days), so it is out of date; a reset at 09:00 on day 5 gives 15 hours, so it is not.
    /// </summary>
    public bool BlackMarketOutOfDate()
    {
        var gmtTomorrow = GetMarketUpdateTime();
        return (gmtTomorrow - MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LastNaturalBMReset.Time())
            .TotalDays > 1;
    }

    /// <summary>
    /// Logs in to the black market first, then requests the items; callback runs only if both steps
    /// succeed.
    /// </summary>
    public void MarketDailyRefresh(Action callback)
    {
        ServerDataManager.ServerResponseDel refreshItemsAction = delegate(bool error)
        {
            loadingBlackMarket = false;

            if (error)
                Logger.Warn("Failed to fetch the black market data");
            else
            {
                // Stamping the reset with the current server time makes BlackMarketOutOfDate
                // return false until the next day.
                MonoSingletonAuto<ProfileManager>.Instance.GetProfile().LastNaturalBMReset =
                    new ServerTime(MonoSingletonAuto<ProfileManager>.Instance.GetServerTime());
                callback();
            }
        };

        ServerDataManager.ServerResponseDel onLoginCallback = delegate(bool error)
        {
            if (!error)
            {
                // Set before the request so LoadBlackMarket and RefreshBlackMarket skip while this
                // fetch is running.
                loadingBlackMarket = true;
                MonoSingletonAuto<ProfileManager>.Instance.RequestBlackMarketItems(refreshItemsAction);
            }
            else
            {
                Logger.Warn("Failed to do black market login");
            }
        };

        BlackMarketOnLogin(onLoginCallback);
    }

    /// <summary>
    /// Applies a single-offer update: SlotId is 1-based, so slot 3 replaces Offers[2], while slot 0
    /// or a slot past the array end only logs a warning.
    /// </summary>
    private void OnBlackMarketUpdated(BlackMarketUpdate bmUpdate)
    {
        if (bmUpdate == null)
        {
            return;
        }

        // Cleared at once so the same stored update is not applied again by a later purchase.
        this.bmUpdate = null;

        Logger.InfoFormat("Black Market update received.");

        var index = bmUpdate.UpdatedOffer.SlotId - 1;
        bool dataValid = BlackMarketData != null &&
                         BlackMarketData.Offers != null &&
                         index >= 0 && index < BlackMarketData.Offers.Length;

        if (dataValid)
        {
            BlackMarketData.Offers[index] = bmUpdate.UpdatedOffer;
            BlackMarketData.BonusItem = bmUpdate.BonusItem;

            if (bmItemUpdateEvent != null)
                bmItemUpdateEvent(this, new BMUpdateEventArgs {update = bmUpdate});
        }
        else
        {
            Logger.WarnFormat("Failed to update the black market");
        }

        // The navbar is refreshed even when the slot was invalid.
        var nav = UnityEngine.Object.FindObjectOfType<NavbarController>();
        if (nav)
            nav.UpdateBackendControlledData();
    }

    /// <summary>
    /// True if any unclaimed offer costs 0, or the bonus item is complete (progress at or above its
    /// total) and unclaimed.
    /// </summary>
    public bool GetPendingFreeItems()
    {
        foreach (BlackMarketOffer bmo in _blackMarketData.Offers)
        {
            if ((bmo.Cost == 0) && (!bmo.Claimed))
            {
                return true;
            }
        }

        if (!_blackMarketData.BonusItem.Claimed && (_blackMarketData.BonusItem.ProgressCurrent >= _blackMarketData.BonusItem.ProgressTotal))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies a stored bonus-item update with no slot check, then notifies listeners.
    /// </summary>
    private void OnBlackMarketUpdated(BMClaimBonusUpdate bmBonusUpdate)
    {
        if (bmBonusUpdate == null)
        {
            return;
        }

        this.bmBonusUpdate = null;

        Logger.InfoFormat("Black Market bonus item update received.");

        BlackMarketData.BonusItem = bmBonusUpdate.BonusItem;

        if (bmBonusItemUpdateEvent != null)
            bmBonusItemUpdateEvent(this, new BMClaimBonusEventArgs {update = bmBonusUpdate});
    }

    public void BlackMarketOnLogin(ServerDataManager.ServerResponseDel del = null)
    {
        MonoSingletonAuto<ProfileManager>.Instance.BlackMarketLogin(del);
    }

    /// <summary>
    /// Only starts the fetch and clears the flag; this method applies no data itself.
    /// </summary>
    public void LoadBlackMarket()
    {
        if (loadingBlackMarket)
        {
            return;
        }

        loadingBlackMarket = true;
        MonoSingletonAuto<ProfileManager>.Instance.RequestBlackMarketItems(delegate (bool error)
        {
            loadingBlackMarket = false;

            if (error)
                Logger.Warn("Failed to fetch the black market data");
        });
    }

    public void ShowBlackMarketInfo()
    {
        PopupManager.LaunchPopup(BlackMarketInfoPopup.Create());
    }

    public void RefreshBlackMarket()
    {
        if (loadingBlackMarket)
        {
            return;
        }

        loadingBlackMarket = true;
        MonoSingletonAuto<ProfileManager>.Instance.RequestRefreshBlackMarketItems(delegate (bool error)
        {
            loadingBlackMarket = false;

            if (error)
                Logger.Warn("Failed to refresh the black market data");
            else
                OnMarketRefreshed(BlackMarketData);
        });
    }

    /// <summary>
    /// Shares purchaseInProgress with ClaimBonusItem, so a buy during a claim is ignored.
    /// </summary>
    public void BuyItem(int slotId)
    {
        if (purchaseInProgress)
        {
            return;
        }

        purchaseInProgress = true;
        MonoSingletonAuto<ProfileManager>.Instance.RequestPurchaseBlackMarketItem(slotId, delegate (bool error)
        {
            purchaseInProgress = false;

            if (error)
                Logger.WarnFormat("Failed to buy the black item: slot {0}", slotId);
            else
                OnBlackMarketUpdated(bmUpdate);
        });
    }

    public void ClaimBonusItem(Action bonusItemClaimed)
    {
        if (purchaseInProgress)
        {
            return;
        }

        purchaseInProgress = true;
        MonoSingletonAuto<ProfileManager>.Instance.ClaimBonusMarketItem(delegate (bool error)
        {
            purchaseInProgress = false;

            if (error)
                Logger.WarnFormat("Failed to claim the black market bonus item: slot {0}");
            else
            {
                // The bonus state is applied before bonusItemClaimed runs, so the callback sees
                // the claimed item.
                OnBlackMarketUpdated(bmBonusUpdate);
                bonusItemClaimed();
            }
        });
    }

    /// <summary>
    /// Asks the server to reset the market, then reloads the items if that succeeds.
    /// </summary>
    public void DebugResetMarket()
    {
        var msg = new CardMessageEmpty();
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("debugResetBM", msg, delegate (bool error)
		{
            if (!error)
                LoadBlackMarket();
        }, null);
    }

    /// <summary>
    /// Asks the server to change the last reset time, then reloads the profile so
    /// LastNaturalBMReset picks it up.
    /// </summary>
    public void DebugLastNaturalBMReset()
    {
        var msg = new CardMessageEmpty();
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("debugBMresetTime", msg, delegate (bool error)
        {
            if (!error)
                MonoSingletonAuto<ProfileManager>.Instance.RequestProfile(null);
        }, null);
    }
}
