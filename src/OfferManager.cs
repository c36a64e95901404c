/*
 * Holds the offer catalogue loaded from a server JSON file and decides which live offer, if any,
 * should be shown. Offers are found by friendly ID or IAP product ID. Whether an offer can be
 * shown depends on its criteria expression, which ProfileManager evaluates, and on first-seen
 * timestamps and viewed flags kept in PlayerPrefs. ActiveOffer picks the first eligible live
 * offer, while ActiveOfferRoundRobin tests one offer per call with an enumerator that is kept
 * between calls until OnReturnToMainMenu discards it. Lookups read offerData, so the LoadData
 * callback must have run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class OfferManager : MonoSingletonAuto<OfferManager>
{
    [Serializable]
    public class OfferData
    {
        public string friendlyID;
        public string[] criteria;
        public string questID;
        public string iapID;
        public string contentID;
        public int duration;
        public int gems;
        public int gemsPrevious;
        public string[] offerItems;
        public string[] offerItemsDisplay;

        public bool oldSystemProxy;
        public bool gemStoreProxy;

        private string resolvedCriteria = string.Empty;

        /// <summary>
        /// Joins the criteria fragments into one expression string and caches it. An offer with no
        /// fragments yields an empty string, so its expression is rebuilt, to the same empty
        /// result, on every call.
        /// </summary>
        public string Criteria()
        {
            if (resolvedCriteria == string.Empty)
            {
                foreach (var crit in criteria)
                    resolvedCriteria += crit;
            }
            return resolvedCriteria;
        }

        /// <summary>
        /// Builds the PlayerPrefs key for this offer; for example, prefix "ofs_3_FTS" and friendly
        /// ID "starter" give "ofs_3_FTS_starter".
        /// </summary>
        public string StorageKey(string prefix)
        {
            return prefix + "_" + friendlyID;
        }
    }

    public class ListOfferData
    {
        public List<OfferData> data;
    }

    private List<OfferData> offerData;
    private Dictionary<string, int> iapGemsMap;
    private Dictionary<string, int> iapGemsPreviousMap;

    public void LoadData()
    {
        // The request completes asynchronously, so offerData stays unset until this callback runs,
        // and the callback replaces the whole list.
        MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile2("OfferData.JSON", jsonData =>
        {
            offerData = EPSJson.ToObject<List<OfferData>, ListOfferData>(jsonData, EPSJson.JsonLib.UnityJson);
        });
    }

    public int EnumerateData()
    {
        return 1;
    }

    public string[] AllOfferIDs()
    {
        return offerData.Select(x => x.friendlyID).ToArray();
    }

    public string[] GetIAPIDs()
    {
        // Offers without an IAP ID are skipped, and an IAP ID shared by several offers appears
        // once.
        return offerData.Where(x => !string.IsNullOrEmpty(x.iapID)).Select(x => x.iapID).Distinct().ToArray();
    }

    public string[] GetGemStoreOfferIDs()
    {
        return offerData.Where(x => x.gemStoreProxy).Select(x => x.friendlyID).ToArray();
    }

    public string[] GetGemStoreIAPIDs()
    {
        return offerData.Where(x => x.gemStoreProxy).Select(x => x.iapID).Distinct().ToArray();
    }

    public OfferData GetOffer(string fid)
    {
        foreach (var data in offerData)
        {
            if (data.friendlyID == fid)
                return data;
        }
        return null;
    }

    public OfferData GetOfferByIAP(string id)
    {
        foreach (var data in offerData)
        {
            if (data.iapID == id)
                return data;
        }
        return null;
    }

    public string GetOfferContent(string offerID)
    {
        var data = GetOffer(offerID);
        if (data == null)
            return string.Empty;
        return data.contentID;
    }

    public string OfferIAP(string offerID)
    {
        var data = GetOffer(offerID);
        if (data == null)
            return string.Empty;
        return data.iapID;
    }

    /// <summary>
    /// Returns 0 when the offer is unknown, has no IAP ID, or IAPManager lists no matching product;
    /// otherwise the gem count comes from the cached offer data through ResolveIAPGems.
    /// </summary>
    public int OfferGems(string offerID)
    {
        var iapID = OfferIAP(offerID);
        if (iapID == string.Empty)
            return 0;

        var item = MonoSingletonAuto<IAPManager>.Instance.IapItems.Find(x => x.ProductId == iapID);
        if (item == null)
            return 0;

        return ResolveIAPGems(item.ProductId);
    }

    public string[] OfferItemsDisplay(string offerID)
    {
        var data = GetOffer(offerID);
        if (data == null)
            return new string[] { };

        return data.offerItemsDisplay;
    }

    public int ResolveIAPGems(string iapID)
    {
        // Both maps are filled together on first use and then reused. When two offers share an IAP
        // ID, the later one in the list sets the value.
        if (iapGemsMap == null)
        {
            iapGemsMap = new Dictionary<string, int>();
            iapGemsPreviousMap = new Dictionary<string, int>();
            foreach (var data in offerData)
            {
                if (string.IsNullOrEmpty(data.iapID))
                    continue;
                var key = data.iapID;
                var value = data.gems;
                var valuePrevious = data.gemsPrevious;
                iapGemsMap[key] = value;
                iapGemsPreviousMap[key] = valuePrevious;
            }
        }

        // An unknown product ID gives -1, which callers can tell apart from a real count of 0.
        return iapGemsMap.ContainsKey(iapID) ? iapGemsMap[iapID] : -1;
    }

    public int ResolveIAPGemsPrevious(string iapID)
    {
        // Calling ResolveIAPGems builds both maps, so this map is filled afterwards.
        if (iapGemsPreviousMap == null)
            ResolveIAPGems(iapID);

        return iapGemsPreviousMap.ContainsKey(iapID) ? iapGemsPreviousMap[iapID] : -1;
    }

    /// <summary>
    /// For selecting the live offers set. We recreate a new iterator in this manager each time the
    /// MainMenu is shown
    /// </summary>
    public void OnReturnToMainMenu()
    {
        // Turns criteria logging back on and drops the round-robin enumerator, so the next
        // ActiveOfferRoundRobin call starts again at the first live offer.
        offerDebugLog = true;
        offerEnumerator = null;
        UnityEngine.Debug.LogError("----------------");
    }

    private string debugActiveOffer = string.Empty;
    private string enumeratedOffer = string.Empty;
    private bool offerDebugLog = true;

    public string DebugActiveOffer()
    {
        return debugActiveOffer;
    }

    public void SetDebugActiveOffer(string id)
    {
        debugActiveOffer = id;
    }

    public string ActiveOffer()
    {
        // A debug override takes priority over the feature flag and over every offer's criteria.
        if (DebugActiveOffer() != string.Empty)
            return DebugActiveOffer();

        if (!MetaConstsManager.metaConsts.enableNewOfferSystem)
            return string.Empty;

        return ActiveOffer(MetaConstsManager.metaConsts.liveOffers);
    }

    private string ActiveOffer(List<string> availableOffers)
    {
        // Offers are tested in liveOffers order. IDs missing from the catalogue are skipped, and
        // the first offer whose trigger passes is returned.
        foreach (var offer in availableOffers)
        {
            var offerData = GetOffer(offer);
            if (offerData == null)
                continue;
            if (EvaluateOfferTrigger(offerData))
                return offerData.friendlyID;
        }
        return string.Empty;
    }

    public string ActiveOfferRoundRobin()
    {
        if (DebugActiveOffer() != string.Empty)
            return DebugActiveOffer();

        if (!MetaConstsManager.metaConsts.enableNewOfferSystem)
            return string.Empty;

        return ActiveOfferRoundRobin(MetaConstsManager.metaConsts.liveOffers);
    }

    private IEnumerator<string> offerEnumerator = null;

    /// <summary>
    /// Tests one offer per call. With liveOffers A, B, C, the first call tests A; if A fails, the
    /// enumerator moves on to B and the remembered offer (empty at first) is returned. When an
    /// offer passes, it is remembered and returned, and the enumerator is discarded so the next
    /// call starts again at A. After C fails, MoveNext returns false and the enumerator is
    /// discarded too.
    /// </summary>
    private string ActiveOfferRoundRobin(List<string> offers)
    {
        if (offerEnumerator == null)
        {
            offerEnumerator = offers.GetEnumerator();
            offerEnumerator.Reset();
            offerEnumerator.MoveNext();
        }

        var offerToTestIs = offerEnumerator.Current;
        var offerData = GetOffer(offerToTestIs);
        // triggerFailed is true only when the offer exists and EvaluateOfferTrigger returns true.
        var triggerFailed = offerData != null && EvaluateOfferTrigger(offerData);

        // A remembered offer that no longer passes is forgotten when its turn comes round again.
        if (enumeratedOffer == offerToTestIs && triggerFailed == false)
            enumeratedOffer = string.Empty;

        if (triggerFailed)
            enumeratedOffer = offerToTestIs;

        if (!offerEnumerator.MoveNext() || triggerFailed)
        {
            offerEnumerator = null;
            // Logging stays off from here until OnReturnToMainMenu turns it on, so criteria are
            // logged only until the first pass completes or an offer passes.
            offerDebugLog = false;
        }

        return enumeratedOffer;
    }

    private bool EvaluateOfferTrigger(OfferData offerData)
    {
        // The criteria expression must pass first. After that, an offer is shown only if it has
        // never been seen or is still inside its display period, so once the period ends it stays
        // hidden.
        var criteria = offerData.Criteria();
        var seen = OfferHasBeenSeen(offerData);
        var inDisplayPeriod = OfferInDisplayPeriod(offerData);
        if (!MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(criteria, offerDebugLog, offerData.friendlyID + " " + !seen + " " + inDisplayPeriod))
            return false;
        if (!seen)
            return true;
        if (inDisplayPeriod)
            return true;
        return false;
    }

    private static readonly string keyBaseVersion = "3";
    private static readonly string offerKeyPrefix = "ofs_";

    /// <summary>
    /// The first-seen key stores server-time ticks, and the viewed key stores a boolean.
    /// </summary>
    private static readonly string firstTimeSeenKeyBase = offerKeyPrefix + keyBaseVersion + "_FTS";

    public bool OfferHasBeenSeen(OfferData offerData)
    {
        var key = offerData.StorageKey(firstTimeSeenKeyBase);
        if (!PlayerPrefsHelper.ContainsKey(key))
            return false;
        return true;
    }

    private static readonly string viewedKeyBase = offerKeyPrefix + keyBaseVersion + "_OBV";

    public bool OfferHasBeenViewed(OfferData offerData)
    {
        var key = offerData.StorageKey(viewedKeyBase);
        if (!PlayerPrefsHelper.ContainsKey(key))
            return false;
        return true;
    }

    /// <summary>
    /// Reads the ticks written by OnOfferSeen and compares the span from ServerTime.SpanFromServer
    /// with duration in minutes; for example, duration 60 and a 45-minute span give true. A missing
    /// or unparsable value gives false.
    /// </summary>
    public bool OfferInDisplayPeriod(OfferData offerData)
    {
        var key = offerData.StorageKey(firstTimeSeenKeyBase);
        if (!PlayerPrefsHelper.ContainsKey(key))
            return false;
        var timeString = PlayerPrefsHelper.ReadString(key, string.Empty);
        long serverTimeAtFirstSeen = 0;
        if (!long.TryParse(timeString, out serverTimeAtFirstSeen))
            return false;
        var utcTimeFirstSeen = new DateTime(serverTimeAtFirstSeen);
        ServerTime serverTimeSeen = new ServerTime(utcTimeFirstSeen);

        var span = serverTimeSeen.SpanFromServer();
        if (span.TotalMinutes < offerData.duration)
            return true;

        return false;
    }

    public int OfferTimeRemaining(string offerID)
    {
        var data = GetOffer(offerID);
        // Returns 0 when the offer is outside its display period, which includes an offer that has
        // never been seen.
        if (!OfferInDisplayPeriod(data))
            return 0;

        var key = data.StorageKey(firstTimeSeenKeyBase);
        var timeString = PlayerPrefsHelper.ReadString(key, string.Empty);
        long serverTimeAtFirstSeen = 0;
        if (!long.TryParse(timeString, out serverTimeAtFirstSeen))
            return 0;
        var utcTimeFirstSeen = new DateTime(serverTimeAtFirstSeen);
        ServerTime serverTimeSeen = new ServerTime(utcTimeFirstSeen);
        // Duration is in minutes, so 60 becomes 3600 seconds; with 1000 seconds elapsed, 2600 is
        // returned.
        var totalDurationInSeconds = data.duration * 60;
        var elapsedTimeSinceSeen = (int)serverTimeSeen.SpanFromServer().TotalSeconds;
        return totalDurationInSeconds - elapsedTimeSinceSeen;
    }

    public void OnOfferSeen(string offerID)
    {
        var data = GetOffer(offerID);
        var key = data.StorageKey(firstTimeSeenKeyBase);
        // Only the first sighting is stored, so later calls never restart the display period.
        if (PlayerPrefsHelper.ContainsKey(key))
            return;
        var serverTime = MonoSingletonAuto<ProfileManager>.Instance.GetServerTime().Ticks.ToString();
        PlayerPrefsHelper.WriteString(key, serverTime);
    }

    public void OnOfferViewed(string offerID)
    {
        var data = GetOffer(offerID);
        var key = data.StorageKey(viewedKeyBase);
        if (PlayerPrefsHelper.ContainsKey(key))
            return;
        PlayerPrefsHelper.WriteBool(key, true);
    }

    /// <summary>
    /// The ProxyOffer is the GemStore offer id. If there is no hability for display offers
    /// no interstitial can be displayed, so we want to check if the criteria of the proxy offer is evaluated
    /// </summary>
    /// <param name="proxyOfferID"></param>
    /// <returns></returns>
    public bool CanShowInterstitials(string proxyOfferID)
    {
        // Interstitials need the global switch and a passing criteria expression on the proxy
        // offer, which is evaluated without logging.
        if (!MetaConstsManager.metaConsts.enableInterstitials)
            return false;

        var data = GetOffer(proxyOfferID);
        var criteria = data.criteria;
        var result = MonoSingletonAuto<ProfileManager>.Instance.EvaluateExpressionBool(criteria, false);
        return result;
    }

    public Dictionary<string, int> BuildExpressionParameterMap()
    {
        var map = new Dictionary<string, int>(offerData.Count * 4);
        foreach (var o in offerData)
        {
            var seen = OfferHasBeenSeen(o);
            var viewed = OfferHasBeenViewed(o);
            var inDisplayPeriod = OfferInDisplayPeriod(o);
            // An offer counts as expired once it has been seen and its display period is over; an
            // offer that was never seen is not expired.
            var expired = seen && !inDisplayPeriod;
            var seenValue = seen ? 1 : 0;
            var viewedValue = viewed ? 1 : 0;
            var periodValue = inDisplayPeriod ? 1 : 0;
            var expiredValue = expired ? 1 : 0;
            // Each offer adds three keys, for example offerSeen_starter, offerViewed_starter and
            // offerExpired_starter, each holding 0 or 1.
            map["offerSeen_" + o.friendlyID] = seenValue;
            map["offerViewed_" + o.friendlyID] = viewedValue;
            map["offerExpired_" + o.friendlyID] = expiredValue;
        }
        return map;
    }
}
