/*
 * Holds settings for a melee attack that damages an area. It covers the wait before the first hit,
 * the time from a hit to the next animation and from animation start to damage, the damage per
 * attack, and the area's shape, size and angle. Tag filters pick the victims, and CombatRange is a
 * separate ellipse for the unit's own reach.
 */
using System;

namespace Zeus.Simulation
{
    public class MeleeAoeCombatData : JsonData
    {
        /// <summary>
        /// The members have no explicit values, so CircleAroundAttacker is 0 and CircleAroundVictim
        /// is 1; the areaType default "0" matches CircleAroundAttacker.
        /// </summary>
        public enum AreaType { CircleAroundAttacker, CircleAroundVictim }

        #region Properties

        [ShowUnityProperty("initalWait", "5", "How long this unit waits until first dealing damage when entering melee range")]
        public int InititalWait { get; protected set; }

        [ShowUnityProperty("timeTillAnimation", "10", "Time in Milliseconds from Damage till new Attack Animation")]
        public int TimeTillAnimation { get; protected set; }

        [ShowUnityProperty("timeTillDamage", "10", "Time in Milliseconds from Animation Start till Damage.")]
        public int TimeTillDamage { get; protected set; }

        [ShowUnityProperty("damage", "5", "How much damage per attack this unit deals")]
        public int DamagePerAttack { get; protected set; }

        [ShowUnityProperty("areaType", "0", "The shape ")]
        public AreaType Type { get; protected set; }

        [ShowUnityProperty("rangeEllipse", "100,100", "Elliptical of the affected area")]
        public GridVector RangeEllipse { get; set; }

        [ShowUnityProperty("angle", "90", "Angle of the affected area, only used for cones")]
        public int Angle { get; protected set; }

        [ShowUnityProperty("filterTags", "", "Limit victims to these tags")]
        public TagSet Whitelist { get; protected set; }

        [ShowUnityProperty("filterTagsBlacklist", "", "Limit victims to these tags")]
        public TagSet Blacklist { get; protected set; }
        
        [ShowUnityProperty("combatRange", "100,100", "Elliptical range of the unit.")]
        public GridVector CombatRange { get; protected set; }
        #endregion
        #region Constructors

        public MeleeAoeCombatData()
        {}

        #endregion 
    }
}
