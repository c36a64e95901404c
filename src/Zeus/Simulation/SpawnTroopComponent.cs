/*
 * Makes a combatant, such as a tower, enqueue troop spawns into the game state's deferred spawn
 * queue at a fixed period. The first spawn waits MajorWaitTimeSeconds. While the combatant counts
 * as an inactive back tower it is marked inactive. On reactivation the countdown restarts at
 * MinorWaitTimeSeconds. Freezing pauses the countdown entirely.
 */
using System;
using static Zeus.Gameplay.TowerUpgrade;
using Zeus.Messaging;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
	public class SpawnTroopComponent : ITickable
	{
		private readonly SimCombatant combatant;
		private readonly SpawnTroopComponentData data;
		private int ticksUntilNextSpawn;
		private readonly int spawnPeriodInTicks;
		private int ticksFrozen;
		private bool isActivated = true;

		public SpawnTroopComponent (SimCombatant combatant, SpawnTroopComponentData data)
		{
			this.combatant = combatant;
			this.data = data;
			this.spawnPeriodInTicks = (int)(this.data.PeriodInSeconds * 1000 / ActionCommandQueue.TimeDeltaMillis);
			this.ticksUntilNextSpawn = (int)(this.data.MajorWaitTimeSeconds * 1000 / ActionCommandQueue.TimeDeltaMillis);
		}

		public void Tick (ZeusGameState state, ICombatEventListener listener)
		{
			// Checked before the inactive test, so a freeze keeps counting down even while the
			// tower is inactive.
			if (this.ticksFrozen > 0) {
				this.ticksFrozen--;
				return;
			}

            if (this.combatant.IsInactiveBackTower())
            {
				isActivated = false;
                return;
            }

			if (!isActivated) {
				Activate ();
			}


			this.ticksUntilNextSpawn--;

			// With the upgrade active, the countdown drops by 8 per tick instead of 1.
			if(this.combatant.UpgradeContainer.IsUpgradeActive(PrototypeUpgradeType.DoubleDamage))
            {
                this.ticksUntilNextSpawn -= 7;
            }

			if (this.ticksUntilNextSpawn <= 0) {
                // The upgrade also replaces the configured troop id.
                int troopId = this.combatant.UpgradeContainer.IsUpgradeActive(PrototypeUpgradeType.DoubleDamage) ? 34 : this.data.TroopId;
				state.DeferredTroopSpawns.Enqueue(new ZeusGameState.SpawnTroopInfo()
                {
                    Count = this.data.TroopCount,
                    Id = troopId,
                    Level = this.data.TroopLevel,
                    Faction = this.combatant.faction,
                    Position = this.combatant.position,
                    SourceId = this.combatant.id,
                    ElixerCost = 0
                });
				// Adding rather than resetting keeps any overshoot: a countdown of -3 with a
				// 50-tick period becomes 47.
				this.ticksUntilNextSpawn += this.spawnPeriodInTicks;
				listener.OnTowerSpawnedTroops (combatant.id);
			}
		}

		void Activate ()
		{
			ticksUntilNextSpawn = (int)(this.data.MinorWaitTimeSeconds * 1000 / ActionCommandQueue.TimeDeltaMillis);
			isActivated = true;
		}

		/// <summary>
		/// Keeps the longer freeze when freezes overlap.
		/// </summary>
		public void StopForTicks (int ticksFrozen)
		{
			this.ticksFrozen = Math.Max (ticksFrozen, this.ticksFrozen);
		}
	}
}
