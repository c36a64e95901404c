/*
 * Attacks by casting a spell on the ranged target after a delay, keeping the pending casts in a
 * queue that is advanced at the start of every tick. When a target is found, Tick notifies the
 * listener and SyncCombat and enqueues a cast of Data.SpellId at Data.SpellLvl against that
 * target. The cast fires after TimeTillLaunch ms, and the beam then waits TimeTillAnimation ms
 * before it can attack again. If no target remains while active, it reports the attack as stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	class CombatLightningBeam : ICombat, ITickable
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger (typeof (CombatLightningBeam));

		public CombatLightningBeamData Data { get; private set; }

		/// <summary>
		/// Holds the remaining milliseconds and the cast to run; the cast's target is the one
		/// captured when it was enqueued, even if it has since moved or left range.
		/// </summary>
		public class DelayedSpell
		{
			public int timeTillLaunchMs;
			public Action castSpellAction;

			public DelayedSpell(int i, Action a)
			{
				this.timeTillLaunchMs = i;
				this.castSpellAction = a;
			}
		}

		private SimCombatant simCombatant;
		private  Queue<DelayedSpell> delayedSpells = new Queue<DelayedSpell>();
		private readonly ZeusSimulation simulation;

		private int timeTillAnimationMs;

		private int ticksFrozen;
		private bool effectActive;

		public CombatLightningBeam(ZeusSimulation simulation, SimCombatant simCombatant, CombatLightningBeamData data)
		{
			this.simulation = simulation;
			this.simCombatant = simCombatant;
			this.Data = data;
			this.DamageBonus = new BonusValue();
		}

		public bool IsInCombat {
			get {
				return this.effectActive;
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
			get { return this.simCombatant.Targeting == null ? GridVector.zero : this.simCombatant.Targeting.CombatRange; }
		}

		public bool IsForcelyOverridden { get; set; }

		/// <summary>
		/// Copies only the remaining freeze; queued casts and animation wait are not carried over.
		/// </summary>
		public void Set(ICombat original) {
			var reina = original as CombatLightningBeam;
			if (reina != null) {
				ticksFrozen = reina.ticksFrozen;
			} else {
				logger.WarnFormat ("Trying to set {0} to null", typeof (CombatLightningBeam));
			}
		}

		public void StopForTicks (int ticksFrozen)
		{
			this.ticksFrozen = Math.Max (this.ticksFrozen, ticksFrozen);
		}

		public void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			// Runs before the inactive, override and freeze checks, so casts already queued still
			// fire while the beam is frozen or overridden.
			this.TickDelayedSpells();

			if (this.simCombatant.IsInactiveBackTower () || IsForcelyOverridden) {
				return;
			}

			if (this.ticksFrozen > 0)
			{
				this.ticksFrozen--;

				return;
			}

			// Example: TimeTillAnimation 300 at 100 ms per tick gives three waiting ticks, and the
			// next attack comes on the fourth.
			if (this.timeTillAnimationMs > 0)
			{
				this.timeTillAnimationMs -= ActionCommandQueue.TimeDeltaMillis;

				return;
			}

			var target = this.simCombatant.Targeting.GetRangedCombatTarget (state);
			if (target != null)
			{
				logger.InfoFormat ("CombatLightningBeam: found unit {0} at {1}", target.id, target.position);

				if (listener != null) {
					listener.OnTroopAttackStarted(simCombatant.id, target.id);
				}

				this.simCombatant.SyncCombat.NotifyAttacking();
				// Enqueued after this tick's TickDelayedSpells, so the first decrement happens
				// next tick; a 250 ms delay at 100 ms per tick fires on the third following tick.
				delayedSpells.Enqueue(new DelayedSpell(this.Data.TimeTillLaunch, () => simulation.CastCombatantSpell(this.simCombatant.Faction, Data.SpellId, Data.SpellLvl, simCombatant, target, 0)));

				this.effectActive = true;
				this.timeTillAnimationMs = this.Data.TimeTillAnimation;
			}
			else if (effectActive) {
				logger.InfoFormat ("CombatLightningBeam: no targets, stopping the attack...");

				this.simCombatant.SyncCombat.NotifyStoppedAttacking();

				effectActive = false;
			}
		}

		private void TickDelayedSpells()
		{
			var remainingSpells = new List<DelayedSpell>();
			while(delayedSpells.Count > 0)
			{
				var spell = delayedSpells.Dequeue();
				spell.timeTillLaunchMs -= ActionCommandQueue.TimeDeltaMillis;
				if(spell.timeTillLaunchMs > 0)
				{
					remainingSpells.Add(spell);
				}
				else
				{
					spell.castSpellAction();
				}
			}

			// The queue is rebuilt from the survivors in their original order.
			this.delayedSpells = new Queue<DelayedSpell>(remainingSpells);
		}

		public bool IsTargetInRange (ZeusGameState state)
		{
			return simCombatant.Targeting.GetRangedCombatTarget (state) != null;
		}
	}
}
