/*
 * Runs a tower's timed upgrades. The tower is given a list of possible upgrades; ApplyUpgrade
 * activates one by index, and refuses while one is already active. Tick, called once per
 * simulation step, counts the upgrade down and then fires its ending effect. CurrentUpgrade is the
 * state that both the per-tick and the finishing handlers switch on, so it must stay set until
 * they have run. The heal upgrade pulses while active and tracks the allied towers showing a drain
 * beam; the explosion, goblin and kill-shot upgrades act once, when the countdown ends.
 */
using System;
using System.Collections.Generic;
using log4net;
using Zeus.Simulation;

namespace Zeus.Gameplay
{
    public class TowerUpgradeContainer : ITickable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(TowerUpgradeContainer));

        private readonly SimCombatant combatant;

        private TowerUpgrade[] upgrades;

        /// <summary>
        /// Ids of allied towers currently showing a drain beam from this tower. They are carried
        /// between heal pulses so each beam is started once and is stopped when its tower leaves
        /// the faction list.
        /// </summary>
        private List<int> beamTargets = new List<int>();
        
        public TowerUpgrade CurrentUpgrade { get; set; }
        private int upgradeTicksRemaining = 0;

        public TowerUpgradeContainer(SimCombatant combatant, params TowerUpgrade[] upgrades)
        {
            this.combatant = combatant;

            this.upgrades = upgrades;
        }

        /// <summary>
        /// Returns the upgrade's cost on success, and 0 when an upgrade is already active or when
        /// an exception is caught.
        /// </summary>
        public int ApplyUpgrade(ICombatEventListener listener, int index)
        {
            if (CurrentUpgrade != null)
            {
                logger.InfoFormat("The tower already has an upgrade active ({0})", CurrentUpgrade.PrototypeUpgrade);
                return 0;
            }

            try
            {
                beamTargets.Clear();

                logger.Info("Applying Upgrade");

                // An out-of-range index throws here, before the assignment, so the catch returns 0
                // and no upgrade is active.
                CurrentUpgrade = upgrades[index];

                int upgradeLength = (int) (CurrentUpgrade.Duration * 1000);
                // Seconds become whole steps by integer division: Duration 2.5 gives 2500 ms, and
                // with a 100 ms step that is 25 ticks. A duration shorter than one step gives 0,
                // which ends the upgrade on its first Tick.
                upgradeTicksRemaining = upgradeLength / Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis;

                listener.TowerUpgraded(combatant.id, upgradeLength);

                return CurrentUpgrade.Cost;
            }
            catch (Exception ex)
            {
                logger.Error("Failed to apply upgrade", ex);

                return 0;
            }
        }

        public bool IsUpgradeActive(TowerUpgrade.PrototypeUpgradeType upgradeType)
        {
            if (CurrentUpgrade == null)
            {
                return false;
            }

            return CurrentUpgrade.PrototypeUpgrade == upgradeType;
        }

        public void Tick(ZeusGameState gameState, ICombatEventListener eventListener)
        {
            if (CurrentUpgrade != null)
            {
                // The per-tick handler sees upgradeTicksRemaining before it is decremented;
                // RunHealTowers always returns false, so only the countdown ends a heal upgrade.
                bool killTower = NotifyUpgradeTick(gameState, eventListener);

                upgradeTicksRemaining--;

                if (upgradeTicksRemaining <= 0 || killTower)
                {
                    // The finish handler runs while CurrentUpgrade is still set because it
                    // switches on it; clearing it first would make that switch dereference null.
                    NotifyUpgradeFinished(gameState, eventListener);
                    CurrentUpgrade = null;
                }
            }
        }

        private void NotifyUpgradeFinished(ZeusGameState gameState, ICombatEventListener eventListener)
        {
            switch (CurrentUpgrade.PrototypeUpgrade)
            {
                case TowerUpgrade.PrototypeUpgradeType.BigExplosion:
                    MakeBigExplosion(gameState, eventListener);
                    break;

                case TowerUpgrade.PrototypeUpgradeType.ExplodeIntoGoblins:
                    ExplodeIntoGoblins(gameState, eventListener);
                    break;

                case TowerUpgrade.PrototypeUpgradeType.TowerKillShot:
                    TowerKillshot(gameState, eventListener);
                    break;
            }
        }

        private bool NotifyUpgradeTick(ZeusGameState gameState, ICombatEventListener eventListener)
        {
            switch (CurrentUpgrade.PrototypeUpgrade)
            {
                case TowerUpgrade.PrototypeUpgradeType.MagicHealTowers:
                    return RunHealTowers(gameState, eventListener);
            }

            return false;
        }

        /// <summary>
        /// Picks the enemy tower nearest by squared distance, which ranks towers the same as true
        /// distance. On a tie the earlier tower in the list wins, because the test is strict. With
        /// no enemy towers it logs and returns, leaving this tower alive.
        /// </summary>
        private void TowerKillshot(ZeusGameState gameState, ICombatEventListener eventListener)
        {
            SimTower target = null;
            float closestTowerDistance = float.MaxValue;

            foreach (SimTower simTower in gameState.GetFaction(combatant.faction.Enemy()).Towers)
            {
                float distanceSquared = simTower.position.SquareDistance(combatant.position);
                if (distanceSquared < closestTowerDistance)
                {
                    closestTowerDistance = distanceSquared;
                    target = simTower;
                }
            }

            if (target == null)
            {
                logger.Error("Failed to tower kill shot. No towers left");
                return;
            }

            combatant.Hitpoints.Kill(gameState, eventListener);
            target.Hitpoints.Kill(gameState, eventListener);
        }

        private bool RunHealTowers(ZeusGameState gameState, ICombatEventListener eventListener)
        {
            // Pulses on every fifth step, using the count before the decrement: with 25 ticks
            // remaining it pulses at 25, 20, 15, 10 and 5, five times in all.
            if (upgradeTicksRemaining % 5 == 0)
            {
                // A tenth of max health by integer division: with 1000 max, 100 is taken from this
                // tower and 100 is passed as the heal amount for each other allied tower.
                int healPercent = combatant.Hitpoints.GetMaxHealth() / 10;

                // take damage to self.
                combatant.Hitpoints.TakeDamage(gameState, eventListener, healPercent);
                
                var currBeamTargets = new List<int>();
                var nextBeamTargets = new List<int>();
                
                foreach (SimTower simTower in gameState.GetFaction(combatant.faction).Towers)
                {
                    if (simTower.id == combatant.id)
                    {
                        continue;
                    }
                    
                    simTower.Hitpoints.Heal(gameState, eventListener, healPercent, 0);
                    
                    // Towers already beamed are carried over and removed from beamTargets, so
                    // whatever remains there belongs to towers no longer in the list. New towers
                    // are queued for a beam start.
                    if (beamTargets.Contains(simTower.id))
                    {
                        nextBeamTargets.Add(simTower.id);
                        beamTargets.Remove(simTower.id);
                    }
                    else
                    {
                        currBeamTargets.Add(simTower.id);
                        nextBeamTargets.Add(simTower.id);
                    }
                }
                
                foreach (int target in beamTargets)
                {
                    eventListener.StopDrainBeamEffect(target);
                }

                foreach (int target in currBeamTargets)
                {
                    eventListener.ShowDrainBeamEffect(target, combatant.id);
                }
                
                beamTargets.Clear();
                beamTargets.AddRange(nextBeamTargets);

                // kill beams if we're dead.
                bool iAmDead = combatant.Hitpoints.IsDead;
                
                // The self-damage above can kill this tower, so all live beams are stopped when it
                // does.
                if (iAmDead)
                {
                    foreach (int target in beamTargets)
                    {
                        eventListener.StopDrainBeamEffect(target);
                    }
                }
            }

            return false;
        }

        private void MakeBigExplosion(ZeusGameState gameState, ICombatEventListener eventListener)
        {
            // kill everyone near by, including myself.
            var filter = CreateFilter();
            // The range search is restricted to the enemy faction, so nearby allies are untouched;
            // the filter drops objects without hit points before Kill is called on them.
            var combatants = gameState.GetObjectsInRange(
                combatant.position,
                combatant.faction.Enemy(),
                new GridVector(200, 200),
                filter);

            foreach (SimCombatant otherCombatant in combatants)
            {
                otherCombatant.Hitpoints.Kill(gameState, eventListener);
            }

            combatant.Hitpoints.Kill(gameState, eventListener);
        }

        /// <summary>
        /// Queues both spawns on DeferredTroopSpawns rather than spawning inline, using ids 0 and
        /// 7, the same pair GetTroopsFromParameter returns for this kind. Both groups use this
        /// tower's position, level and faction with ElixerCost 0.
        /// </summary>
        private void ExplodeIntoGoblins(ZeusGameState gameState, ICombatEventListener eventListener)
        {
            // spawn goblins,
            gameState.DeferredTroopSpawns.Enqueue(new ZeusGameState.SpawnTroopInfo()
            {
                Count = 8,
                Id = 0, // id = 0 is goblins.
                Level = combatant.level,
                Faction = combatant.faction,
                Position = combatant.position,
                SourceId = combatant.id,
                ElixerCost = 0
            });

            // spawn a GK,
            gameState.DeferredTroopSpawns.Enqueue(new ZeusGameState.SpawnTroopInfo()
            {
                Count = 1,
                Id = 7, // GK
                Level = combatant.level,
                Faction = combatant.faction,
                Position = combatant.position,
                SourceId = combatant.id,
                ElixerCost = 0
            });

            // kill myself
            combatant.Hitpoints.Kill(gameState, eventListener);
        }


        private Predicate<SimCombatant> CreateFilter()
        {
            // The lambda's parameter shadows the field of the same name, so it tests each
            // candidate, not this tower.
            return combatant => combatant.Hitpoints != null;
        }
    }
}
