/*
 * Declares the design data lookup, with one list per kind of entry (cards, maps, game configs,
 * towers, troops, heroes and spells) filled from a WyrmTale JSON object, plus a typed lookup of a
 * single entry by id and a card id check.
 */
using System.Collections.Generic;
using WyrmTale;
using Logger = UnityEngine.Debug;

namespace Zeus.Simulation.Data
{
    /// <summary>
    /// Serves as a lookup of <see cref="GameplayData"/> entries indexed by ID.
    /// </summary>
    public interface IDesignDataLite
    {
        List<CardData> AllCards { get; }
        List<MapData> AllMaps { get; }
        List<GameData> AllGameConfigs { get; } 
        List<TowerData> AllTowers { get; }
        List<UnitData> AllTroops { get; } 
        List<HeroData> AllHeroes { get; }
        List<SpellData> AllSpells { get; }

        void SetDesignData(JSON designDataJson);

        /// <summary>
        /// The type parameter picks which JsonData subtype comes back for the given id.
        /// </summary>
        JsonDataType GetDatabaseEntry<JsonDataType>(int id) where JsonDataType : JsonData;
        bool IsValidCardId(int cardId);
    }
}
