/*
 * Runs a continuous beam whose damage ramps up while it stays on one target. Each Tick asks the
 * combatant's targeting for a ranged victim and lets calcEffect advance the charge and deal
 * periodic damage. It then starts or stops the listener's beam visual only when the active state
 * or the target changes. Charge, hit timing and the current target ID live in fields between
 * ticks, and a freeze wipes the charge.
 */
using System;
using Dravetor.Simulation;
using static Zeus.Gameplay.TowerUpgrade;

namespace Zeus.Simulation
{
	public class CombatChargeBeam : ICombat, ITickable
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof (CombatChargeBeam));

		private CombatChargeBeamData combatChargeBeamData;
		private SimCombatant simCombatant;
		private int ticksFrozen;
		private int activeForTicks;
		private int lastTargetID;
		private bool effectActive;
		private int runningForTicks;

		public CombatChargeBeam (SimCombatant simCombatant, CombatChargeBeamData combatChargeBeamData)
		{
			this.simCombatant           = simCombatant;
			this.combatChargeBeamData     = combatChargeBeamData;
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

		public BonusValue DamageBonus { get; private set; }

		public GridVector Range {
			get { return combatChargeBeamData.Range; }
		}

		public TagSet Whitelist {
			get { return null; }
		}

		public TagSet Blacklist {
			get { return null; }
		}

		public bool IsForcelyOverridden { get; set; }

		public void StopForTicks (int ticksFrozen)
		{
			// Keeps whichever freeze is longer, and also clears the charge and hit counters, so
			// after the freeze the beam ramps up again from zero.
			this.ticksFrozen = Math.Max (this.ticksFrozen, ticksFrozen);
			this.activeForTicks = 0;
			this.runningForTicks = 0;
		}

		public void Tick (ZeusGameState state, ICombatEventListener listener) {
			if (simCombatant.IsInactiveBackTower ()) {
				return;
			}

			if (IsForcelyOverridden) {
				return;
			}

			var oldTarget = lastTargetID;

			var victim = simCombatant.Targeting.GetRangedCombatTarget(state);

			var newEffect = calcEffect (victim, state, listener);

			// calcEffect rewrites lastTargetID, so comparing it with the value saved before the
			// call detects a retarget; a retarget while already active sends Show again for the
			// new victim.
			var changedTarget = oldTarget != lastTargetID;

			if (newEffect && (!effectActive || changedTarget)) {
				if (listener != null) {
					listener.ShowChargeBeamEffect (simCombatant.id, victim.id);
				}

				effectActive = true;
			} else if (!newEffect && effectActive) {
				if (listener != null) {
					listener.StopChargeBeamEffect (simCombatant.id);
				}

				effectActive = false;
			}
		}

		private bool calcEffect(SimCombatant victim, ZeusGameState state, ICombatEventListener listener) {
			if (ticksFrozen > 0) {
				ticksFrozen--;
				return false;
			}

			if (victim == null) {
				lastTargetID = 0;
				return false;
			}

			if (victim.id != lastTargetID) {
				lastTargetID = victim.id;
				activeForTicks = 0;
				runningForTicks = 0;
			}

			// activeTicks is negative for the first InitialTicks, so the charge starts below zero.
			// Example: InitialTicks 5, ChargeTime 10, InititalDamge 10, ChargedDamage 20 gives 10
			// + (-0.5 × 20) = 0 on the first tick, which returns false below. From the sixteenth
			// tick on one target it gives 10 + 20 = 30, before DamageBonus.
			var activeTicks = activeForTicks - combatChargeBeamData.InitialTicks;
			activeForTicks++;

			if (activeTicks > combatChargeBeamData.ChargeTime) {
				activeTicks = combatChargeBeamData.ChargeTime;
			}

			var chargePercentage = (float)activeTicks / (float)combatChargeBeamData.ChargeTime;

			if (simCombatant.UpgradeContainer.IsUpgradeActive (PrototypeUpgradeType.MagicNoRampup)) {
				chargePercentage = 1f;
			}

			var damage = (int)(combatChargeBeamData.InititalDamge + chargePercentage * combatChargeBeamData.ChargedDamage);
			damage = (int)DamageBonus.ValuePercent (damage);

			if (damage <= 0) {
				return false;
			}

			runningForTicks++;
			// Damage lands only when the counter exceeds the interval, so once every
			// DamageIntervalTicks + 1 active ticks; with 2 it hits on the 3rd, 6th and 9th tick.
			if (runningForTicks > combatChargeBeamData.DamageIntervalTicks) {
				runningForTicks = 0;
				victim.Hitpoints.TakeDamage (state, listener, damage);
			}

			return true;
		}

		public bool IsTargetInRange (ZeusGameState state)
		{
			return simCombatant.Targeting.GetRangedCombatTarget (state) != null;
		}
	}
}
