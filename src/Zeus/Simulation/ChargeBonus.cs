/*
 * Gives a unit a speed and damage bonus once it has spent TimeUntilCharge milliseconds out of
 * combat. The bonus is removed when the unit is frozen or takes enough damage. Each Tick either
 * counts down a freeze, restarts the timer while in combat, or adds the tick length and enables
 * the bonus once the time is reached. Bonuses are written to the ChargeBonus slot of the movement
 * and combat BonusValue objects, and the listener hears only when the on/off state flips.
 */
using System;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
    public class ChargeBonus : IBonus, IDamageListener, ITickable
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ChargeBonus));

        private readonly SimCombatant combatant;
        private readonly ChargeBonusData chargeBonusData;

        /// <summary>
        /// Tracks whether the listener was last told the bonus is on, so syncs happen only on
        /// changes.
        /// </summary>
        private bool hasBonusBeenSent;
        private int damageTakenWhileCharging;
        private int stopForTicks;
        private int currentTime;

        public ChargeBonus(SimCombatant combatant, ChargeBonusData chargeBonusData)
        {
            this.combatant = combatant;
            this.chargeBonusData = chargeBonusData;
        }
        
        public void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            const bool COMBAT = true;
            
            // While frozen, the bonus is forced off on every tick and the charge timer is held at
            // zero.
            if (stopForTicks > 0)
            {
                stopForTicks--;
                DisableBonus(listener);
                return;
            }

            bool inCombat = combatant.Combat != null 
                            && combatant.SyncCombat.IsInCombat == COMBAT;

            // A single in-combat tick restarts the wait, so the whole TimeUntilCharge must pass
            // out of combat without a break. A bonus that is already on is not removed here.
            if (inCombat)
            {
                currentTime = 0;
                return;
            }

            currentTime += ActionCommandQueue.TimeDeltaMillis;

            // After the threshold, EnableBonus runs on every out-of-combat tick; it rewrites the
            // same slot values but syncs only the first time.
            if (currentTime >= chargeBonusData.TimeUntilCharge)
            {
                EnableBonus(listener);
            }
        }

        /// <summary>
        /// Also resets the charge timer and the damage tally, so charging restarts from zero after
        /// a freeze or an interruption.
        /// </summary>
        public void DisableBonus(ICombatEventListener listener)
        {
            if (combatant.Movement != null)
            {
                combatant.Movement.SpeedBonus.UpdateBonusValue(
                    BonusValue.BonusValueSlot.ChargeBonus, 0.0f);
            }
            if (combatant.Combat != null)
            {
                combatant.Combat.DamageBonus.UpdateBonusValue(
                    BonusValue.BonusValueSlot.ChargeBonus, 0.0f);
            }
            
            currentTime = 0;
            damageTakenWhileCharging = 0;

            if (hasBonusBeenSent)
            {
                hasBonusBeenSent = false;
                Sync(listener);
            }
        }

        private void EnableBonus(ICombatEventListener listener)
        {
            if (combatant.Movement != null)
            {
                combatant.Movement.SpeedBonus.UpdateBonusValue(
                    BonusValue.BonusValueSlot.ChargeBonus, chargeBonusData.SpeedBonus);
            }
            if (combatant.Combat != null)
            { 
                combatant.Combat.DamageBonus.UpdateBonusValue(
                    BonusValue.BonusValueSlot.ChargeBonus, chargeBonusData.DamageModifierBonus);
            }

            if (!hasBonusBeenSent)
            {
                hasBonusBeenSent = true;
                damageTakenWhileCharging = 0;
                Sync(listener);
            }
        }
         
        /// <summary>
        /// Sends each BonusValue's summed Value, which includes other slots such as BoostSpell, not
        /// just the charge share.
        /// </summary>
        private void Sync(ICombatEventListener listener)
        {
            if (combatant.Movement != null)
            {
                float value = combatant.Movement.SpeedBonus.Value;
                listener.OnBonusUpdated(combatant.id, Messaging.BonusType.MoveSpeed, value);
            }

            if (combatant.Combat != null)
            {
                float value = combatant.Combat.DamageBonus.Value;
                listener.OnBonusUpdated(combatant.id, Messaging.BonusType.Damage, value);
            }
        }

        /// <summary>
        /// Keeps the longer of the current and requested freeze, so a shorter freeze never cuts an
        /// existing one short.
        /// </summary>
        public void StopForTicks(int ticksFrozen)
        {
            stopForTicks = Math.Max(ticksFrozen, stopForTicks);
        }

        /// <summary>
        /// Damage adds up whether or not the bonus is active, and the tally resets on every enable
        /// and disable. Example: with InterruptionDamage 100 and Interruptible set, hits of 60 and
        /// 50 reach 110 and disable the bonus.
        /// </summary>
        public void OnDamageTaken(ICombatEventListener listener, int damage)
        {
            damageTakenWhileCharging += damage;
            if (damageTakenWhileCharging > chargeBonusData.InterruptionDamage 
                && chargeBonusData.Interruptible)                                               
            {
                logger.InfoFormat("Charge interrupted: unit {0} took {1} damage",
                    combatant.id, damageTakenWhileCharging);
                DisableBonus(listener);
            }
        }
    }
}
