/*
 * Holds settings for a melee attack. It covers the wait before the first hit, the time from a hit
 * to the next animation and from animation start to damage, and separate damage values for units
 * and for structures, both default 5. CombatRange is the unit's reach ellipse, and two tag sets
 * filter victims.
 */
namespace Zeus.Simulation
{
    public class MeleeCombatData : JsonData
    {
        #region Interface

        [ShowUnityProperty("initalWait", "5", "How long this unit waits until first dealing damage when entering melee range")]
        public int InititalWait { get; protected set; }
        
        [ShowUnityProperty("timeTillAnimation", "10", "Time in Milliseconds from Damage till new Attack Animation")]
        public int TimeTillAnimation { get; protected set; }

        [ShowUnityProperty("timeTillDamage", "10", "Time in Milliseconds from Animation Start till Damage.")]
        public int TimeTillDamage { get; protected set; }

        [ShowUnityProperty("damage", "5", "How much damage per attack this unit deals")]
        public int DamagePerAttack { get; protected set; }
        
        [ShowUnityProperty("damageStructures", "5", "How much damage per attack this unit deals to Structures")]
        public int DamagePerAttackStructures { get; protected set; }

        [ShowUnityProperty("combatRange", "100,100", "Elliptical range of the unit.")]
        public GridVector CombatRange { get; protected set; }

        /// <summary>
        /// AoeWhitelist and AoeBlacklist are read from the same keys, filterTags and
        /// filterTagsBlacklist, as MeleeAoeCombatData's Whitelist and Blacklist.
        /// </summary>
        [ShowUnityProperty("filterTags", "", "Limit victims to these tags")]
        public TagSet AoeWhitelist { get; protected set; }

        [ShowUnityProperty("filterTagsBlacklist", "", "Limit victims to these tags")]
        public TagSet AoeBlacklist { get; protected set; }
        #endregion
        #region Constructors

        public MeleeCombatData()
        {}

        #endregion 
    }
}
