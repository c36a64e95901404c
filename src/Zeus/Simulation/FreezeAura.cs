/*
 * Freezes nearby enemies on a cycle. After a cooldown it waits for a tag-matching enemy inside the
 * trigger ellipse, then locks its own movement and combat for the cast time. When the cast ends,
 * each targetable matching enemy in the effect ellipse has its combat, movement, freeze aura and
 * bonus stopped for FreezeDuration ticks and takes damage. All timers count ticks. In
 * one-shot-on-spawn mode the effect fires on the first unfrozen tick and never again.
 */
using System;
using System.Linq;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class FreezeAura : ITickable
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(FreezeAura));

		private readonly SimCombatant combatant;

		private readonly FreezeAuraData data;

		private int ticksFrozen;
		private int cooldownLeft;
		private int castingLeft;
		private bool isCasting;
		private bool oneShotUsed;



		public FreezeAura(SimCombatant combatant, FreezeAuraData data)
		{
			this.combatant = combatant;
			this.data = data;
			isCasting = false;
			oneShotUsed = false;
		}

		public void Set(ICombat original) {
		}

		public void StopForTicks (int ticksFrozen)
		{
			// Other auras freeze this one through here, keeping whichever freeze is longer.
			this.ticksFrozen = Math.Max (this.ticksFrozen, ticksFrozen);
		}

		public void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			if (this.ticksFrozen > 0) {
				this.ticksFrozen--;
				return;
			}

			if (data.IsOneShotOnSpawn) {
				if (!oneShotUsed) {
					castingLeft = 0;
					TickCasting (state, listener);

					oneShotUsed = true;
				}
			} else {
				if (isCasting) {
					TickCasting (state, listener);
				} else {
					TickCooldown (state, listener);
				}
			}
		}

		private void TickCooldown(ZeusGameState state, ICombatEventListener listener)
		{
			logger.Debug ("Tick Freeze Cooldown: " + cooldownLeft);

			if (cooldownLeft > 0) {
				cooldownLeft--;
				return;
			}

			var target = state.GetClosestObject (state, combatant.faction.Enemy(), combatant, data.TriggerRadiusEllipse, (x, s) => {
				return x.GetCombatantData ().Tags.Match (data.Whitelist, data.Blacklist);
			});

			if (target == null) {
				return;
			}

			if(combatant.Movement != null)
			{
				// The caster stands still and stops attacking for exactly the cast time.
				combatant.Movement.StopForTicks(data.CastTime);
			}

			if(combatant.Combat != null)
			{
				combatant.Combat.StopForTicks(data.CastTime);
			}

			isCasting = true;
			// Example: CastTime 3 counts down over three casting ticks, and the freeze lands on
			// the fourth.
			castingLeft = data.CastTime;
			logger.Debug ("Tick Freeze cast started: " + data.CastTime);
			if (listener != null) {
				listener.ShowFreezeCast (combatant.id, data.CastTime);
			}
		}

		void TickCasting (ZeusGameState state, ICombatEventListener listener)
		{
			logger.Debug ("Tick Freeze casting: " + castingLeft);
			if (castingLeft > 0) {
				castingLeft--;
				return;
			}

			// The cooldown starts only once the effect fires, so one cycle spans cooldown, trigger
			// search and cast.
			cooldownLeft = data.Cooldown;
			isCasting = false;

			var victims = state.GetObjectsInRange (combatant.position, combatant.faction.Enemy(), data.EffectRadiusEllipse, x => {
				return x.GetCombatantData ().Tags.Match (data.Whitelist, data.Blacklist) && x.Hitpoints != null;
			}, null);

			foreach (var victim in victims) {
				if (!victim.IsTargetable (state)) {
					continue;
				}

				if (victim.Combat != null) {
					victim.Combat.StopForTicks (data.FreezeDuration);
				}

				if (victim.Movement != null) {
					victim.Movement.StopForTicks (data.FreezeDuration);
				}

				if (victim.FreezeAura != null) {
					victim.FreezeAura.StopForTicks (data.FreezeDuration);
				}

				if (victim.Bonus != null) {
					victim.Bonus.StopForTicks (data.FreezeDuration);
				}

				if (victim.Hitpoints != null) {
					victim.Hitpoints.TakeDamage (state, listener, data.Damage);
				}
			}

			if (listener != null)
			{
				// The IDs are filtered again after the damage, so they reflect targetability at
				// this point.
				int[] victimIDs = victims.Where (x => x.IsTargetable(state)).Select (x => x.id).ToArray ();
				listener.ShowFreezeSpell(victimIDs, combatant.position, combatant.position, data.FreezeDuration, data.EffectRadiusEllipse);
			}
		}
	}
}
