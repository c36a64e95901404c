/*
 * Loads every card definition from one server JSON file and indexes it by definition class,
 * card-type string and friendly ID. LoadData resets the indexes and requests the file; the
 * callback registers each definition list into a CardDefinitionContainer, which maps friendly IDs
 * to definitions and holds delegates for building card instances. Friendly IDs may carry an amount
 * after a colon, such as "gold:25", which the commodity helpers sum and compare against the
 * profile's holdings. Lookups made before the callback runs find empty indexes. A small extension
 * wraps raw server JSON inside a data object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ZALVATIA;
using static ZALVATIA.Utils;
using System.Linq;
using System.Text;

//==================================================================================
public class CardDefinitionManager : MonoSingletonAuto<CardDefinitionManager>
{
    //==================================================================================
    private Dictionary<string, CardDefinitionContainer> cardTypeToCardDefinitionMaps = new Dictionary<string, CardDefinitionContainer>(StringComparer.Ordinal);
    /// <summary>
    /// Keyed by definition class; the GameCardDefinition entry is one container shared by creep,
    /// hero and tower definitions.
    /// </summary>
    private Dictionary<Type, CardDefinitionContainer> cardDefinitionTypeToCardDefinitionMaps = new Dictionary<Type, CardDefinitionContainer>();
    /// <summary>
    /// Registration order is the search order for the untyped CardDefinition(friendlyID) lookup;
    /// AddUnique keeps each container in it once.
    /// </summary>
    private List<CardDefinitionContainer> cardDefinitionContainers = new List<CardDefinitionContainer>();
    /// <summary>
    /// One shared instance: every FakeCard call returns this same object, so a change made through
    /// one caller is seen by all.
    /// </summary>
    private MetaCard theFakeCard = new MetaCard();

    //==================================================================================
    Dictionary<string, Type> cardTypeMap = new Dictionary<string, Type>();


    //==================================================================================
    public class CardDefinitionContainer
    {
        /// <summary>
        /// Later batches are chained on lazily through Union, so the sequence is re-enumerated each
        /// time it is walked, and Union drops entries equal by the definitions' default equality.
        /// </summary>
        IEnumerable<CardDefinition> rawDefs;
        Dictionary<string, CardDefinition> friendlyIDToCardDefinitionMap;
        /// <summary>
        /// Title and body text come from the manager's CTITLE_ and CBODY_ key lookups until a
        /// Register call replaces them.
        /// </summary>
        Func<MetaCard, string> delegateTitleText = MonoSingletonAuto<CardDefinitionManager>.Instance.GenericCardTitleText;
        Func<MetaCard, string> delegateBodyText = MonoSingletonAuto<CardDefinitionManager>.Instance.GenericCardBodyText;
        /// <summary>
        /// Null until registered; CardInstanceDelegate then hands cards back unchanged.
        /// </summary>
        Func<CardDefinition, MetaCard, object, MetaCard> delegateInstance;
        string cardType;

        public CardDefinitionContainer(string _cardType)
        {
            cardType = _cardType;
        }

        /// <summary>
        /// Appends a batch and re-indexes by friendly ID; may be called several times for the same
        /// container.
        /// </summary>
        public void AddDefinitions(IEnumerable<CardDefinition> defs)
        {
            if (rawDefs == null)
            {
                // Only the first batch sizes the friendly-ID map; later batches let it grow.
                int count = defs.Count();

                rawDefs = defs;
                friendlyIDToCardDefinitionMap = new Dictionary<string, CardDefinition>(count, StringComparer.Ordinal);
            }
            else
            {
                rawDefs = rawDefs.Union(defs);
            }

            // Walks every definition held so far, not just the new batch; a later definition with
            // the same friendly ID replaces the earlier one in the map.
            foreach (CardDefinition def in rawDefs)
            {
                friendlyIDToCardDefinitionMap[def.friendlyID] = def;
            }
        }

        public IEnumerable<CardDefinition> RawDefinitions()
        {
            return rawDefs;
        }

        /// <summary>
        /// Returns null when the ID is absent or the stored definition is not a T.
        /// </summary>
        public T CardDefinition<T>(string FID) where T : CardDefinition
        {
            CardDefinition ret = null;
            friendlyIDToCardDefinitionMap.TryGetValue(FID, out ret);
            // For example, a miss on "archer" retries as "archer_0"; an exact match always wins
            // over the level-zero fallback.
            if (ret == null)
            {
                // a card's base name (a clan's card request names it) is its first level's
                friendlyIDToCardDefinitionMap.TryGetValue(FID + "_0", out ret);
            }
            return ret as T;
        }

        /// <summary>
        /// Replaces the title lookup for every card of this container.
        /// </summary>
        public void RegisterCardTitleTextMap(Func<MetaCard, string> titleFunc)
        {
            delegateTitleText = titleFunc;
        }

        public void RegisterCardBodyTextMap(Func<MetaCard, string> bodyFunc)
        {
            delegateBodyText = bodyFunc;
        }

        /// <summary>
        /// The delegate receives the definition, a card already carrying a fresh ID, and the
        /// caller's initialiser, and returns the card to use, which may be a different object.
        /// </summary>
        public void RegisterCardInstanceDelegate(Func<CardDefinition, MetaCard, object, MetaCard> del)
        {
            delegateInstance = del;
        }

        public string CardType()
        {
            return cardType;
        }

        //==================================================================================
        public MetaCard CardInstanceDelegate(CardDefinition def, MetaCard card, object initialiser)
        {
            // With no delegate registered the card passed in comes back as it is.
            if (delegateInstance == null)
            {
                return card;
            }

            return delegateInstance(def, card, initialiser);
        }

        /// <summary>
        /// Builds a throwaway card with a fresh debug ID, so text and colour can be produced from a
        /// friendly ID without looking anything up in the profile.
        /// </summary>
        public MetaCard DummyCard()
        {
            return new MetaCard
            {
                IID = MetaID.DebugFreeID()
            };
        }
    }

    //==================================================================================
    public enum CardGFXType
    {
        Large,
        Small,
        HUD,
        MapIcon,
        BuildingBanner,
        BuildingThumbnail,
        MapModel,
        CharHead,
        SpinForCashUI
    }

    //==================================================================================
    private void Awake()
    {
        // Ordinal keys, so type names match case-sensitively.
        cardTypeMap = new Dictionary<string, Type>(StringComparer.Ordinal);
        InitialiseFakeCard();
    }

    //==================================================================================
    public int EnumerateData()
    {
        return 1;
    }

    //==================================================================================
    public void LoadData()
    {
        //clear out anything we've loaded
        cardTypeToCardDefinitionMaps = new Dictionary<string, CardDefinitionContainer>(StringComparer.Ordinal);
        cardDefinitionTypeToCardDefinitionMaps = new Dictionary<Type, CardDefinitionContainer>();
        cardDefinitionContainers = new List<CardDefinitionContainer>();

        // Registration happens later, in the download callback, so the indexes stay empty until
        // then.
        LoadData2();
    }

    void LoadData2()
    {
        // Asynchronous: the containers are filled only when ServerDataManager calls back with the
        // file text.
        ServerDataManager.Instance.RequestDataFile("AllTheCards2.JSON",
            (string data) =>
            {
                var timespan = new DebugTimeSpan("[SDATA] AllTheCards");

                // Parsed with Unity's JSON library into one object that holds a list per
                // definition kind.
                AllTheCards slimCards = EPSJson.ToObject<AllTheCards>(data, EPSJson.JsonLib.UnityJson);

                // Each list registers under its own definition class; the cardType of its first
                // element also becomes that container's card-type key unless the key is already
                // taken.
                RegisterCardDefinitions<CreepCardDefinition>(slimCards.creepCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<DeckCardDefinition>(slimCards.deckCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<CommodityCardDefinition>(slimCards.commodityCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<OfferCardDefinition>(slimCards.offerCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<MiscCardDefinition>(slimCards.miscCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<ArenaRewardCardDefinition>(slimCards.arenaRewardCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<ChestCardDefinition>(slimCards.chestCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<HeroCardDefinition>(slimCards.heroCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<TowerCardDefinition>(slimCards.towerCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<PlayerCardDefinition>(slimCards.playerCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<TrophyCardDefinition>(slimCards.trophyCardDefinitions.Cast<CardDefinition>());

                // These three lists are merged again into one GameCardDefinition container, so
                // creep, hero and tower definitions can also be read as a single set. Its
                // card-type key comes from the first creep definition, which the creep container
                // already holds, so the string index keeps pointing at the creep container.
                RegisterCardDefinitions<GameCardDefinition>(slimCards.creepCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<GameCardDefinition>(slimCards.heroCardDefinitions.Cast<CardDefinition>());
                RegisterCardDefinitions<GameCardDefinition>(slimCards.towerCardDefinitions.Cast<CardDefinition>());

                timespan.Log();

                // Runs only after every list above is registered.
                DataLoaded();
            });
    }

    void DataLoaded()
    {
    }

    //==================================================================================
    public void InitialiseFakeCard()
    {
        // Same text as CardExtensions.fakeCardIID, so IsFakeCard returns true for this card.
        theFakeCard.IID = "fakecard";
        theFakeCard.FID = string.Empty;
        theFakeCard.X = new int[] { -1 };
        theFakeCard.Y = new int[] { -1 };
        theFakeCard.A = new int[1];
        theFakeCard.AssignedAmmos = null;
    }

    public MetaCard FakeCard()
    {
        return theFakeCard;
    }

    private void RegisterType<T>(string typeName) where T : CardDefinition
    {
        // Dictionary.Add throws if the same name is registered twice.
        cardTypeMap.Add(typeName, typeof(T));
    }

    //==================================================================================
    public Dictionary<string, int> MergeCommoditiesMap(List<string> commodities)
    {
        // Sums amounts per friendly ID from "id:amount" strings, e.g. ["gold:5", "gems:2",
        // "gold:3"] gives gold 8 and gems 2.
        Dictionary<string, int> combine = new Dictionary<string, int>(commodities.Count, StringComparer.Ordinal);

        foreach (var comm in commodities)
        {
            // Splits on every colon; parts[0] is the friendly ID and parts[1] the amount.
            string[] parts = comm.Split(new char[] { ':' });

            string friendlyID = parts[0];
            int amount = 0;
            // Entries whose amount is not an integer are skipped, and text after a second colon is
            // ignored, so "gold:5:x" counts 5.
            if (int.TryParse(parts[1], out amount))
            {
                if (!combine.ContainsKey(friendlyID))
                    combine[friendlyID] = 0;

                combine[friendlyID] += amount;
            }
        }

        return combine;
    }

    //==================================================================================
    public List<string> MergeCommoditiesList(List<string> commodities)
    {
        // Order follows the dictionary's enumeration, and duplicates are already merged, e.g.
        // ["gold:5", "gold:3"] becomes ["gold:8"].
        List<string> combine = new List<string>();
        var map = MergeCommoditiesMap(commodities);
        foreach (var comm in map)
        {
            combine.Add(comm.Key + ":" + comm.Value);
        }

        return combine;
    }

    //==================================================================================
    public Dictionary<string, int> MissingCommoditiesToHardMap(List<string> costs)
    {
        // Costs are merged first, so two "gold:5" entries are checked as one cost of 10 against
        // holdings.
        var costsMap = MergeCommoditiesMap(costs);

        List<string> costStrings = new List<string>();

        foreach (var kvp in costsMap)
        {
            // The shortfall is the cost minus what the profile holds; commodities already covered
            // give zero or less and are left out.
            var remainder = kvp.Value - MonoSingletonAuto<ProfileManager>.Instance.Commodity(kvp.Key);

            if (remainder > 0)
            {
                // Each shortfall is priced in hard currency per commodity, e.g. needing 10 gold
                // while holding 4 prices a shortfall of 6.
                costStrings.Add(kvp.Key + ":" + MetaConstsManager.CommodityToHard(kvp.Key, (int)remainder));
            }
        }

        // Parsed back into a map from commodity to its hard-currency price.
        return MergeCommoditiesMap(costStrings);
    }

    //==================================================================================
    public int MissingCommoditiesToHard(List<string> costs)
    {
        var costMap = MissingCommoditiesToHardMap(costs);

        int hardcost = 0;
        // Totals the per-commodity prices; the result is 0 when nothing is missing.
        foreach (var kvp in costMap)
        {
            hardcost += kvp.Value;
        }

        return hardcost;
    }

    //==================================================================================
    public Dictionary<string, int> MissingCommoditiesMap(List<string> costs)
    {
        // Same shortfalls as MissingCommoditiesList, returned as a map; the input is already
        // merged, so this second merge changes no amounts.
        List<string> missingCommodities = MissingCommoditiesList(costs);
        return MergeCommoditiesMap(missingCommodities);
    }

    //==================================================================================
    public List<string> MissingCommoditiesList(List<string> costs)
    {
        var costsMap = MergeCommoditiesMap(costs);

        List<string> missingCommodities = new List<string>();

        foreach (var kvp in costsMap)
        {
            // Same shortfall rule as the hard-currency map, but amounts stay in the commodity's
            // own units, e.g. cost "gold:10" with 4 held gives "gold:6".
            var remainder = kvp.Value - MonoSingletonAuto<ProfileManager>.Instance.Commodity(kvp.Key);

            if (remainder > 0)
            {
                missingCommodities.Add(kvp.Key + ":" + remainder);
            }
        }

        return missingCommodities;
    }

    //==================================================================================
    public void RegisterCardDefinitions<T>(IEnumerable<CardDefinition> defs) where T : CardDefinition
    {
        // Only the first definition is read here, to take the card-type string for a new
        // container.
        var e = defs.GetEnumerator();
        e.MoveNext();

        var tDef = typeof(T);
        var tDefString = tDef.ToString();
        var cardType = e.Current.cardType;

        CardDefinitionContainer cont = null;
        cardDefinitionTypeToCardDefinitionMaps.TryGetValue(tDef, out cont);
        // An existing container for this definition class gets the new batch appended instead of
        // being replaced.
        if (cont == null)
        {
            // A new container takes the card type of the batch's first definition.
            cont = new CardDefinitionContainer(cardType);
        }

        cont.AddDefinitions(defs);
        // For an existing container this stores back the same reference.
        cardDefinitionTypeToCardDefinitionMaps[tDef] = cont; 
        // The first container to claim a card-type string keeps it; later registrations with the
        // same string do not take it over.
        if (!cardTypeToCardDefinitionMaps.ContainsKey(cardType))
            cardTypeToCardDefinitionMaps[cardType] = cont;

        this.cardDefinitionContainers.AddUnique(cont);
    }

    public IEnumerable<CardDefinition> CardDefinitions(Type type)
    {
        // The dictionary indexer throws KeyNotFoundException for a class never registered,
        // including before the data file has loaded.
        return this.cardDefinitionTypeToCardDefinitionMaps[type].RawDefinitions();
    }

    public IEnumerable<T> CardDefinitions<T>() where T : CardDefinition
    {
        return this.cardDefinitionTypeToCardDefinitionMaps[typeof(T)].RawDefinitions().Cast<T>();
    }

    public CardDefinitionContainer CardDefinitionsContainer<T>() where T : CardDefinition
    {
        return this.cardDefinitionTypeToCardDefinitionMaps[typeof(T)];
    }

    //==================================================================================
    public void RegisterCardTitleTextMap<T>(Func<MetaCard, string> titleFunc) where T : CardDefinition
    {
        // Reaches a container through the card-type string, so it only works when the data's
        // cardType equals the class name with "Definition" removed.
        var cardType = CardTypeFromDefinitionType(typeof(T));
        this.cardTypeToCardDefinitionMaps[cardType].RegisterCardTitleTextMap(titleFunc);
    }

    //==================================================================================
    public void RegisterCardBodyTextMap<T>(Func<MetaCard, string> titleFunc) where T : CardDefinition
    {
        var cardType = CardTypeFromDefinitionType(typeof(T));
        this.cardTypeToCardDefinitionMaps[cardType].RegisterCardBodyTextMap(titleFunc);
    }

    //==================================================================================
    private void RegisterCardInstanceDelegate<T>(Func<CardDefinition, MetaCard, object, MetaCard> del) where T : CardDefinition
    {
        var cardType = CardTypeFromDefinitionType(typeof(T));
        this.cardTypeToCardDefinitionMaps[cardType].RegisterCardInstanceDelegate(del);
    }

    //==================================================================================
    public MetaCard InstanceCardFromFriendlyID(string id)
    {
        // The part before the first colon picks the definition; the whole string, amount included,
        // goes to the instance delegate as its initialiser.
        var parts = id.Split(new char[] { ':' });

        var def = this.CardDefinition(parts[0]);

        // An unknown ID gives a null definition and so a null card.
        var card = InstanceCardFromDefinition(def, id);

        return card;
	}

    //==================================================================================
    public MetaCard DummyCardFromFriendlyID(string id)
    {
        var parts = id.Split(new char[] { ':' });

        // Null for unknown IDs, which the text and colour overloads turn into their error values.
        var def = this.CardDefinition(parts[0]);
        if (def == null)
        {
            return null;
        }

        var tDef = def.GetType();
        var cardType = CardTypeFromDefinitionType(tDef);

        // The container is found by the definition's runtime class, which must have been
        // registered directly under that class.
        var card = cardDefinitionTypeToCardDefinitionMaps[tDef].DummyCard();

        // The full ID string, amount included, is the delegate's initialiser, as for real
        // instances.
        card = cardDefinitionTypeToCardDefinitionMaps[tDef].CardInstanceDelegate(def, card, id);

        return card;
    }

    //==================================================================================
    public string CardTypeFromDefinitionType(Type tDef)
    {
        // Strips every "Definition" from the type name, e.g. CreepCardDefinition becomes
        // CreepCard.
        string tDefString = tDef.ToString();
        string cardType = tDefString.Replace("Definition", string.Empty);
        return cardType;
    }

    //==================================================================================
    public CardDefinition CardDefinition(string friendlyID)
    {
        // Searches containers in registration order and returns the first match, so creep, hero
        // and tower IDs resolve from their own containers rather than the combined game-card one.
        for (int i = 0, iCount = this.cardDefinitionContainers.Count; i < iCount; ++i)
        {
            var def = this.cardDefinitionContainers[i];

            // Each container also tries its "_0" fallback, so an exact ID in a later container can
            // lose to a level-zero match in an earlier one.
            var cardDef = def.CardDefinition<CardDefinition>(friendlyID);
            if (cardDef != null)
            {
                return cardDef;
            }
        }

        return null;
    }

    public T CardDefinition<T>(string friendlyID) where T : CardDefinition
    {
        // Looks only in this class's container; throws KeyNotFoundException if that class was
        // never registered.
        return this.cardDefinitionTypeToCardDefinitionMaps[typeof(T)].CardDefinition<T>(friendlyID);
    }

    //==================================================================================
    public string CardTypeFromFriendlyID(string fid)
    {
        // An empty string signals an unknown ID.
        var def = this.CardDefinition(fid);
        if (def != null)
        {
            return def.cardType;
        }

        return string.Empty;
    }

    //==================================================================================
    public string InternalIDToFriendlyID(MetaID id)
    {
        var card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(id);
        if (card == null)
        {
            return string.Empty;
        }

        return card.FID;
    }

    //==================================================================================
    public MetaCard InstanceCardFromDefinition(CardDefinition def, object initialiser)
    {
        if(def == null)
        {
            return null;
        }

        var tDef = def.GetType();
        var cardType = this.CardTypeFromDefinitionType(tDef);

        // Each new instance gets a fresh debug ID before the delegate fills it in.
        MetaCard mCard = new MetaCard
        {
            IID = this.DEBUG_GetFreeInternalID()
        };

        // Looked up by the definition's runtime class, the same key RegisterCardDefinitions used.
        mCard = cardDefinitionTypeToCardDefinitionMaps[def.GetType()].CardInstanceDelegate(def, mCard, initialiser);

        return mCard;
    }

    //==================================================================================
    public string CardTitleText(MetaID internalID)
    {
        // The card comes from the player's profile; the MetaCard overload returns the fixed error
        // text whatever is found.
        var card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
        return CardTitleText(card);
    }

    //==================================================================================
    public string CardTitleText(MetaCard card)
    {
        // Returns the fixed error text for any card; the friendly-ID and internal-ID overloads all
        // end here.
        return "??error??";
    }

    //==================================================================================
    public string CardTitleText(string friendlyID)
    {
        var card = DummyCardFromFriendlyID(friendlyID);
        if (card == null)
        {
            return "??error??";
        }

        return CardTitleText(card);
    }

    //==================================================================================
    public string CardTitleAndValueText(string friendlyID)
    {
        var card = DummyCardFromFriendlyID(friendlyID);
        if (card == null)
        {
            return "??error??";
        }

        // With an amount suffix, e.g. "gold:25", the amount goes before the title; int.Parse
        // rewrites it, so "gold:007" shows 7.
        string[] parts = friendlyID.Split(new char[] { ':' });

        // No amount given: just the title.
        if (parts.Length == 1)
        {
            return CardTitleText(card);
        }

        var cardTitleText = int.Parse(parts[1]) + " " + CardTitleText(card);

        return cardTitleText;
    }

    //==================================================================================
    public string CardBodyText(MetaID internalID)
    {
        var card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
        return CardBodyText(card);
    }

    //==================================================================================
    public string CardBodyText(string friendlyID)
    {
        var card = DummyCardFromFriendlyID(friendlyID);
        if (card == null)
        {
            return "??error??";
        }

        return CardBodyText(card);
    }

    //==================================================================================
    public string CardBodyText(MetaCard card)
    {
        return "??error??";
    }

    //==================================================================================
    private string GenericCardTitleText(MetaCard card)
    {
        // The text key is CTITLE_ plus the friendly ID, e.g. CTITLE_archer_0; the body uses CBODY_
        // the same way.
        return TextManager.Msg("CTITLE_" + card.FID);
    }

    //==================================================================================
    private string GenericCardBodyText(MetaCard card)
    {
        return TextManager.Msg("CBODY_" + card.FID);
    }

    //==================================================================================
    public Color CardColor(MetaID internalID)
    {
        var card = MonoSingletonAuto<ProfileManager>.Instance.FindCard(internalID);
        return CardColor(card);
    }

    //==================================================================================
    public Color CardColor(string friendlyID)
    {
        var card = DummyCardFromFriendlyID(friendlyID);
        if (card == null)
        {
            // Unknown IDs get the same fixed colour that the MetaCard overload returns.
            return new Color(1.0f, 0.5f, 0.0f, 1f);
        }

        return CardColor(card);
    }

    //==================================================================================
    public Color CardColor(MetaCard card)
    {
        return new Color(1.0f, 0.5f, 0.0f, 1f);
    }

    //==================================================================================
    private MetaID DEBUG_GetFreeInternalID()
    {
        // Every internal ID handed out by this manager comes from MetaID.DebugFreeID.
        return MetaID.DebugFreeID();
    }

    //==================================================================================
    public Dictionary<string, string> StringPairsToMap(IEnumerable<string> pairs)
    {
        // Keeps only entries with exactly one colon, e.g. "a:b" maps a to b while "a" and "a:b:c"
        // are skipped; a repeated key keeps its last value.
        Dictionary<string, string> dict = new Dictionary<string, string>(StringComparer.Ordinal);

        foreach (var pair in pairs)
        {
            string[] both = pair.Split(new char[] { ':' });
            if (both.Length == 2)
            {
                dict[both[0]] = both[1];
            }
        }

        return dict;
    }
}

//==================================================================================
public static class ServerDataExtensions
{
    //==================================================================================
    public static void RequestDataFile2(this ServerDataManager mgr, string file, ServerDataManager.ServerResponseDataFile del)
    {
        // Wraps the raw file text as the value of a data property, e.g. [1,2] becomes an object
        // whose data field is [1,2], so a top-level array or scalar can be read as a field of an
        // object.
        mgr.RequestDataFile(file, (string json) =>
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{\n\t\"data\":\n");
            builder.Append(json);
            builder.Append("\n}");

            json = builder.ToString();
            del(json);
        });
    }
}
