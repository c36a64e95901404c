/*
 * Caches the player's state from the backend's replies and sends the player's requests. Every
 * Request method, and the few others that send, builds a CardMessageMulti and hands it to
 * ServerDataManager through Send. OnCreate registers one handler per named reply line, and each
 * Apply method replaces the cached state for its line: the profile, the cards sorted by kind, the
 * new cards, rewards, messages, the transfer code, the clan and the leaderboards. Reads such as
 * Gold, Cards or GetCartelInfo only look at that cache, so their values change only when a reply
 * line is applied. The criteria evaluator reads the same cache, through ExpressionValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using LitJson;
using log4net;
using UnityEngine;

//==================================================================================
// The player's state as the backend last sent it (the profile, its cards and currencies, the backend's clock),
// and the typed requests: each sends its command through ServerDataManager; the reply's "Profile" line replaces
// the cached profile, "NewCards" names the cards the command gave and "Rewards" what it paid out.
//==================================================================================
public class ProfileManager : MonoSingletonAuto<ProfileManager>
{
    /// <summary>
    /// One logger shared by every ProfileManager; the criteria warnings and traces go through it.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(ProfileManager));

    //==================================================================================
    public enum ProfilePermutationEnum
    {
        NoAuthAccountProfNotLinked,
        NoAuthAccountProfLinked,
        AuthAccountLinkedProfNotLinked,
        AuthAccountLinkedProfLinked
    }

    //==================================================================================
    // What the last chest, gacha or reward gave, as friendly ids ("commodityGold:120", "creepGoblinSwarm_0"...).
    public class RawRewards
    {
        public string[] FriendlyIDs = new string[0];
    }

    //==================================================================================
    // blank until the first login
    private Profile profile = new Profile();
    private string uid;
    private MetaID analID;
    private string adminID;
    private string inviteID;
    private TimeSpan serverClockOffset = TimeSpan.Zero;

    // every card of the profile, and the same cards by kind ("commodity", "chest", "creep"...)
    public List<MetaCard> cards = new List<MetaCard>();
    /// <summary>
    /// Rebuilt on each profile line and changed in place by SetCardOrder. The lists here are in
    /// deck order, while the cards field keeps the order of the reply.
    /// </summary>
    private Dictionary<string, List<MetaCard>> cardsByType = new Dictionary<string, List<MetaCard>>(StringComparer.Ordinal);
    /// <summary>
    /// The device key for a card kind is this prefix plus the kind, for example CardOrder_creep.
    /// SetCardOrder writes it and ApplyProfile reads it.
    /// </summary>
    private const string CardOrderKey = "CardOrder_";

    /// <summary>
    /// Holds the cards named by the last NewCards line. ApplyProfile swaps each one for the held
    /// card with the same internal id, so entries stay up to date until the next NewCards line.
    /// </summary>
    private List<MetaCard> newCards = new List<MetaCard>();
    private List<MetaMessage> messages = new List<MetaMessage>();

    /// <summary>
    /// Null before any Rewards line and after a Rewards line that came as null.
    /// </summary>
    public RawRewards VeryRawRewards { get; private set; }

    // The code that moves this profile to another device (RequestGenerateCode), while it is valid.
    public MetaTransferCode TransferCode { get; private set; }

    //==================================================================================
    public override void OnCreate()
    {
        // Each handler runs when a reply line with that name arrives. Lines that no handler is
        // registered for are not read by this class.
        var server = MonoSingletonAuto<ServerDataManager>.Instance;
        server.RegisterResponseHandler("Profile", ApplyProfile);
        server.RegisterResponseHandler("ServerTime", ApplyServerTime);
        server.RegisterResponseHandler("NewCards", ApplyNewCards);
        server.RegisterResponseHandler("Rewards", ApplyRewards);
        server.RegisterResponseHandler("Messages", ApplyMessages);
        // Deserialised by round-tripping through JSON text, as the other handlers do, and passed
        // straight to the notifications manager without being cached here.
        server.RegisterResponseHandler("IngameNotifications", line => MonoSingletonAuto<IngameNotificationsManager>.Instance.ReceiveIngameNotifications(JsonMapper.ToObject<ResponseIngameNotifications>(line.ToJson())));
        server.RegisterResponseHandler("TransferCode", ApplyTransferCode);
        server.RegisterResponseHandler("CartelData", ApplyCartelData);
        server.RegisterResponseHandler("CartelMembers", ApplyCartelMembers);
        server.RegisterResponseHandler("CartelMember", ApplyCartelMember);
        server.RegisterResponseHandler("LBGlobal", ApplyGlobalLeaderboard);
        server.RegisterResponseHandler("LBClans", ApplyClanLeaderboard);
        server.RegisterResponseHandler("LBPersonal", ApplyPersonalLeaderboard);
        server.RegisterResponseHandler("CartelOverviews", ApplyCartelOverviews);
        server.RegisterResponseHandler("ProfilePeek", ApplyProfilePeek);
        // Black market lines are stored on BlackMarketManager, not on this class.
        server.RegisterResponseHandler("BlackMarket", line => BlackMarketManager.Instance.BlackMarketData = JsonMapper.ToObject<BlackMarketData>(line.ToJson()));
        server.RegisterResponseHandler("BlackMarketUpdate", line => BlackMarketManager.Instance.SetItemUpdate(JsonMapper.ToObject<BlackMarketUpdate>(line.ToJson())));
        server.RegisterResponseHandler("Quests", line => MonoSingletonAuto<QuestManager>.Instance.updateQuests(line));
        server.RegisterResponseHandler("BlackMarketBonus", line => BlackMarketManager.Instance.SetBonusItemUpdate(JsonMapper.ToObject<BMClaimBonusUpdate>(line.ToJson())));
    }

    //==================================================================================
    // Login and the profile
    //==================================================================================
    public void RequestLogin(ServerDataManager.ServerResponseDel del = null)
    {
        // the backend finds the player by the stored uid, else by this device, else makes a new player
        Send(ServerDataManager.LoginCommand, new CardMessageMulti(new string[] { GetClientVersion(), SystemInfo.deviceUniqueIdentifier }), del,
            delegate(JsonData line)
            {
                // The reply's strings carry flags for the login. The first string is "new" for a
                // new player, and the second is "terms" when the player has terms to confirm.
                var response = JsonMapper.ToObject<CardMessageResponse>(line.ToJson());
                // Length checks keep a short or empty Strs array from throwing. With no strings
                // the player counts as returning and no terms popup opens.
                bool newPlayer = response.Strs.Length > 0 && response.Strs[0] == "new";
                Debug.Log("[Profile] logged in as " + uid + (newPlayer ? " (a new player)" : " (a returning player)"));
                LogProfile();
                // Only the exact string "terms" in the second slot starts the terms flow.
                if (response.Strs.Length > 1 && response.Strs[1] == "terms")
                {
                    StartCoroutine(ConfirmTerms(newPlayer));
                }
            });
    }

    // The terms the backend asks this player to confirm: their popup, once the frontend is up, stays until confirmed.
    private IEnumerator ConfirmTerms(bool newPlayer)
    {
        // Checks once per frame. The popup is only launched when the active scene is named
        // "Frontend" and a PopupManager already exists, found with FindObjectOfType rather than
        // through an Instance accessor.
        while (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Frontend" || FindObjectOfType<PopupManager>() == null)
        {
            yield return null;
        }
        // The popup has to be initialised with newPlayer before it is handed to PopupManager.
        GDPRPopupController popup = GDPRPopupController.Launch();
        popup.initialise(newPlayer);
        // Passes false so that the popup is not queued behind an open popup; it opens on top of it
        // and the covered one comes back later.
        PopupManager.LaunchPopup(popup, false);
    }

    public void RequestProfile(ServerDataManager.ServerResponseDel del = null)
    {
        // The new profile reaches this class through the reply's "Profile" line, handled by
        // ApplyProfile, not through del.
        Send("getProfile", new CardMessageMulti(), del);
    }

    public void FetchDecks(bool force = true)
    {
        // Asks for the whole profile again, since the card lists are rebuilt from the profile
        // line.
        RequestProfile(null);
    }

    public bool SafeToRequest()
    {
        // Reports the server connection's login state, not whether a profile has been applied.
        return MonoSingletonAuto<ServerDataManager>.Instance.IsLoggedIn();
    }

    public Profile GetProfile()
    {
        return profile;
    }

    public string GetUID()
    {
        return uid;
    }

    public MetaID GetAnalID()
    {
        return analID;
    }

    public string AdminID()
    {
        return adminID;
    }

    public string InviteID()
    {
        return inviteID;
    }

    public string GetName()
    {
        // Returns empty rather than null, so callers can use the result directly as text.
        return profile == null || profile.Name == null ? string.Empty : profile.Name.text;
    }

    public string GetAvatarName()
    {
        return profile == null || profile.AvatarName == null ? string.Empty : profile.AvatarName.text;
    }

    public int LoginCount()
    {
        return profile == null ? 0 : profile.LoginCount;
    }

    // The player's fixed draw in [0,1) for samples and A/B tests.
    public float Random()
    {
        // Returns 0 when there is no profile.
        return profile == null ? 0f : profile.Random;
    }

    public string GetClientVersion()
    {
        return Application.version;
    }

    public string CreateTweakFileName()
    {
        return "Tweaks.JSON";
    }

    // The sign-in service the profile is linked with ("none": social sign-in reports not signed in).
    public string GetLoginHandlerAuthProvider()
    {
        // Always returns "none".
        return "none";
    }

    public ProfilePermutationEnum GetProfilePermutationEnum()
    {
        // Always returns the same value, whatever the profile holds.
        return ProfilePermutationEnum.NoAuthAccountProfNotLinked;
    }

    // The backend's clock now (UTC).
    public DateTime GetServerTime()
    {
        // Local UTC shifted by the offset taken from the last ServerTime line. Before any such
        // line the offset is zero and this is simply the device clock.
        return DateTime.UtcNow + serverClockOffset;
    }

    // The inbox messages of a group, as the last postbox reply gave them.
    public IEnumerable<MetaMessage> GetMessages(MetaMessage.InBoxGroup group)
    {
        // Compares the message's InboxGroup as an int against the enum's number, and builds a new
        // list on each call.
        return messages.Where(m => m.InboxGroup == (int)group).ToList();
    }

    //==================================================================================
    // Currencies and cards
    //==================================================================================
    public long Commodity(string friendlyID)
    {
        // Several commodity cards can share a friendly id, so their values add up. For example,
        // two commodityGold cards worth 100 and 20 give 120, and an id with no cards gives 0.
        long total = 0;
        foreach (var card in Cards("commodity"))
        {
            if (card.FID == friendlyID)
            {
                total += card.Value;
            }
        }
        return total;
    }

    public long Gold()
    {
        return Commodity("commodityGold");
    }

    public long Gems()
    {
        return Commodity("commodityGem");
    }

    /// <summary>The player's gold and gems, as the top bar shows them.</summary>
    public CurrencyStats FetchCurrencyStats()
    {
        return new CurrencyStats { Gold = Gold(), Gems = Gems() };
    }

    public long BattleChips()
    {
        return Commodity("commodityBattleChip");
    }

    public long VIP()
    {
        return Commodity("commodityVIP");
    }

    // Trophies over all arenas: the sum of the trophy cards.
    public long Trophies()
    {
        // Sums the Value of every "trophy" card. With no trophy cards the result is 0.
        return Cards("trophy").Sum(c => c.Value);
    }

    public MetaCard[] Cards(string cardType)
    {
        List<MetaCard> list;
        // Returns a fresh array, so callers can't reorder or change the cached list. An unknown
        // kind gives an empty array, not null.
        return cardsByType.TryGetValue(cardType, out list) ? list.ToArray() : new MetaCard[0];
    }

    public List<MetaCard> GetCards(string cardType)
    {
        // A second copy on top of Cards, so the list a caller gets can be changed freely.
        return new List<MetaCard>(Cards(cardType));
    }

    public List<MetaCard> NewCards
    {
        // This is the live list, not a copy. Changing it changes what the next ApplyProfile
        // remaps.
        get { return newCards; }
    }

    public MetaCard FindCard(MetaID internalID)
    {
        // The null test is done by reference, so a null id returns null before any id comparison
        // in the lambda runs.
        if (ReferenceEquals(internalID, null))
        {
            return null;
        }
        // Searches every kind of card; the first match in reply order wins.
        return cards.FirstOrDefault(c => c.IID == internalID);
    }

    // A held card by its friendly id (the first held).
    public MetaCard FindCard(string friendlyID)
    {
        return cards.FirstOrDefault(c => c.FID == friendlyID);
    }

    public MetaCard Card(string cardType, MetaID internalID)
    {
        return Cards(cardType).FirstOrDefault(c => c.IID == internalID);
    }

    public MetaCard CardByFriendlyID(string cardType, string friendlyID)
    {
        return Cards(cardType).FirstOrDefault(c => c.FID == friendlyID);
    }

    // The card of the same kind whose friendly id differs at most in its level ("creepGoblinSwarm_0" and "_2").
    public MetaCard CardLikeFriendlyID(string cardType, string friendlyID)
    {
        // Drops everything from the last underscore on. "creepGoblinSwarm_2" becomes
        // "creepGoblinSwarm", which also matches a held "creepGoblinSwarm_0".
        string baseID = BaseFriendlyID(friendlyID);
        // An exact friendly-id match always beats a match on the base id. Null comes back when
        // neither is found.
        return Cards(cardType).FirstOrDefault(c => c.FID == friendlyID) ??
               Cards(cardType).FirstOrDefault(c => BaseFriendlyID(c.FID) == baseID);
    }

    public IEnumerable<MetaCard> GetFriendlyCards(string friendlyID)
    {
        return cards.Where(c => c.FID == friendlyID);
    }

    // The order of a kind of card as the deck screen leaves it, the deck's first: kept on this device for the player.
    public void SetCardOrder(string cardType, IEnumerable<MetaCard> ordered)
    {
        cardsByType[cardType] = ordered.ToList();
        // Saves the internal ids, comma-joined, in the new order. The cards field is left alone,
        // so FindCard still searches in reply order.
        PlayerPrefsHelper.WriteString(CardOrderKey + cardType, string.Join(",", cardsByType[cardType].Select(c => c.IID.Value)));
    }

    public MetaCard GetActiveHeroCard()
    {
        // The first hero card in the kind's order, which is the deck order saved by SetCardOrder.
        // Null when the profile holds no hero card.
        return Cards("hero").FirstOrDefault();
    }

    public string GetActiveHeroName()
    {
        var hero = GetActiveHeroCard();
        // Looks up the hero's definition by its friendly id and localises that definition's
        // friendlyName.
        return hero == null ? string.Empty : LocalisationManager.Instance.LookupString(MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition<HeroCardDefinition>(hero.FID).friendlyName);
    }

    private static string BaseFriendlyID(string friendlyID)
    {
        if (friendlyID == null)
        {
            return null;
        }
        // Uses the last underscore, so only the final suffix is cut. An id without an underscore
        // comes back whole.
        int level = friendlyID.LastIndexOf('_');
        return level < 0 ? friendlyID : friendlyID.Substring(0, level);
    }

    //==================================================================================
    // Criteria ("PlayerRank>=3&&commodityGold<100", "offerExpired_offerStarterBundle==0"): numbers, the profile's
    // values by name, commodities and cards by friendly id, offerExpired_<id>; ! * / + - < <= > >= == != && ||, ( ).
    //==================================================================================
    public bool EvaluateExpressionBool(string criteria, bool log, string debugInfo = null)
    {
        // An empty, null or whitespace-only criteria string always evaluates to true.
        if (string.IsNullOrEmpty(criteria) || criteria.Trim().Length == 0)
        {
            return true;
        }

        bool result;
        try
        {
            // Any result other than zero counts as true. For example, "Gold>=100" gives 1 when
            // there are 120 gold and 0 when there are 80.
            result = new CriteriaParser(criteria, ExpressionValue).Evaluate() != 0.0;
        }
        catch (FormatException e)
        {
            // Unreadable criteria count as false and log a warning. Parser errors and bad numbers
            // both surface as FormatException.
            Logger.WarnFormat("Criteria '{0}' could not be read: {1}", criteria, e.Message);
            result = false;
        }

        if (log)
        {
            Logger.InfoFormat("Criteria '{0}' {1} is {2}", criteria, debugInfo ?? string.Empty, result);
        }
        return result;
    }

    public bool EvaluateExpressionBool(string[] criteria, bool log)
    {
        // The parts are joined with no separator, so ["Gold>1", "&&Gems<5"] reads as
        // "Gold>1&&Gems<5". A null array counts as empty, and so as true.
        return EvaluateExpressionBool(criteria == null ? null : string.Concat(criteria), log, null);
    }

    private double ExpressionValue(string name)
    {
        const string offerExpired = "offerExpired_";
        // offerExpired_<id> gives 1 when the profile's ConsumedOffers contains <id>, and 0
        // otherwise. It is checked before every other kind of name.
        if (name.StartsWith(offerExpired, StringComparison.Ordinal))
        {
            string offer = name.Substring(offerExpired.Length);
            return profile != null && profile.ConsumedOffers != null && profile.ConsumedOffers.Contains(offer) ? 1 : 0;
        }

        // These four names are read from the cards, not from profile fields of the same name.
        switch (name)
        {
            case "Gold": return Gold();
            case "Gems": return Gems();
            case "Trophies": return Trophies();
            case "VIP": return VIP();
        }

        if (profile != null)
        {
            // Only public fields of Profile are found by name, case-sensitively; properties are
            // not.
            var field = typeof(Profile).GetField(name);
            object value = field == null ? null : field.GetValue(profile);
            // Profile.ProfileStats is only tried when the Profile field is missing or null. A
            // Profile field with a value shadows a stat of the same name.
            if (value == null && profile.Stats != null)
            {
                var stat = typeof(Profile.ProfileStats).GetField(name);
                value = stat == null ? null : stat.GetValue(profile.Stats);
            }
            if (value is bool)
            {
                return (bool)value ? 1 : 0;
            }
            // Numbers and enums are converted to their numeric value. A string field doesn't count
            // and falls through to the card lookup.
            if (value is IConvertible && !(value is string))
            {
                return Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
        }

        // Then the name is tried as a card's friendly id.
        var held = cards.Where(c => c.FID == name).ToList();
        if (held.Count > 0)
        {
            // For commodities this is the summed amount, for other cards the number of cards held.
            // Three "creepGoblinSwarm_0" cards give 3.
            return name.StartsWith("commodity", StringComparison.Ordinal) ? held.Sum(c => c.Value) : held.Count;
        }
        // An unknown name is worth 0 rather than an error, so "unknownFlag==0" is true.
        return 0;
    }

    private class CriteriaParser
    {
        private readonly string text;
        private readonly Func<string, double> lookup;
        /// <summary>
        /// The read position in the text. It only ever moves forward, through Take and the value
        /// scanning in Unary.
        /// </summary>
        private int pos;

        public CriteriaParser(string text, Func<string, double> lookup)
        {
            this.text = text;
            this.lookup = lookup;
        }

        public double Evaluate()
        {
            // Precedence is built up by the call chain: Or below And, below comparison, below +
            // and -, below * and /, below the unary operators and parentheses.
            double value = Or();
            SkipSpace();
            // Leftover text means the criteria didn't parse as a whole. "Gold>1 Gems" throws at
            // the G of Gems.
            if (pos < text.Length)
            {
                throw new FormatException("unexpected '" + text[pos] + "' at " + pos);
            }
            return value;
        }

        private double Or()
        {
            // Both sides are always evaluated, and any value other than zero counts as true. The
            // result is always 1 or 0.
            double left = And();
            while (Take("||"))
            {
                double right = And();
                left = (left != 0 || right != 0) ? 1 : 0;
            }
            return left;
        }

        private double And()
        {
            // Like Or, there is no short-circuit: both sides are evaluated, and lookups on the
            // right still run.
            double left = Comparison();
            while (Take("&&"))
            {
                double right = Comparison();
                left = (left != 0 && right != 0) ? 1 : 0;
            }
            return left;
        }

        private double Comparison()
        {
            // Comparisons chain from left to right on the 1/0 results. "1<2<3" gives (1<2)=1, then
            // 1<3, so 1.
            double left = Sum();
            while (true)
            {
                // The two-character operators are tried before "<" and ">", and Take also refuses
                // a one-character operator that is followed by '='.
                if (Take("==")) left = left == Sum() ? 1 : 0;
                else if (Take("!=")) left = left != Sum() ? 1 : 0;
                else if (Take("<=")) left = left <= Sum() ? 1 : 0;
                else if (Take(">=")) left = left >= Sum() ? 1 : 0;
                else if (Take("<")) left = left < Sum() ? 1 : 0;
                else if (Take(">")) left = left > Sum() ? 1 : 0;
                else return left;
            }
        }

        private double Sum()
        {
            // Left-associative: "5-2-1" works out as (5-2)-1 = 2.
            double left = Product();
            while (true)
            {
                if (Take("+")) left += Product();
                else if (Take("-")) left -= Product();
                else return left;
            }
        }

        private double Product()
        {
            // Left-associative like Sum, so "8/2/2" gives 2.
            double left = Unary();
            while (true)
            {
                if (Take("*")) left *= Unary();
                else if (Take("/"))
                {
                    double right = Unary();
                    // Division by zero gives 0 instead of infinity or NaN, so "Gold/0>1" is false.
                    left = right == 0 ? 0 : left / right;
                }
                else return left;
            }
        }

        private double Unary()
        {
            // A logical not on any value: zero becomes 1 and everything else becomes 0. "!"
            // directly before '=' is refused by Take.
            if (Take("!")) return Unary() == 0 ? 1 : 0;
            // A negation sign binds tighter than * and /, so "-2*3" is (-2)*3.
            if (Take("-")) return -Unary();
            // A parenthesised group starts again from Or, which resets the precedence.
            if (Take("("))
            {
                double inner = Or();
                if (!Take(")"))
                {
                    throw new FormatException("missing ')'");
                }
                return inner;
            }

            // A value comes next: a number, a name, or true or false.
            SkipSpace();
            int start = pos;
            // A leading digit or dot means a number. Digits and dots are read greedily, so "1.2.3"
            // reaches double.Parse and fails there with a FormatException.
            if (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
            {
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.')) pos++;
                // Parsed with the invariant culture, so "." is always the decimal point, whatever
                // the device's locale.
                return double.Parse(text.Substring(start, pos - start), CultureInfo.InvariantCulture);
            }
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
            // An operator or the end of the text where a value should be, for example "Gold>",
            // stops here.
            if (pos == start)
            {
                throw new FormatException("a value is missing at " + pos);
            }
            string name = text.Substring(start, pos - start);
            // Literals are matched case-sensitively, and checked before the lookup so that no
            // profile field can shadow them.
            if (name == "true") return 1;
            if (name == "false") return 0;
            // Names consist of letters, digits and underscores, and are resolved by the lookup
            // passed in, which is ExpressionValue.
            return lookup(name);
        }

        private bool Take(string op)
        {
            SkipSpace();
            // Compares without reading past the end of the text; the comparison simply fails
            // there.
            if (string.CompareOrdinal(text, pos, op, 0, op.Length) != 0)
            {
                return false;
            }
            // "<" is not the start of "<=", nor "!" of "!=" (those are taken first where both may stand)
            if (op.Length == 1 && pos + 1 < text.Length && text[pos + 1] == '=' && "<>!=".IndexOf(op[0]) >= 0)
            {
                // With "<=" at the cursor, Take("<") fails, and with "!=" at the cursor, Take("!")
                // fails.
                return false;
            }
            // The operator is consumed only on a match, so a failed Take leaves pos where it was.
            pos += op.Length;
            return true;
        }

        private void SkipSpace()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }
    }

    //==================================================================================
    // Requests
    //==================================================================================
    public void RequestUpdateTutorialStage(int stage, ServerDataManager.ServerResponseDel del = null)
    {
        // The stage goes in the message's int slot.
        Send("updateTutorialStage", new CardMessageMulti(new int[] { stage }), del);
    }

    public void RequestProfileRename(string name, ServerDataManager.ServerResponseDel del = null)
    {
        // The name is encoded by MetaUTF8String before it is sent. The new name shows up through
        // the next profile line.
        Send("profileRename", new CardMessageMulti(MetaUTF8String.Encode(name)), del);
    }

    public void RequestToSConfirm(ServerDataManager.ServerResponseDel del = null)
    {
        Send("tosConfirm", new CardMessageMulti(), del);
    }

    public void RequestRegisterNotifications(int enabled, string pushID, ServerDataManager.ServerResponseDel del = null)
    {
        // A null push id is sent as an empty string, next to the enabled flag given as an int.
        Send("registerNotifications", new CardMessageMulti(new string[] { pushID ?? string.Empty }, new int[] { enabled }), del);
    }

    // Purchases

    public void RequestPurchaseItem(string purchaseID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("purchaseItem", new CardMessageMulti(purchaseID), del);
    }

    public void RequestPurchasePreValidate(string iapID, string offerFID, string debugData, ServerDataManager.ServerResponseDel del = null)
    {
        // A missing offer is sent as an empty string and missing debug data as "{}".
        Send("purchasePreValidate", new CardMessageMulti(new string[] { iapID, offerFID ?? string.Empty, debugData ?? "{}" }), del);
    }

    public void RequestPurchaseValidateGoogle2(string receipt, string signature, string offerFID, string debugData, ServerDataManager.ServerResponseDel del = null)
    {
        // Null parts are replaced the same way as in pre-validation, so every one of the four
        // strings is present.
        Send("purchaseValidateGoogle2", new CardMessageMulti(new string[] { receipt ?? string.Empty, signature ?? string.Empty, offerFID ?? string.Empty, debugData ?? "{}" }), del);
    }

    // Chests and cards

    public void RequestPullFreeGacha(string friendlyID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("pullFreeGacha", new CardMessageMulti(friendlyID), del);
    }

    public void RequestPullRegularGacha(MetaID chestID, bool skipGacha, bool doLoadingOverlay, ServerDataManager.ServerResponseDel serverCB = null)
    {
        // The skip flag is sent as 1 or 0 together with the chest's id. What the chest gave comes
        // back in the NewCards and Rewards lines.
        Send("pullRegularGacha", new CardMessageMulti(null, new int[] { skipGacha ? 1 : 0 }, new MetaID[] { chestID }), serverCB);
    }

    public void RequestLevelUp(MetaID cardID, int levels, bool useGems, ServerDataManager.ServerResponseDel del = null)
    {
        // The level count and a 1 or 0 gem flag go in that order, next to the card's id.
        Send("levelUp", new CardMessageMulti(null, new int[] { levels, useGems ? 1 : 0 }, new MetaID[] { cardID }), del);
    }

    public void RequestSellCards(MetaID[] cardIDs, ServerDataManager.ServerResponseDel del = null)
    {
        // The ids are handed to CardMessageMulti as they are.
        Send("sellCards", new CardMessageMulti(cardIDs), del);
    }

    public void RequestValidateAchievement(string achievementID, string achievementCardID, ServerDataManager.ServerResponseDel del, ServerDataManager.ProfileResponseDel lineDel = null)
    {
        // lineDel, unlike del, is passed on through Send to ServerDataManager.
        Send("validateAchievement", new CardMessageMulti(new string[] { achievementID, achievementCardID }), del, lineDel);
    }

    public void RequestRewardPoll(ServerDataManager.ServerResponseDel del = null)
    {
        Send("rewardPoll", new CardMessageMulti(), del);
    }

    public void RequestSeasonCashIn(ServerDataManager.ServerResponseDel del = null, ServerDataManager.ProfileResponseDel lineDel = null)
    {
        Send("seasonCashIn", new CardMessageMulti(), del, lineDel);
    }

    public void RequestPersonalLeague(ServerDataManager.ServerResponseDel del = null)
    {
        Send("personalLeague", new CardMessageMulti(), del);
    }

    // Black market (its data comes in the reply lines "BlackMarket", "BlackMarketUpdate" and "BlackMarketBonus")

    public void BlackMarketLogin(ServerDataManager.ServerResponseDel del = null)
    {
        Send("blackMarketLogin", new CardMessageMulti(), del);
    }

    public void RequestBlackMarketItems(ServerDataManager.ServerResponseDel del = null)
    {
        Send("blackMarketItems", new CardMessageMulti(), del);
    }

    public void RequestRefreshBlackMarketItems(ServerDataManager.ServerResponseDel del = null)
    {
        Send("refreshBlackMarketItems", new CardMessageMulti(), del);
    }

    public void RequestPurchaseBlackMarketItem(int slot, ServerDataManager.ServerResponseDel del = null)
    {
        Send("purchaseBlackMarketItem", new CardMessageMulti(new int[] { slot }), del);
    }

    public void ClaimBonusMarketItem(ServerDataManager.ServerResponseDel del = null)
    {
        Send("claimBonusMarketItem", new CardMessageMulti(), del);
    }

    // Messages and notifications (their data comes in the reply lines "Messages" and "IngameNotifications")

    public void RequestGlobalPost(ServerDataManager.ServerResponseDel del = null)
    {
        Send("globalPost", new CardMessageMulti(), del);
    }

    public void RequestPostBox(ServerDataManager.ServerResponseDel del = null)
    {
        Send("postBox", new CardMessageMulti(), del);
    }

    public void RequestActionPost(MetaID[] messageIDs, ServerDataManager.ServerResponseDel del = null)
    {
        Send("actionPost", new CardMessageMulti(messageIDs), del);
    }

    public void RequestDismissPost(MetaID[] messageIDs, ServerDataManager.ServerResponseDel del = null)
    {
        Send("dismissPost", new CardMessageMulti(messageIDs), del);
    }

    public void RequestIngameNotifications(int hash, ServerDataManager.ServerResponseDel del = null)
    {
        Send("ingameNotifications", new CardMessageMulti(new int[] { hash }), del);
    }

    public void RequestConsumeIngameNotifications(List<MetaID> notificationIDs, ServerDataManager.ServerResponseDel del = null)
    {
        // A null list is passed as null rather than as an empty array.
        Send("consumeIngameNotifications", new CardMessageMulti(notificationIDs == null ? null : notificationIDs.ToArray()), del);
    }

    public void RequestCartelAcceptReward(bool claimCards, MetaID messageID, ServerDataManager.ServerResponseDel del = null)
    {
        // The claim flag is sent as 1 or 0 with the message's id.
        Send("cartelAcceptReward", new CardMessageMulti(null, new int[] { claimCards ? 1 : 0 }, new MetaID[] { messageID }), del);
    }

    // Moving the profile to another device: this device asks for a code, the other sends it back with
    // RequestTransferProfile (a LinkError "LinkError=2" for a wrong or old code, "=3" for this same profile).

    public void RequestGenerateCode(ServerDataManager.ServerResponseDel del = null)
    {
        Send("generateCode", new CardMessageMulti(), del);
    }

    public void RequestTransferProfile(string code, string socialUserID, string authProvider, ServerDataManager.ServerResponseDel del = null)
    {
        // This device's unique id is always added as the fourth string, after the code and the
        // social account details.
        Send("transferProfile", new CardMessageMulti(new string[] { code ?? string.Empty, socialUserID ?? string.Empty, authProvider ?? string.Empty, SystemInfo.deviceUniqueIdentifier }), del);
    }

    // Clans (this backend holds no clans: each answers that there is none)

    public void RequestFindRandomCartels(int count, ServerDataManager.ServerResponseDel del = null)
    {
        Send("findRandomCartels", new CardMessageMulti(new int[] { count }), del);
    }

    public void RequestJoinCartel(MetaID cartelID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("joinCartel", new CardMessageMulti(new MetaID[] { cartelID }), del);
    }

    public void RequestLeaveCartel(ServerDataManager.ServerResponseDel del = null)
    {
        Send("leaveCartel", new CardMessageMulti(), del);
    }

    public void RequestCartelData(MetaID cartelID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("cartelData", new CardMessageMulti(new MetaID[] { cartelID }), del);
    }

    public void RequestCartelMembers(MetaID cartelID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("cartelMembers", new CardMessageMulti(new MetaID[] { cartelID }), del);
    }

    public void RequestCartelMember(ServerDataManager.ServerResponseDel del = null)
    {
        Send("cartelMember", new CardMessageMulti(), del);
    }

    public void RequestCartelInvite(MetaID profileID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("cartelInvite", new CardMessageMulti(new MetaID[] { profileID }), del);
    }

    public void AcceptCartelApplicant(MetaID messageID, MetaID applicantID, bool accept, ServerDataManager.ServerResponseDel del = null)
    {
        Send("acceptCartelApplicant", new CardMessageMulti(null, new int[] { accept ? 1 : 0 }, new MetaID[] { messageID, applicantID }), del);
    }

    public void RequestChangeCartelMemberRank(MetaID memberID, MetaCartelRank rank, ServerDataManager.ServerResponseDel del = null)
    {
        Send("changeCartelMemberRank", new CardMessageMulti(null, new int[] { (int)rank }, new MetaID[] { memberID }), del);
    }

    // the name and motto go as the backend stores them, the badge (packed in a long) as a string
    public void RequestCreateCartel2(string name, string motto, long icon, MetaCartel.Accessibility access, int language, int region, ServerDataManager.ServerResponseDel del = null)
    {
        // The badge goes as invariant-culture digits, so the number has the same text on every
        // locale.
        Send("createCartel2", new CardMessageMulti(new string[] { MetaUTF8String.Encode(name), MetaUTF8String.Encode(motto), icon.ToString(CultureInfo.InvariantCulture) }, new int[] { (int)access, language, region }), del);
    }

    public void RequestChangeCartelDetails2(string motto, long icon, string name, MetaCartel.Accessibility access, int requiredTrophies, int language, int region, ServerDataManager.ServerResponseDel del = null)
    {
        Send("changeCartelDetails2", new CardMessageMulti(new string[] { MetaUTF8String.Encode(name), MetaUTF8String.Encode(motto), icon.ToString(CultureInfo.InvariantCulture) }, new int[] { (int)access, requiredTrophies, language, region }), del);
    }

    public void RequestCartelDataInt64(long cartelID, ServerDataManager.ServerResponseDel del = null)
    {
        // Wraps the long in a MetaID and sends the usual cartelData request.
        RequestCartelData(new MetaID(cartelID), del);
    }

    // Forgets the last clan looked at, so that GetCartelInfo(false) gives the one the next RequestCartelData sends.
    public void ClearCartelInfo()
    {
        // Only the viewed clan is cleared. The player's own clan data and its members stay.
        viewedCartel = null;
    }

    // Clans to join (their overviews come in the reply line "CartelOverviews": GetCartelOverviews)

    public void RequestRecommendedClans(int language, ServerDataManager.ServerResponseDel del = null)
    {
        Send("recommendedCartels", new CardMessageMulti(new int[] { language }), del);
    }

    public void RequestFindClans(string terms, ServerDataManager.ServerResponseDel del = null)
    {
        Send("findCartels", new CardMessageMulti(terms), del);
    }

    public void RequestFindClansAdvanced(int[] filters, string terms, ServerDataManager.ServerResponseDel del = null)
    {
        Send("findCartelsAdvanced", new CardMessageMulti(new string[] { terms ?? string.Empty }, filters), del);
    }

    public List<MetaCartel> GetCartelOverviews()
    {
        return cartelOverviews;
    }

    public void ClearCartelOverwiews()
    {
        // Swaps in a new list. A list returned earlier by GetCartelOverviews keeps its old
        // entries.
        cartelOverviews = new List<MetaCartel>();
    }

    // The clan feed (the reply line "CartelChat", kept by ClanFeedManager), the applications to join
    // ("CartelApplications", kept by ClanApplicationsManager) and the card requests and donations

    public void RequestCartelUpdateChat(int hash, ServerDataManager.ServerResponseDel del = null)
    {
        Send("cartelUpdateChat", new CardMessageMulti(new int[] { hash }), del);
    }

    // the texts go as the backend stores them (the feed sends them back as MetaUTF8String)
    public void RequestCartelChatPutNew(CartelMessageType type, string[] strs, MetaID[] ids, ServerDataManager.ServerResponseDel del = null)
    {
        // Each text is encoded before sending, and the message type goes as an int.
        Send("cartelChatPutNew", new CardMessageMulti(strs == null ? null : strs.Select(MetaUTF8String.Encode).ToArray(), new int[] { (int)type }, ids), del);
    }

    public void RequestCartelApplications(int hash, ServerDataManager.ServerResponseDel del = null)
    {
        Send("cartelApplications", new CardMessageMulti(new int[] { hash }), del);
    }

    public void RequestCartelRequestTroops(string cardFriendlyID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("cartelRequestTroops", new CardMessageMulti(cardFriendlyID), del);
    }

    public void RequestCartelDonateTroops(MetaID cardID, MetaID messageID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("cartelDonateTroops", new CardMessageMulti(new MetaID[] { cardID, messageID }), del);
    }

    //==================================================================================
    // The clan and the leaderboards, as the backend last sent them
    //==================================================================================
    // The player's own clan and membership (null while in no clan); the last clan looked at and its members.
    private MetaCartel viewedCartel;
    /// <summary>
    /// Replaced, and not cleared, by the members lines, and emptied when the player turns out to be
    /// in no clan.
    /// </summary>
    private List<MetaCartelMember> ownCartelMembers = new List<MetaCartelMember>();
    private List<MetaCartelMember> viewedCartelMembers = new List<MetaCartelMember>();

    /// <summary>
    /// Only set by a cartelData line for the clan whose id matches the profile's CartelUID, and
    /// cleared when the profile or member line shows no clan.
    /// </summary>
    public MetaCartel CartelData { get; set; }

    public MetaCartelMember CartelMember { get; set; }

    /// <summary>
    /// Null until a board arrives, and null again after a line that isn't an object.
    /// </summary>
    public GlobalLeaderboard LBGlobal { get; private set; }

    public ClanLeaderboard LBClans { get; private set; }

    // TopN stays null until a board came
    public MetaPersonalLB LBPersonal { get; private set; } = new MetaPersonalLB();

    // The clans the last search or recommendation found.
    private List<MetaCartel> cartelOverviews = new List<MetaCartel>();

    // The own clan, or the last clan looked at (RequestCartelData) when ownClan is false and one was.
    public MetaCartel GetCartelInfo(bool ownClan = true)
    {
        // With ownClan true this is always the player's own clan. Otherwise it is the clan looked
        // at last, or the own clan when none has been looked at.
        return ownClan || viewedCartel == null ? CartelData : viewedCartel;
    }

    // The own clan's members, or those of the last clan looked at.
    public List<MetaCartelMember> GetCartelMembers(bool ownClan = true)
    {
        // Returns the stored list itself, not a copy.
        return ownClan ? ownCartelMembers : viewedCartelMembers;
    }

    private bool IsOwnCartel(MetaID cartelID)
    {
        MetaID own = profile == null ? null : profile.CartelUID;
        // Needs a profile clan id that is valid and equal to the one given. A missing or invalid
        // id never matches.
        return !ReferenceEquals(own, null) && own.Valid() && own == cartelID;
    }

    // Friends

    public void SendGold(string[] adminIDs, ServerDataManager.ServerResponseDel del = null)
    {
        Send("sendGold", new CardMessageMulti(adminIDs), del);
    }

    public void RequestAddFriend(string adminID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("addFriend", new CardMessageMulti(adminID), del);
    }

    public void RequestRemoveFriend(string adminID, ServerDataManager.ServerResponseDel del = null)
    {
        Send("removeFriend", new CardMessageMulti(adminID), del);
    }

    public void RequestRespondToFriendRequest(MetaID messageID, bool accepted, ServerDataManager.ServerResponseDel del = null)
    {
        Send("respondToFriendRequest", new CardMessageMulti(null, new int[] { accepted ? 1 : 0 }, new MetaID[] { messageID }), del);
    }

    // The invites sent to friends through Facebook (the request's id and whom it went to).
    public void RequestSendInvites(string requestID, string[] to, ServerDataManager.ServerResponseDel del = null)
    {
        // The request's id always comes first, followed by the recipients. A null recipient list
        // sends the id alone.
        Send("sendInvites", new CardMessageMulti(new string[] { requestID }.Concat(to ?? new string[0]).ToArray()), del);
    }

    // Whether these players are in the game, and when they last were (the reply line "PlayersActivity", kept by
    // FriendsManager).
    public void RequestPlayersActivityStatus(MetaID[] profileIDs, ServerDataManager.ServerResponseDel del = null)
    {
        Send("playersActivityStatus", new CardMessageMulti(profileIDs), del);
    }

    // Another player's profile (the reply line "ProfilePeek": ProfilePeek, null until it came).
    public MetaProfilePeek ProfilePeek { get; private set; }

    public void RequestPeekProfile(MetaID profileID, ServerDataManager.ServerResponseDel del = null)
    {
        // Cleared before sending, so ProfilePeek stays null until the reply's ProfilePeek line
        // arrives, or stays null if none comes.
        ProfilePeek = null;
        Send("peekProfile", new CardMessageMulti(new MetaID[] { profileID }), del);
    }

    // Leaderboards (the reply lines "LBGlobal", "LBClans" and "LBPersonal")

    public void RequestGlobalLB(ServerDataManager.ServerResponseDel del = null)
    {
        Send("globalLB", new CardMessageMulti(), del);
    }

    public void RequestClanLB(ServerDataManager.ServerResponseDel del = null)
    {
        Send("clanLB", new CardMessageMulti(), del);
    }

    // The board of one statistic ("TR": trophies).
    public void RequestPersonalLB(string board, ServerDataManager.ServerResponseDel del = null)
    {
        Send("personalLB", new CardMessageMulti(board), del);
    }

    //==================================================================================
    private void Send(string command, CardMessageRequest message, ServerDataManager.ServerResponseDel del, ServerDataManager.ProfileResponseDel lineDel = null)
    {
        // Every command goes through ServerDataManager's queue, and del and lineDel are passed
        // along with it.
        MonoSingletonAuto<ServerDataManager>.Instance.AddMessage(command, message, del, lineDel);
    }

    //==================================================================================
    // Reply lines
    //==================================================================================
    private void ApplyProfile(JsonData line)
    {
        // A null line or one that isn't an object leaves the whole cached profile as it was.
        if (line == null || !line.IsObject)
        {
            return;
        }

        // The cached profile is replaced as a whole, never merged, so a field missing from the
        // line takes its default value.
        profile = JsonMapper.ToObject<Profile>(line.ToJson());
        // UID and AnalID keep their previous values when the line doesn't carry them.
        uid = line.ContainsKey("UID") ? (string)line["UID"] : uid;
        analID = line.ContainsKey("AnalID") ? new MetaID((string)line["AnalID"]) : analID;
        // Admin and invite ids always come from the new profile.
        adminID = profile.AdminID;
        inviteID = profile.InviteID;
        // With no valid clan id, the own clan's data, membership and members are dropped. The clan
        // looked at last is kept.
        if (ReferenceEquals(profile.CartelUID, null) || !profile.CartelUID.Valid())
        {
            // in no clan (any more)
            CartelData = null;
            // The member record of the own clan is cleared together with the clan's data.
            CartelMember = null;
            ownCartelMembers = new List<MetaCartelMember>();
        }

        // Built in local variables and assigned to the fields at the end, so the fields are never
        // read half-filled.
        var all = new List<MetaCard>();
        var byType = new Dictionary<string, List<MetaCard>>(StringComparer.Ordinal);
        // Cards come grouped by kind as an object whose keys are the kinds. A missing group leaves
        // the profile with no cards at all.
        JsonData groups = line.ContainsKey("Cards") ? line["Cards"] : null;
        if (groups != null && groups.IsObject)
        {
            foreach (string cardType in groups.Keys)
            {
                // A kind whose array deserialises to null becomes an empty list.
                var list = new List<MetaCard>(JsonMapper.ToObject<MetaCard[]>(groups[cardType].ToJson()) ?? new MetaCard[0]);
                // in the order the deck screen left them, the cards it hasn't seen last
                string[] order = PlayerPrefsHelper.ReadString(CardOrderKey + cardType, string.Empty).Split(',');
                // OrderBy is stable: cards in the saved order follow it, and the rest go after
                // them in reply order. With saved "b,a" and cards a, b, c the order is b, a, c.
                byType[cardType] = list.OrderBy(c => Array.IndexOf(order, c.IID.Value) < 0 ? order.Length : Array.IndexOf(order, c.IID.Value)).ToList();
                // The all list gets the unsorted list, so the cards field stays in reply order.
                all.AddRange(list);
            }
        }
        // After the swap, the new cards are looked up again by internal id. New cards that are no
        // longer held drop out.
        cards = all;
        cardsByType = byType;

        // the new cards that are still held
        newCards = newCards.Select(c => FindCard(c.IID)).Where(c => c != null).ToList();
    }

    private void ApplyServerTime(JsonData line)
    {
        if (line == null)
        {
            return;
        }
        // The line holds whole or fractional seconds since the Unix epoch in UTC.
        var serverNow = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds((double)line);
        // Server time minus local time. If the backend is 30 s ahead, the offset is +30 s and
        // GetServerTime adds it back.
        serverClockOffset = serverNow - DateTime.UtcNow;
    }

    private void ApplyNewCards(JsonData line)
    {
        if (line == null || !line.IsArray)
        {
            return;
        }
        // Ids of cards held at this point come back as those cards. The rest become placeholder
        // cards that carry only the id, until ApplyProfile remaps them.
        var ids = JsonMapper.ToObject<string[]>(line.ToJson());
        // the profile line of the same reply is applied first when it comes before; look the cards up at the end
        newCards = ids.Select(id => FindCard(new MetaID(id)) ?? new MetaCard { IID = id }).ToList();
    }

    private void ApplyMessages(JsonData line)
    {
        // A missing or malformed line empties the inbox instead of keeping the old messages.
        messages = line == null || !line.IsArray ? new List<MetaMessage>() : new List<MetaMessage>(JsonMapper.ToObject<MetaMessage[]>(line.ToJson()));
    }

    private void ApplyTransferCode(JsonData line)
    {
        // A null line drops the code.
        TransferCode = line == null ? null : JsonMapper.ToObject<MetaTransferCode>(line.ToJson());
    }

    private void ApplyRewards(JsonData line)
    {
        // A rewards object without FriendlyIDs keeps the empty array set in RawRewards.
        VeryRawRewards = line == null ? null : JsonMapper.ToObject<RawRewards>(line.ToJson());
    }

    private void ApplyCartelData(JsonData line)
    {
        // Null when the line is missing or isn't an object.
        MetaCartel cartel = line == null || !line.IsObject ? null : JsonMapper.ToObject<MetaCartel>(line.ToJson());
        // The clan looked at last is always replaced, even with null.
        viewedCartel = cartel;
        // Only the clan whose id is the profile's clan id updates the player's own clan data.
        if (cartel != null && IsOwnCartel(cartel.InternalID))
        {
            CartelData = cartel;
        }
    }

    private void ApplyCartelMembers(JsonData line)
    {
        // A missing or malformed line gives an empty member list, not null.
        var members = line == null || !line.IsArray ? new List<MetaCartelMember>() : new List<MetaCartelMember>(JsonMapper.ToObject<MetaCartelMember[]>(line.ToJson()));
        // Always becomes the members of the clan looked at.
        viewedCartelMembers = members;
        // the members of the own clan: the player is among them
        if (CartelData != null && (viewedCartel == null || viewedCartel.InternalID == CartelData.InternalID || members.Exists(m => m.AnalID == analID)))
        {
            // Also stored as the own clan's members when the player has a clan and either no clan
            // was looked at, the one looked at is the own clan, or the player's AnalID is among
            // the members.
            ownCartelMembers = members;
        }
    }

    private void ApplyCartelMember(JsonData line)
    {
        // Null when the line is missing or isn't an object.
        CartelMember = line == null || !line.IsObject ? null : JsonMapper.ToObject<MetaCartelMember>(line.ToJson());
        // With no membership, the own clan's data and members are cleared as well.
        if (CartelMember == null)
        {
            CartelData = null;
            ownCartelMembers = new List<MetaCartelMember>();
        }
    }

    private void ApplyGlobalLeaderboard(JsonData line)
    {
        // A bad line turns the board back to null.
        LBGlobal = line == null || !line.IsObject ? null : JsonMapper.ToObject<GlobalLeaderboard>(line.ToJson());
    }

    private void ApplyClanLeaderboard(JsonData line)
    {
        LBClans = line == null || !line.IsObject ? null : JsonMapper.ToObject<ClanLeaderboard>(line.ToJson());
    }

    private void ApplyPersonalLeaderboard(JsonData line)
    {
        // This one falls back to a new empty board rather than null, so LBPersonal is never null.
        LBPersonal = line == null || !line.IsObject ? new MetaPersonalLB() : JsonMapper.ToObject<MetaPersonalLB>(line.ToJson());
    }

    private void ApplyCartelOverviews(JsonData line)
    {
        // A bad or missing line empties the search results.
        cartelOverviews = line == null || !line.IsArray ? new List<MetaCartel>() : new List<MetaCartel>(JsonMapper.ToObject<MetaCartel[]>(line.ToJson()));
    }

    private void ApplyProfilePeek(JsonData line)
    {
        // Null when the line is missing or isn't an object.
        ProfilePeek = line == null || !line.IsObject ? null : JsonMapper.ToObject<MetaProfilePeek>(line.ToJson());
    }

    //==================================================================================
    private void LogProfile()
    {
        // The profile starts as a blank object, so this branch is reached only when it has been
        // set to null.
        if (profile == null)
        {
            Debug.Log("[Profile] no profile");
            return;
        }

        var text = new StringBuilder();
        text.Append("[Profile] ").Append(GetName())
            .Append(" uid=").Append(uid)
            .Append(" gold=").Append(Gold())
            .Append(" gems=").Append(Gems())
            .Append(" battleChips=").Append(BattleChips())
            .Append(" trophies=").Append(Trophies())
            .Append(" tutorialStage=").Append(profile.TutorialStage)
            .Append(" logins=").Append(profile.LoginCount);
        Debug.Log(text.ToString());

        // One log line per card kind, sorted by kind with ordinal comparison so the output order
        // is fixed.
        foreach (var group in cardsByType.OrderBy(g => g.Key, StringComparer.Ordinal))
        {
            // Commodities always show their amount as xN. Other cards show a count only when their
            // Value is above 1.
            Debug.Log("[Profile]   " + group.Key + ": " + string.Join(", ", group.Value.Select(c => c.Value > 1 || group.Key == "commodity" ? c.FID + " x" + c.Value : c.FID)));
        }
    }
}
