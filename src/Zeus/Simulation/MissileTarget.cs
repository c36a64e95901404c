/*
 * Fires a single-target missile that waits out a launch delay and flies for a time fixed at
 * construction from the cached target position. It then damages only its target and can queue a
 * troop spawn next to it. Tick returns true once the missile is spent. The missile ends early with
 * no effect if the shooter or target is gone at launch, or if the target is gone at impact. It
 * deals no area damage and makes no blast.
 */
using log4net;
using Zeus.Messaging;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
    public class MissileTarget : AMissile
    {
	    private readonly int targetID;
        private readonly float impactTime;

        private readonly MissileData missileData;
        private readonly BonusValue bonusDamage;
        
        private GridVector cachedTargetPosition;
        private int millisPassed;
        private int timeTillLaunch;
        private int combatantId;
        private int level;
        private float damageMultiplier;
        
        public MissileTarget(int timeTillLaunch, GridVector Position, Faction faction, int level, MissileData missileData, BonusValue bonusDamage, int targetID, GridVector cachedTargetPosition, int combatantId, float damageMultiplier) 
            : base(faction)
        {
            this.targetID = targetID;
            this.cachedTargetPosition = cachedTargetPosition;
            this.missileData = missileData;
            this.bonusDamage = bonusDamage;
            this.timeTillLaunch = timeTillLaunch;

            float dist = cachedTargetPosition.Distance(Position);
            // Flight time uses the cached position at construction and is never recomputed: 300
            // units at speed 30 with 100 ms ticks gives 1000 ms, however the target moves.
            impactTime = (dist / missileData.Speed) * ActionCommandQueue.TimeDeltaMillis;

            this.combatantId = combatantId;
            this.level = level;
            this.damageMultiplier = damageMultiplier;
        }

        public override int TargetId()
        {
            return targetID;
        }

        public override float ImpactMillis()
        {
            return impactTime;
        }
        
        public override float LaunchMillis()
        {
            return missileData.TimeTillLaunch;
        }
        public override bool Tick(ZeusGameState state, ICombatEventListener combatEventListener)
        {
            // Without a launch delay these liveness checks are skipped and only the impact check
            // remains.
            if (timeTillLaunch > 0)
            {
                timeTillLaunch -= ActionCommandQueue.TimeDeltaMillis;
                if (timeTillLaunch > 0)
                {
                    return false;
                }
                else
                {
                    //when launched
                    //check first if the source is still alive
                    SimCombatant source = state.getCombatantByID(combatantId);
                    if (source == null)
                    {
                        //destroy the projectile because the source just died
                        return true;
                    }

                    //check first if our target is still alive
                    SimCombatant target = state.getCombatantByID(targetID);
                    // A target lost during the delay also ends the missile, so no time is spent
                    // flying.
                    if (target == null)
                    {
                        return true;
                    }
                }
            }

            millisPassed += ActionCommandQueue.TimeDeltaMillis;
            // millisPassed is an int compared with the float impactTime, so impact comes on the
            // first tick that reaches or passes it.
            if (millisPassed < impactTime)
            {
                return false;
            }

            // The target is looked up again at impact; one that died in flight takes nothing, and
            // nothing spawns.
            SimCombatant target2 = state.getCombatantByID(targetID);
            if (target2 == null)
            {
                return true;
            }
            
            // The cached position is refreshed only here, at impact.
            cachedTargetPosition = target2.position;
            
            // A target without Hitpoints takes no damage, but the spawn below still happens.
            if (target2.Hitpoints != null)
            {
                // The multiplier applies to the bonus-scaled damage, and the result is truncated
                // to int.
                int finalDamage = (int)(damageMultiplier * bonusDamage.ValuePercent(missileData.Damage));
                target2.Hitpoints.TakeDamage(state, combatEventListener, finalDamage);
            }

            if (missileData.SpawnTroopID > 0)
            {
                ZeusGameState.SpawnTroopInfo troopInfo;
                troopInfo.Count = missileData.SpawnTroopCount;
                troopInfo.Id = missileData.SpawnTroopID;
                troopInfo.Level = missileData.SpawnTroopLevel;
                troopInfo.Faction = Faction;
                // Spawns are queued around the target's current position with a random offset,
                // under the missile's faction and with ElixerCost 0.
                troopInfo.Position = target2.position.WithRandomOffset(10f, 10f);
                troopInfo.SourceId = combatantId;
                troopInfo.ElixerCost = 0;

                state.DeferredTroopSpawns.Enqueue(troopInfo);
            }
            return true;
        }
    }
}
