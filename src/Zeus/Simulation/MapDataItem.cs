/*
 * Describes one tower placed on a map: which faction owns it, where it stands, which tower to
 * spawn and on which layer. Faction, tower id and layer default to 1.
 */
namespace Zeus.Simulation
{
    public class MapDataItem : JsonData
    {
        #region Properties
        
        [ShowUnityProperty("faction", "1", "Which faction this map item belongs to")]
        public int faction { get; set; }
        
        /// <summary>
        /// Its default is passed as null, while the other properties here default to "1".
        /// </summary>
        [ShowUnityProperty("position", null, "Where this tower is at")]
        public GridVector position { get; set; }
        
        [ShowUnityProperty("towerID", "1", "Which tower to Spawn")]
        public int towerID { get; set; }
        
        [ShowUnityProperty("layerID", "1", "Which layer to put the tower on")]
        public int layerID { get; set; }
        #endregion

        #region Constructors

        public MapDataItem()
        {}

        #endregion
    }
}
