/*
 * Holds settings for an attack that fires missiles. These are launch timing, the missile class to
 * create, speed and damage, area and spread ellipses, a view prefab, ammo and reload, and a troop
 * to spawn. Type holds a class rather than a plain value: its attribute names AMissile and gives
 * "Zeus.Simulation.MissileTarget" as the default. Shots, MissileRangeEllipse and MinRangeEllipse
 * carry no description and default to 1 and to 100 by 100.
 */
using System;

namespace Zeus.Simulation
{
    public class MissileData : JsonData
    {
        #region Properties

        [ShowUnityProperty("timeTillAnimation", "1000", "The missile launch frequency in milliseconds (will be rounded up to gameticks)")]
        public int TimeTillAnimation { get; protected set; }
        
        [ShowUnityProperty("timeTillLaunch", "10", "Time in Milliseconds from Animation Start till Launch of Missile.")]
        public int TimeTillLaunch { get; protected set; }

        /// <summary>
        /// System.Type from the using above; the stored value is a class, not an instance of it.
        /// </summary>
        [ShowType(typeof(AMissile), "missileType", "Zeus.Simulation.MissileTarget", "The type of the Missile")]
        public Type Type { get; protected set; }

        [ShowUnityProperty("missileAoeTargets", "", "Only hit units with at least one of these tags")]
        public TagSet AoeWhitelist { get; protected set; }

        [ShowUnityProperty("missileAoeTargetsBlacklist", "", "Never hit units with one of these tags")]
        public TagSet AoeBlacklist { get; protected set; }

        /// <summary>
        /// A float, while Damage is an integer, so a fractional speed such as 12.5 can be stored.
        /// </summary>
        [ShowUnityProperty("missileSpeed", "20", "How fast the towers projectiles move")]
        public float Speed { get; protected set; }
        
        [ShowUnityProperty("missileDamage", "1", "How much Damage Missiles do")]
        public int Damage { get; protected set; }

        [ShowUnityProperty("missileAoERangeEllipse", "100,100", "How big the AoE range for missiles is")]
        public GridVector AoeRangeEllipse { get; set; }
        
        [ShowUnityProperty("missileAoESpreadEllipse", "100,100", "How spread are the projectiles")]
        public GridVector AoeSpreadEllipse { get; set; }

        /// <summary>
        /// The value is chosen from .prefab files under Assets/Resources/Missiles.
        /// </summary>
        [ShowUnityPropertyFileSelection("Assets/Resources/Missiles", "*.prefab", false, false, "view")]
        public string ViewPrefab { get; protected set; }

        [ShowUnityProperty("reloadAnimation", "", "An optional reload animation")]
        public string ReloadAnimation { get; protected set; }

        [ShowUnityProperty("ammo", "0", "The total ammo this unit has before reloading.")]
        public int Ammo { get; protected set; }

        [ShowUnityProperty("reloadTime", "0", "The reload time after the missiles have spent.")]
        public int ReloadTime { get; protected set; }

        /// <summary>
        /// SpawnTroopID, SpawnTroopCount and SpawnTroopLevel all default to 0, and the id is a
        /// plain number rather than a pick from the troops table.
        /// </summary>
        [ShowUnityProperty("spawnTroopID", "0", "ID of the unit to spawn.")]
        public int SpawnTroopID { get; protected set; }

        [ShowUnityProperty("troopCount", "0", "How many units to spawn.")]
        public int SpawnTroopCount { get; protected set; }

        [ShowUnityProperty("troopLevel", "0", "Level of the units to spawn.")]
        public int SpawnTroopLevel { get; protected set; }
        
        [ShowUnityProperty("shots", "1")]
        public int Shots { get; protected set; }
        
        [ShowUnityProperty("missileRangeEllipse", "100,100")]
        public GridVector MissileRangeEllipse { get; protected set; }
        
        [ShowUnityProperty("minRangeEllipse", "100,100")]
        public GridVector MinRangeEllipse { get; protected set; }
        #endregion
        #region Constructors

        public MissileData()
        {}
        #endregion
    }
}
