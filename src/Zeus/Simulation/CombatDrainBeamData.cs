/*
 * Holds the settings for a draining beam attack, filled from data, with each property exposed
 * through its attribute under a key and a default value. The tick counts, damage and hitpoint
 * values are whole numbers, the range is an ellipse, and two tag sets limit which drained units
 * give healing.
 */
namespace Zeus.Simulation
{
    public class CombatDrainBeamData : JsonData
    {
        #region Properties
    
        [ShowUnityProperty("initialTicks", "0")]
        public int InitialTicks { get; protected set; }
        
        [ShowUnityProperty("initialDamage", "0")]
        public int InititalDamge { get; protected set; }

        [ShowUnityProperty("chargeTime", "50")]
        public int ChargeTime { get; protected set; }
        
        [ShowUnityProperty("chargeDamage", "10")]
        public int ChargedDamage { get; protected set; }
        
        [ShowUnityProperty("hitpointsAdditive", "10")]
        public int HitpointsAdditive { get; protected set; }

        [ShowUnityProperty("damageIntervalTicks", "0")]
        public int DamageIntervalTicks { get; protected set; }
        
        [ShowUnityProperty("maximumRange", "10000,10000")]
        public GridVector MaximumRange { get; protected set; }

        /// <summary>
        /// The two tag sets have public setters, unlike the other properties here, so code outside
        /// this class can replace them after the data is read.
        /// </summary>
        [ShowUnityProperty("blacklistHeal", "", "Never heal when draining units with at least one of those tags")]
        public TagSet BlacklistHeal { get; set; }
        
        [ShowUnityProperty("whitelistHeal", "", "Only heal when draining units with at least one of those tags")]
        public TagSet WhitelistHeal { get; set; }

        #endregion
        #region Constructors

        public CombatDrainBeamData()
        {}

        #endregion
        #region BaseClass Overrides
        #endregion
        #region Methods
        #endregion
    }
}
