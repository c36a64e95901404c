/*
 * Drains a target with a beam whose damage ramps up while the same victim is held. Each hit also
 * heals the owner when the victim's tags pass the heal lists. Tick fetches a ranged target and
 * calcEffect advances charge and periodic damage. On each change of state or target, Tick toggles
 * the listener visual and reports attacking or stopped to SyncCombat. A freeze pauses the beam
 * without clearing its charge.
 */
using System;
using System.Linq;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class CombatDrainBeam : ICombat, ITickable
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger (typeof (CombatDrainBeam));
		private CombatDrainBeamData combatDrainBeamData;
		private SimCombatant simCombatant;
		private int ticksFrozen;
		private int activeForTicks;
		private int lastTargetID;
		private bool effectActive;
		private int runningForTicks;

		public CombatDrainBeam (SimCombatant simCombatant, CombatDrainBeamData combatDrainBeamData)
		{
			this.simCombatant           = simCombatant;
			this.combatDrainBeamData     = combatDrainBeamData;

			this.DamageBonus            = new BonusValue ();
		}

		public bool IsInCombat {
			get {
				return effectActive;
			}
		}

		public bool IsFrozen {
			get { return ticksFrozen > 0; }
		}

		public bool IsWindingDown { get; set; }

		public TagSet Whitelist {
			get { return null; }
		}

		public TagSet Blacklist {
			get { return null; }
		}
		public BonusValue DamageBonus { get; private set; }

		public GridVector Range {
			get { return combatDrainBeamData.MaximumRange; }
		}

		public bool IsForcelyOverridden { get; set; }

		public void Set(ICombat original) {
			var riend = original as CombatDrainBeam;
			// Copies only the remaining freeze and the charge progress; the target, hit timer and
			// visual state of this instance stay as they are.
			ticksFrozen = riend.ticksFrozen;
			activeForTicks = riend.activeForTicks;
		}

		public void StopForTicks (int ticksFrozen)
		{
			// The freeze only extends the countdown; charge progress in activeForTicks survives
			// it, and the hit timer is cleared per frozen tick in calcEffect.
			this.ticksFrozen = Math.Max (this.ticksFrozen, ticksFrozen);
		}

		public void Tick (ZeusGameState state, ICombatEventListener listener) {
			if (simCombatant.IsInactiveBackTower () || IsForcelyOverridden) {
				return;
			}

			var oldTarget = lastTargetID;

			var victim = simCombatant.Targeting.GetRangedCombatTarget(state);

			var newEffect = calcEffect (victim, state, listener);

			var changedTarget = oldTarget != lastTargetID;

			if (newEffect && (!effectActive || changedTarget)) {
				if (listener != null) {
					listener.ShowDrainBeamEffect (simCombatant.id, victim.id);
				}

				effectActive = true;
				// SyncCombat hears about a start or retarget here and about a stop below, never on
				// ticks where nothing changed.
				simCombatant.SyncCombat.NotifyAttacking ();
			} else if (!newEffect && effectActive) {
				if (listener != null) {
					listener.StopDrainBeamEffect (simCombatant.id);
				}

				effectActive = false;
				simCombatant.SyncCombat.NotifyStoppedAttacking ();
			}
		}

		private bool calcEffect(SimCombatant victim, ZeusGameState state, ICombatEventListener listener) {
			if (ticksFrozen > 0) {
				ticksFrozen--;
				// The hit timer restarts while frozen or targetless, so the first hit afterwards
				// waits a full interval again.
				runningForTicks = 0;
				return false;
			}

			if (victim == null) {
				lastTargetID = 0;
				runningForTicks = 0;
				return false;
			}

			if (victim.id != lastTargetID) {
				lastTargetID = victim.id;
				activeForTicks = 0;
				runningForTicks = 0;
			}

			// Example with InitialTicks 0, ChargeTime 4, InititalDamge 5, ChargedDamage 10:
			// successive ticks give 5, 7 (7.5 truncated), 10, 12 and then 15 from the fifth tick
			// on, before DamageBonus.
			var activeTicks = activeForTicks - combatDrainBeamData.InitialTicks;
			activeForTicks++;

			if (activeTicks > combatDrainBeamData.ChargeTime) {
				activeTicks = combatDrainBeamData.ChargeTime;
			}

			var chargePercentage = (float)activeTicks / (float)combatDrainBeamData.ChargeTime;

			var damage = (int)(combatDrainBeamData.InititalDamge + chargePercentage * combatDrainBeamData.ChargedDamage);
			damage = (int)DamageBonus.ValuePercent (damage);


			if (damage <= 0) {
				return false;
			}

			runningForTicks++;
			// Every DamageIntervalTicks + 1 ticks the victim is damaged. If the victim's tags
			// match WhitelistHeal/BlacklistHeal, the owner also gains a flat HitpointsAdditive,
			// with the percentage part of Heal at 0.
			if (runningForTicks > combatDrainBeamData.DamageIntervalTicks) {
				runningForTicks = 0;

				if (victim.Hitpoints != null) {
					victim.Hitpoints.TakeDamage (state, listener, damage);
				}

				if (simCombatant.Hitpoints != null &&
					victim.GetCombatantData().Tags.Match(combatDrainBeamData.WhitelistHeal, combatDrainBeamData.BlacklistHeal)) {

					simCombatant.Hitpoints.Heal (state, listener, combatDrainBeamData.HitpointsAdditive, 0);
				}
			}

			return true;
		}

		public bool IsTargetInRange (ZeusGameState state)
		{
			return simCombatant.Targeting.GetRangedCombatTarget (state) != null;
		}
	}
}
