/*
 * Holds the settings for a timed charge bonus: a delay, a speed bonus, a damage-modifier bonus and
 * an optional damage threshold that interrupts the charge.
 */
namespace Zeus.Simulation
{
    public class ChargeBonusData : JsonData
    {
        /// <summary>
        /// Each setter is protected, so only this type, its subclasses or reflection can assign
        /// these values.
        /// </summary>
        [ShowUnityProperty("timeUntilCharge", "1000")]
        public int TimeUntilCharge { get; protected set; }
        
        [ShowUnityProperty("speedBonus", "0")]
        public float SpeedBonus { get; protected set; }

        [ShowUnityProperty("damageModifierBonus", "1")]
        public int DamageModifierBonus { get; protected set; }
        
        [ShowUnityProperty("interruptible", "false", "can the charge be interrupted")]
        public bool Interruptible { get; protected set; }
        
        [ShowUnityProperty("interruptionDamage", "0", "how much damage the unit need to take for the charge to be interrupted")]
        public int InterruptionDamage { get; protected set; }
    }
}
