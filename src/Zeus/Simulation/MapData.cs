/*
 * Describes one battle map as an array of placed obstacles, each giving an obstacle id, a layer
 * and an x, y position. Link, called with the whole loaded design database, checks every placed
 * obstacle id against the ObstacleData table and logs an error for each id it does not find; it
 * changes no data.
 */
using System.Collections.Generic;

namespace Zeus.Simulation
{
    /// <summary>
    /// A battle map: the obstacles (castles, tower plots, markers) of both factions and where they stand.
    /// </summary>
    [RegisterUnityTable(typeof(MapData), "design", "maps")]
    public class MapData : JsonDataConfiguration
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(MapData));

        #region Properties

        [ShowUnityProperty("obstacleItems", ShowUnityPropertyAttribute.SpecialFlags.emptyArray, "The obstacles placed on this map")]
        public MapItem[] ObstacleItems { get; set; }

        #endregion
        #region Constructors

        public MapData()
        {}

        #endregion
        #region Methods

        /// <summary>
        /// The database is keyed first by table type, then by entry id, and only the ObstacleData
        /// table is read here.
        /// </summary>
        public void Link(Dictionary<System.Type, Dictionary<int, JsonData>> database)
        {
            Dictionary<int, JsonData> obstacles;
            // TryGetValue leaves obstacles null when that table is missing, so every placed
            // obstacle is then logged as not found.
            database.TryGetValue(typeof(ObstacleData), out obstacles);
            foreach (MapItem item in ObstacleItems)
            {
                if (obstacles == null || !obstacles.ContainsKey(item.obstacleId))
                {
                    logger.ErrorFormat("Map {0} ({1}) places obstacle {2}, which is not in the design data.", Id, Name, item.obstacleId);
                }
            }
        }

        #endregion
        #region Nested types

        public class MapItem : JsonData
        {
            [ShowUnityPropertyTableSelection("design", "obstacles", "obstacleId", null, "Which obstacle to place")]
            public int obstacleId { get; set; }

            [ShowUnityProperty("layerId", "0", "Which layer to put the obstacle on, only layer 0 is simulated")]
            public int layerId { get; set; }

            [ShowUnityProperty("x", "0", "Where the obstacle stands on the playing field, x")]
            public int x { get; set; }

            [ShowUnityProperty("y", "0", "Where the obstacle stands on the playing field, y")]
            public int y { get; set; }
        }

        #endregion
    }
}
