using System.Collections.Generic;
using WyrmTale;
using Zeus.Simulation;
using Zeus.Simulation.Data;

namespace Data
{
    /// <summary>
    /// The battle's design data on the client (cards, troops, towers, heroes, maps: data file design.json), the
    /// cards by id, and the debug settings of the battle connection. The asset loader is handed the design data it
    /// preloads a battle's assets from.
    /// </summary>
    public class DataStore : MonoSingletonAuto<DataStore>
    {
        public const string DataFile = "design.json";

        private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataStore));

        private DesignDataLite gameData = new DesignDataLite();
        private Dictionary<int, CardData> cardLookupTable = new Dictionary<int, CardData>();
        private readonly DebugSettings debugSettings = new DebugSettings();

        public DesignDataLite GameData
        {
            get { return gameData; }
        }

        public Dictionary<int, CardData> CardLookupTable
        {
            get { return cardLookupTable; }
        }

        public DebugSettings DebugSettings
        {
            get { return debugSettings; }
        }

        //==================================================================================
        public int EnumerateData()
        {
            return 1;
        }

        //==================================================================================
        public void LoadData()
        {
            MonoSingletonAuto<ServerDataManager>.Instance.RequestDataFile(DataFile, (string data) =>
            {
                SetDesignData(data);
            });
        }

        /// <summary>Reads the design data from its JSON text.</summary>
        public void SetDesignData(string json)
        {
            var design = new DesignDataLite();
            design.SetDesignData(new JSON { serialized = json });

            var lookup = new Dictionary<int, CardData>(design.AllCards.Count);
            foreach (var card in design.AllCards)
            {
                lookup[card.Id] = card;
            }

            gameData = design;
            cardLookupTable = lookup;
            MonoSingletonAuto<Zeus.AssetLoader>.Instance.UpdateDesignData(design);

            Logger.InfoFormat("[SDATA] Design data: {0} cards, {1} troops, {2} towers, {3} heroes, {4} spells, {5} maps",
                design.AllCards.Count, design.AllTroops.Count, design.AllTowers.Count, design.AllHeroes.Count,
                design.AllSpells.Count, design.AllMaps.Count);
        }
    }
}
