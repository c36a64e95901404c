/*
 * Fires missiles at the combatant's ranged target on a millisecond cooldown and picks how to build
 * the volley from the missile data's Type. Target and AOE missiles get one shot at the target.
 * Lingering shots are spaced on a line between two ellipses around the firer, and random-circle
 * shots scatter around a predicted target position. Every built missile is stamped with data,
 * firer and recoil blast, stored in state.AllMissiles by id and announced to the listener. The
 * ammo count can add a reload time to the cooldown, and some active upgrades suppress firing
 * completely.
 */
using System;
using System.Collections.Generic;
using Dravetor.Simulation;
using static Zeus.Gameplay.TowerUpgrade;

namespace Zeus.Simulation
{
	public class CombatLaunchMissile : ICombat, ITickable
	{
		private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(CombatLaunchMissile));
		private static readonly Random random = new Random();

		private readonly MissileData missileData;
		private int cooldown;
		private int missilesFired;
		private bool usesAmmo;

		private SimCombatant combatant;

		private ZeusSimulation simulation;
		private BlastData blastData;

		private readonly BlastData recoilData;

		public CombatLaunchMissile(MissileData missileData, SimCombatant combatant, ZeusSimulation simulation, BlastData blastData, BlastData recoilData)
		{
			this.missileData = missileData;
			this.combatant = combatant;

			this.DamageBonus = new BonusValue();

			this.simulation = simulation;
			this.blastData = blastData;
			this.recoilData = recoilData;

			// Ammo of zero or less turns the reload logic off, so the weapon fires on its base
			// cooldown indefinitely.
			this.usesAmmo = missileData.Ammo > 0;
		}

		public BonusValue DamageBonus { get; private set; }
		public bool IsWindingDown { get; set; }

		public bool IsInCombat {
			get { return cooldown > 0; }
		}

		public bool IsForcelyOverridden { get; set; }

		public bool IsFrozen {
			get { return cooldown > 0; }
		}

		public TagSet Whitelist {
			get { return this.missileData.AoeWhitelist; }
		}

		public TagSet Blacklist {
			get { return this.missileData.AoeBlacklist; }
		}

		private GridVector NormalToEllipsePoint(GridVector normal, GridVector ellipseRadius)
		{
			var v = new GridVector(ellipseRadius.y, ellipseRadius.x);
			// Scales the unit direction onto the ellipse edge, treating the vector product as
			// componentwise. Example: radii (4, 2) and direction (1, 0) give v = (2, 4) and
			// product (2, 0) of magnitude 2, so the result is (1, 0) × 8 / 2 = (4, 0).
			return normal * ellipseRadius.x * ellipseRadius.y / (normal * v).Magnitude();
		}

		public void Tick(ZeusGameState state, ICombatEventListener listener)
		{
			if (combatant.IsInactiveBackTower () || IsForcelyOverridden) {
				return;
			}

			if (combatant.UpgradeContainer.IsUpgradeActive (PrototypeUpgradeType.BigExplosion) ||
			    combatant.UpgradeContainer.IsUpgradeActive (PrototypeUpgradeType.TowerKillShot)) {
				return;
			}

			if (cooldown > 0) {
				// Cooldown is in milliseconds. DoubleAttackSpeed removes three extra deltas, four
				// in all, so with a 100 ms delta an 800 ms cooldown lasts 2 ticks instead of 8.
				cooldown -= ActionCommandQueue.TimeDeltaMillis;

				if (combatant.UpgradeContainer.IsUpgradeActive (PrototypeUpgradeType.DoubleAttackSpeed)) {
					cooldown -= ActionCommandQueue.TimeDeltaMillis * 3;
				}

				return;
			}

			// The decrement can overshoot below zero, so this leaves the weapon at exactly 0 while
			// it waits without a target.
			this.cooldown = 0;

			SimCombatant oldTarget = null;
			if (combatant.Targeting != null) {
				oldTarget = combatant.Targeting.GetRangedCombatTarget(state);
			}

			if (oldTarget == null) {
				combatant.SyncCombat.NotifyStoppedAttacking();
				return; // nothing to do here
			}

			// Set cooldown timer
			this.cooldown = GetMissileData().TimeTillAnimation + GetMissileData().TimeTillLaunch;

			var missiles = new List<AMissile>();

			// Only the currently selected upgrade counts here, not any active one, and the factor
			// is handed to each missile constructor.
			float bonusDamage = combatant.UpgradeContainer.CurrentUpgrade != null && combatant.UpgradeContainer.CurrentUpgrade.PrototypeUpgrade == PrototypeUpgradeType.DoubleDamage ? 2f : 1f;

			var missileType = GetMissileData().Type;
			if(missileType == typeof(MissileTarget))
			{
				var missile = new MissileTarget (
					this.missileData.TimeTillLaunch, combatant.position, combatant.faction, combatant.level, GetMissileData (), DamageBonus,
					oldTarget.id, oldTarget.position, combatant.id, bonusDamage
				);
				missiles.Add(missile);
			}
			else if (missileType == typeof(MissileAOE))
			{
				var missile = new MissileAOE(
					this.missileData.TimeTillLaunch, combatant.position, combatant.faction, combatant.level,
					oldTarget.id, oldTarget.position, GetMissileData(), DamageBonus, combatant.id, simulation, blastData, bonusDamage
				);

				missiles.Add(missile);
			}
			else if (missileType == typeof(MissileLingeringDamage))
			{
				// Example: MinRangeEllipse edge 2 units and MissileRangeEllipse edge 8 units along
				// the direction, with Shots 3, give distance 6 and offset 3. The shots land at 8,
				// 5 and 2 units from the firer, walking from the far ellipse back to the near one.
				var direction = (oldTarget.position - combatant.position).Normalised();
				var ellipseMin = combatant.position + NormalToEllipsePoint(direction, this.missileData.MinRangeEllipse);
				var ellipseMax = combatant.position + NormalToEllipsePoint(direction, this.missileData.MissileRangeEllipse);

				var distance = (ellipseMax - ellipseMin).Magnitude();

				var shots = this.missileData.Shots;
				// With a single shot the offset is 0, so it lands on the far ellipse.
				var offsetPerShot = shots <= 1 ? 0 : distance / (shots - 1);

				var usedIds = new HashSet<int>();
				for(int i = 0; i < shots; i++)
				{
					var tmpTarget = ellipseMax - direction * offsetPerShot * i;
					var missile = new MissileLingeringDamage(
						this.missileData.TimeTillLaunch, combatant.position, combatant.faction, combatant.level,
						0, tmpTarget, GetMissileData(), DamageBonus, combatant.id, simulation, blastData, bonusDamage, usedIds
					);

					missiles.Add(missile);
				}
			}
			else if (missileType == typeof(MissileRandomCircle))
			{
				// TimeTillLaunch divided by the tick length is the number of ticks until launch,
				// so the aim point is where the target's current speed and heading carry it by
				// then. For example, 300 ms at 100 ms per tick projects three ticks ahead.
				var currentTargetPosition = oldTarget.position + oldTarget.Movement.GetSpeed() * oldTarget.Movement.GetCurrentMovementDirection() * ((float)this.missileData.TimeTillLaunch / (float)ActionCommandQueue.TimeDeltaMillis);

				logger.DebugFormat ("pos: {0}, predicted: {1}", oldTarget.position, currentTargetPosition);

				var usedIds = new HashSet<int>();

				for(int i = 0; i < missileData.Shots; i++)
				{
					var angle = 2f * Math.PI * random.NextDouble();
					// The sum of two uniform values folded back at 1 has density proportional to
					// the radius, which spreads points evenly over the disc before it is stretched
					// to AoeSpreadEllipse.
					var sqrt = random.NextDouble() + random.NextDouble();
					var radius = sqrt > 1f ? 2f - sqrt : sqrt;

					var relPos = new GridVector((float)(radius * Math.Cos(angle) * missileData.AoeSpreadEllipse.x), (float)(radius * Math.Sin(angle) * missileData.AoeSpreadEllipse.y));

					var missile = new MissileRandomCircle(this.missileData.TimeTillLaunch, combatant.position, combatant.faction, combatant.level, 0, currentTargetPosition + relPos, GetMissileData(), DamageBonus, combatant.id, simulation, blastData, bonusDamage, usedIds);

					missiles.Add(missile);
				}

				if (listener != null) {
					listener.OnTroopAttackStarted (combatant.id, combatant.Targeting.NavigationTargetID);
				}
			}
			// we don't know this missile type... give up
			else
			{
				return;
			}


			foreach (var tmpMissile in missiles)
			{
				tmpMissile.Data = missileData;
				tmpMissile.Firer = combatant;
				tmpMissile.RecoilBlast = recoilData;

				state.AllMissiles[tmpMissile.Id] = tmpMissile;
				if (listener != null) {
					listener.OnMissileLaunched(tmpMissile, combatant);
				}

				combatant.SyncCombat.NotifyAttacking ();

				// Count amount missiles fired
				missilesFired++;
				// Counting is per missile, not per volley, so a multi-shot volley can use up the
				// ammo partway through and add ReloadTime on top of the cooldown set above.
				if (usesAmmo && missilesFired >= GetMissileData().Ammo)
				{
					missilesFired = 0;
					cooldown += GetMissileData().ReloadTime;
				}
			}
		}

		public void StopForTicks (int ticksFrozen)
		{
			// Converts the cooldown to whole ticks, keeps the longer of it and the freeze, and
			// converts back. With a 100 ms tick, 250 ms and a 5-tick freeze become 500 ms, while a
			// 1-tick freeze trims 250 ms to 200.
			var cooldownTicks = cooldown / ActionCommandQueue.TimeDeltaMillis;

			var maxTicks = Math.Max (cooldownTicks, ticksFrozen);

			cooldown = maxTicks * ActionCommandQueue.TimeDeltaMillis;
		}

		/// <summary>
		/// Overridable source for type, timing, ammo and the data passed to constructors.
		/// TimeTillLaunch, Shots, the ellipses and the Data stamped on each missile read the field
		/// directly.
		/// </summary>
		protected virtual MissileData GetMissileData()
		{
			return this.missileData;
		}

		public bool IsTargetInRange (ZeusGameState state)
		{
			return combatant.Targeting.GetRangedCombatTarget (state) != null;
		}
	}
}
