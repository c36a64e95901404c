/*
 * Holds design data parsed from one JSON document, both as typed lists per category and as a
 * lookup keyed by data type and then by id. SetDesignData clears the lists and loads each named
 * array in a fixed order through LoadJsonDataIntoDatabase. That method replaces the type's
 * dictionary, stores each entry under its Id and then runs a per-entry callback. Obstacles are
 * linked against the database as they load, so only the types loaded before them are present. Maps
 * are linked last, once every array is in. GetDatabaseEntry and IsValidCardId read the lookup, so
 * SetDesignData must run before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using WyrmTale;
using Zeus.Gameplay;

namespace Zeus.Simulation.Data
{
    public class DesignDataLite : IDesignDataLite
    {
        public DesignDataLite()
        {
        }

        private static readonly ILog logger = LogManager.GetLogger(typeof(DesignDataLite));

        /// <summary>
        /// Outer key is the model type, inner key is the entry's Id. A later entry with the same Id
        /// overwrites the earlier one.
        /// </summary>
        private Dictionary<Type, Dictionary<int, JsonData>> database =
            new Dictionary<Type, Dictionary<int, JsonData>>();

        private List<CardData> allCards = new List<CardData>();
        private List<MapData> allMaps = new List<MapData>();
        private List<UnitData> allTroops = new List<UnitData>();
        private List<TowerData> allTowers = new List<TowerData>();
        private List<GameData> allGameConfigs = new List<GameData>();
        private List<HeroData> allHeros = new List<HeroData>();
        private List<SpellData> allSpells = new List<SpellData>();

        public List<CardData> AllCards => allCards;

        public List<UnitData> AllTroops => allTroops;

        public List<TowerData> AllTowers => allTowers;

        public List<MapData> AllMaps => allMaps;

        public List<GameData> AllGameConfigs => allGameConfigs;
        public List<HeroData> AllHeroes => allHeros;
        public List<SpellData> AllSpells => allSpells;

        public void SetDesignData(JSON designDataJson)
        {
            allCards.Clear();
            allMaps.Clear();
            allGameConfigs.Clear();
            allTroops.Clear();
            allTowers.Clear();
            allHeros.Clear();
            allSpells.Clear();

            // The order matters: obstacles link while games, troops, spells, towers and cards are
            // already stored, but maps and heroes are not yet.
            LoadJsonDataIntoDatabase(designDataJson, "games", () => new GameData(),
                (GameData game) => { allGameConfigs.Add(game); });
            LoadJsonDataIntoDatabase(designDataJson, "troops", () => new UnitData(),
                (UnitData troop) => { allTroops.Add(troop); });
            LoadJsonDataIntoDatabase(designDataJson, "spells", () => new SpellData(),
                (SpellData spell) => { allSpells.Add(spell); });
            LoadJsonDataIntoDatabase(designDataJson, "towers", () => new TowerData(),
                (TowerData tower) => { allTowers.Add(tower); });
            LoadJsonDataIntoDatabase(designDataJson, "cards", () => new CardData(),
                (CardData card) => { allCards.Add(card); });
            LoadJsonDataIntoDatabase(designDataJson, "obstacles", () => new ObstacleData(),
                (ObstacleData obstacle) => { obstacle.Link(database); });
            LoadJsonDataIntoDatabase(designDataJson, "maps", () => new MapData(), (MapData map) => { allMaps.Add(map); });
            LoadJsonDataIntoDatabase(designDataJson, "heroes", () => new HeroData(), 
                (HeroData hero) => { AllHeroes.Add(hero); });
            


            // Maps link only after every array, heroes included, has been loaded.
            for (int i = 0; i < allMaps.Count; i++)
            {
                allMaps[i].Link(database);
            }
        }

        /// <summary>
        /// Returns null in three cases: the type was never loaded (the only case that logs), the id
        /// is absent, or the stored entry is not a JsonDataType (the as cast fails).
        /// </summary>
        public JsonDataType GetDatabaseEntry<JsonDataType>(int id) where JsonDataType : JsonData
        {
            Type dataType = typeof(JsonDataType);
            if (!database.ContainsKey(dataType))
            {
                logger.Error($"Tried to get Datatype from Design data thats not in {dataType.Name}");
                return null;
            }

            if (database[dataType].TryGetValue(id, out JsonData entry))
            {
                return entry as JsonDataType;
            }

            return null;
        }
        
        public bool IsValidCardId(int cardId)
        {
            // Requires SetDesignData to have run. Before that there is no CardData dictionary, and
            // the indexer throws KeyNotFoundException.
            return database[typeof(CardData)].ContainsKey(cardId);
        }

        private void LoadJsonDataIntoDatabase<T>(JSON json, string arrayName, Func<T> newDataModel, Action<T> onDeserialized)
            where T : JsonDataConfiguration
        {
            // A fresh dictionary on each call means reloading drops every old entry of this type.
            database[typeof(T)] = new Dictionary<int, JsonData>();
            JSON[] jsonArray = json.ToArray<JSON>(arrayName);
            for (int i = 0; i < jsonArray.Length; i++)
            {
                T tower = newDataModel();
                tower.FromJson(jsonArray[i]);
                database[typeof(T)][tower.Id] = tower;

                // The callback runs after the entry is stored, so a callback that reads the
                // database can already see it.
                onDeserialized?.Invoke(tower);
            }
        }
    }
}
