
/*
 * Holds settings for two effects tied to a troop's death: area damage around it, and spawning more
 * troops. AOEDeathDamageData keeps separate damage values for units and for structures, with a
 * range ellipse and tag whitelist and blacklist to pick victims. DeathActionSpawnTroopData names a
 * troop and how many to spawn.
 */
namespace Zeus.Simulation
{
    public class AOEDeathDamageData : JsonData
    {
        #region Properties

        [ShowUnityProperty("rangeEllipse", "100,100", "The distance from this troop other things will get Damage")]
        public GridVector RangeEllipse { get; set; }
        
        [ShowUnityProperty("damage", "1", "The amount of AOE Damage that will be dealt")]
        public int Damage { get; set; }
        
        [ShowUnityProperty("damageStructures", "1", "The amount of AOE Damage that will be dealt to Structures")]
        public int DamageStructures { get; set; }

        [ShowUnityProperty("whitelist", "", "Only hit units with  at least one of those tags")]
        public TagSet Whitelist { get; set; }

        
        [ShowUnityProperty("blacklist", "", "Never hit units with at least one of those tags")]
        public TagSet Blacklist { get; set; }
        #endregion
        #region Constructors

        public AOEDeathDamageData()
        {}

        #endregion
        #region BaseClass Overrides
        #endregion
        #region Methods
        #endregion
    }
    
    public class DeathActionSpawnTroopData : JsonData
    {
        #region Properties

        /// <summary>
        /// The id is picked from the "troops" table of the "design" data, so it has to match a row
        /// there.
        /// </summary>
        [ShowUnityPropertyTableSelection("design", "troops", "troopId", null, "The Troop to spawn.")]
        public int TroopId { get; set; }

        [ShowUnityProperty("amount", "1", "The amount of troops to spawn.")]
        public int Amount { get; set; }

        #endregion
        #region Constructors

        public DeathActionSpawnTroopData()
        {}

        #endregion
        #region BaseClass Overrides
        #endregion
        #region Methods
        #endregion
    }
}
