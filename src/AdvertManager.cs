/*
 * Gates, shows and reports rewarded adverts. Three static tables map each advert type to a server
 * string, a profile card id and a placement id. CanTakeAction reloads the player's token cards and
 * checks cooldown, daily allowance and server verification before asking the provider whether the
 * placement is ready. ShowAdvert passes the caller's handler to the provider. The Report methods
 * queue an "Advert" server message. Instance lazily builds one manager, whose constructor creates
 * the provider and loads the tokens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using Random = UnityEngine.Random;

public partial class AdvertManager : MonoBehaviour
{
    private static readonly ILog Logger = LogManager.GetLogger(typeof(AdvertManager));

    /// <summary>
    /// Server string sent in "Advert" messages; a type with no entry is logged as an error and
    /// reported with an empty string.
    /// </summary>
    static Dictionary<AdvertType, string> adTypes = new Dictionary<AdvertType, string>()
    {
        {AdvertType.FreeGold, "Gold"},
        {AdvertType.TimeOffChest, "ChestTime"},
        {AdvertType.FreeChest, "FreeChest"}
    };

    /// <summary>
    /// Card ids looked up in the profile's friendly cards; the first card found for an id becomes
    /// that advert type's token.
    /// </summary>
    static Dictionary<AdvertType, string> adTokenFID = new Dictionary<AdvertType, string>()
    {
        {AdvertType.FreeGold, "commodityTokenGold"},
        {AdvertType.TimeOffChest, "commodityTokenReduceChestTime"},
        {AdvertType.FreeChest, "commodityTokenFreeChest"}
    };

    /// <summary>
    /// Placement ids handed to the provider; a type without an entry yields null, which the
    /// provider treats as its default placement.
    /// </summary>
    static Dictionary<AdvertType, string> adPlacementID = new Dictionary<AdvertType, string>()
    {
        {AdvertType.FreeGold, "rewardedVideo"},
        {AdvertType.TimeOffChest, "fastUnlockChest"},
        {AdvertType.FreeChest, "bonusFreeChest"}
    };

    static AdvertManager m_inst;
    IAdvertProvider AdProvider;
    /// <summary>
    /// Rebuilt by LoadData; an advert type with no token card skips every limit check in
    /// CanTakeAction and goes straight to the provider readiness check.
    /// </summary>
    Dictionary<AdvertType, MetaCard> userAdTokens = new Dictionary<AdvertType, MetaCard>();

    public AdvertManager()
    {
        // Running Init here means the first Instance access creates the provider and loads tokens
        // in one step.
        Init();
    }

    public static AdvertManager Instance
    {
        get { return m_inst ?? (m_inst = new AdvertManager()); }
    }

    public void Init()
    {
        AdProvider = new UnityAdvertProvider();
        AdProvider.Init();

        LoadData();
    }

    void LoadData()
    {
        // Cleared first so tokens removed from the profile since the last load do not linger, and
        // so Add never meets a key left from a previous load.
        userAdTokens.Clear();
        foreach (var kvp in adTokenFID)
        {
            var friendlyCard = MonoSingletonAuto<ProfileManager>.Instance.GetFriendlyCards(kvp.Value).FirstOrDefault();
            if (friendlyCard != null)
            {
                userAdTokens.Add(kvp.Key, friendlyCard);
            }
        }
    }

    public bool CanTakeAction(AdvertType actionType)
    {
        // Reloaded on every call so the checks below see the profile's current token state.
        LoadData();

        if (userAdTokens.ContainsKey(actionType))
        {
            var actionToken = userAdTokens[actionType];

            // A token whose second timestamp is still in the future is in cooldown, so the action
            // is refused.
            if (actionToken.TimeStamps[1].IsInTheFuture())
            {
                return false;
            }

            // Daily allowance: if that timestamp falls on today's server date and GenericInt is
            // below 1, nothing is left today. A timestamp from earlier today with GenericInt 0
            // refuses, while a timestamp from yesterday passes whatever GenericInt holds.
            if (actionToken.TimeStamps[1].Time().Date ==
                MonoSingletonAuto<ProfileManager>.Instance.GetServerTime().Date && actionToken.GenericInt < 1)
            {
                return false;
            }

            //Verification check
            if (MetaConstsManager.metaConsts.adEnableServerVerification && actionToken.ValueStore < 1f)
                return false;
        }

        string placementId = null;
        if (adPlacementID.ContainsKey(actionType))
        {
            placementId = adPlacementID[actionType];
        }

        // The request is counted before the readiness check, so refused-because-not-ready calls
        // still count; Analytics.StartSession must already have run, because it creates the
        // counters.
        MonoSingletonAuto<Analytics>.Instance.RecordAdRequest(AdProvider.ProviderId);
        if (!AdProvider.CanShowAdd(placementId))
            return false;


        return true;
    }

    public string GetChestRewardView()
    {
        return MetaConstsManager.metaConsts.adFreeChestType;
    }

    public string GetGoldReward()
    {
        return "1000";
    }

    public void ShowAdvert(AdvertType Placement, PostAdvertHandler del = null)
    {
        string placementId = null;
        if (adPlacementID.ContainsKey(Placement))
        {
            placementId = adPlacementID[Placement];
        }

        MonoSingletonAuto<Analytics>.Instance.RecordAdStart(AdProvider.ProviderId);
        AdProvider.ShowAdvert(placementId, del);
    }

    string GetServerStringForAdType(AdvertType type)
    {
        if (adTypes.ContainsKey(type))
        {
            return adTypes[type];
        }

        Logger.ErrorFormat("AdverManager: Error processing ad of type {0}, missing server string.", type);
        return string.Empty;
    }

    public void ReportGenericAdComplete(AdvertType context, ServerDataManager.ServerResponseDel del = null)
    {
        string adType = GetServerStringForAdType(context);

        // The handler runs when the server answers the queued message.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Advert", new CardMessageMulti(adType), del, null);
    }

    public void ReportQuickChestAdComplete(MetaID chestId, AdvertType context = AdvertType.TimeOffChest,
        ServerDataManager.ServerResponseDel del = null)
    {
        string adType = GetServerStringForAdType(context);

        // The chest id travels with the message so the server knows which chest to speed up.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage("Advert", new CardMessageMulti(adType, new MetaID[] { chestId }), del,
            null);
    }

    public void HandleTooManyAdsClaimed()
    {
        GenericPopup popup = GenericPopup.LaunchOneButtonPopup(LocalisationManager.Instance.LookupString("adverts.claim.error.title"),
                                    LocalisationManager.Instance.LookupString("adverts.claim.error.body"), "Ok");
        PopupManager.LaunchPopup(popup);

        // After the refusal popup, the server nonce is rolled back and the pending server error
        // cleared.
        MonoSingletonAuto<ServerDataManager>.Instance.RollBackNonce();
        MonoSingletonAuto<ServerDataManager>.Instance.ClearServerError();
    }
}
