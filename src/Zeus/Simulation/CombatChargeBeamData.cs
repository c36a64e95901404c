/*
 * Holds the settings for a charging beam attack: starting ticks and damage, a charge time with its
 * charged damage, a damage interval and a two-axis range.
 */
namespace Zeus.Simulation
{
    public class CombatChargeBeamData : JsonData
    {
        [ShowUnityProperty("initialTicks", "0")]
        public int InitialTicks { get; protected set; }
        
        /// <summary>
        /// The C# names InititalDamge and ChargedDamage differ from their keys initialDamage and
        /// chargeDamage, so search by key when tracing config.
        /// </summary>
        [ShowUnityProperty("initialDamage", "0")]
        public int InititalDamge { get; protected set; }
        
        [ShowUnityProperty("chargeTime", "50")]
        public int ChargeTime { get; protected set; }
        
        [ShowUnityProperty("chargeDamage", "10")]
        public int ChargedDamage { get; protected set; }

        [ShowUnityProperty("damageIntervalTicks", "0")]
        public int DamageIntervalTicks { get; protected set; }

        [ShowUnityProperty("range", "10000,10000")]
        public GridVector Range { get; protected set; }
    }
}
