/*
 * Fires an area missile that waits out a launch delay, flies for a time derived from distance and
 * speed, then damages every matching enemy around its target point. Tick returns true when the
 * missile is finished and false while it is still waiting or flying. The target point follows the
 * target combatant while it lives and stays at the last known spot otherwise. On impact the
 * missile can also trigger a blast and queue a troop spawn. Subclasses narrow the hit list through
 * GetTargetsToHit and OnDamageTaken.
 */
using System.Collections.Generic;
using log4net;
using Zeus.Messaging;
using Dravetor.Simulation;

namespace Zeus.Simulation
{
    public class MissileAOE : AMissile
    {
        private readonly int targetID;
        protected MissileData config;
        private BonusValue bonusDamage;
        private readonly float impactTime;

        private long millisPassed;
        private int timeTillLaunch;
        private int combatantId;
        private ZeusSimulation simulation;
        private BlastData blastData;
        private float damageMultiplier;
        private int level;
        
        public MissileAOE(int timeTillLaunch, GridVector Position, Faction faction, int level, int targetID, GridVector targetPosition, MissileData config, BonusValue bonusDamage, int combatantId, ZeusSimulation simulation, BlastData blastData, float damageMultiplier) 
            : base(faction)
        {
            this.targetID = targetID;
            this.TargetPosition = targetPosition;
            this.config = config;
            this.bonusDamage = bonusDamage;
            this.timeTillLaunch = timeTillLaunch;

            float dist = targetPosition.Distance(Position);
            // Speed is distance per tick, so flight ticks times TimeDeltaMillis gives ms: 500
            // units at speed 50 with 100 ms ticks is 1000 ms. The value is fixed here from the
            // initial target point.
            impactTime = (dist / config.Speed) * ActionCommandQueue.TimeDeltaMillis;

            this.combatantId = combatantId;
            this.simulation = simulation;
            this.blastData = blastData;
            this.level = level;
            this.damageMultiplier = damageMultiplier;
        }

        public override bool Tick(ZeusGameState state, ICombatEventListener combatEventListener)
        {
            // A missile built with no delay skips this block and its shooter check entirely.
            if (timeTillLaunch > 0)
            {
                timeTillLaunch -= ActionCommandQueue.TimeDeltaMillis;
                // The launch tick falls through to flight, so flight time starts counting on that
                // same tick. With a non-zero target id the shooter must still exist, but a missile
                // with target id 0 flies on regardless.
                if (timeTillLaunch > 0)
                    return false;
                else
                {
                    //when launched
                    if (targetID != 0)
                    {
                        //if we have a target check first if the source is still alive
                        SimCombatant source = state.getCombatantByID(combatantId);
                        if (source == null)
                        {
                            //destroy the projectile because the source just died
                            return true;
                        }
                    }
                }
            }

            // Each tick the point moves to the live target and stays at the last known spot once
            // the target is gone; damage is centred there.
            SimCombatant target = state.getCombatantByID(targetID);
            if (target != null)
            {
                TargetPosition = target.position;
            }

            // millisPassed is zero only on the first flight tick, so the recoil blast fires once,
            // at the shooter's current position with its faction; a missing shooter means no
            // recoil.
            if (RecoilBlast != null && millisPassed == 0)
            {
                SimCombatant source = state.getCombatantByID(combatantId);
                if (source != null)
                {
                    GridVector sourcePosition = source.position;
                    BlastManager.CreateBlast(RecoilBlast, source.faction, sourcePosition, simulation, state, combatEventListener);
                }
            }

            millisPassed += ActionCommandQueue.TimeDeltaMillis;
            if (millisPassed < impactTime)
            {
                return false;
            }

            // Targets are gathered before the shooter check below, but nothing is applied if that
            // check ends the missile.
            List<SimCombatant> targets = GetTargetsToHit(state);

            // The multiplier applies after the bonus percentage; the product is truncated to int
            // once and shared by all targets.
            int finalDamage = (int)(damageMultiplier * bonusDamage.ValuePercent(config.Damage));
            
            // When DealsNoDamageAfterUnitDeath is true and the shooter no longer exists, impact is
            // skipped outright: no damage, blast or spawn.
            bool dealsNoDamageAfterUnitDeath = DealsNoDamageAfterUnitDeath() && state.getCombatantByID(combatantId) == null;
            if (dealsNoDamageAfterUnitDeath) 
            {
                return true; 
            }

            foreach (SimCombatant troop in targets)
            {
                // Combatants without Hitpoints are skipped and never reach OnDamageTaken.
                if (troop.Hitpoints != null)
                {
                    troop.Hitpoints.TakeDamage(state, combatEventListener, finalDamage);
                    OnDamageTaken(troop.id);
                }
            }

            if (blastData != null)
            {
                // The impact blast uses the missile's faction at the target point, unlike the
                // recoil blast.
                BlastManager.CreateBlast(blastData, Faction, TargetPosition, simulation, state, combatEventListener);
            }

            if (config.SpawnTroopID > 0)
            {
                ZeusGameState.SpawnTroopInfo troopInfo;
                troopInfo.Count = config.SpawnTroopCount;
                troopInfo.Id = config.SpawnTroopID;
                troopInfo.Level = config.SpawnTroopLevel;
                troopInfo.Faction = Faction;
                // Spawned troops are only queued here; they take the missile's faction and
                // ElixerCost 0, and land within a random offset of the target point.
                troopInfo.Position = TargetPosition.WithRandomOffset(10f, 10f);
                troopInfo.SourceId = combatantId;
                troopInfo.ElixerCost = 0;

                state.DeferredTroopSpawns.Enqueue(troopInfo);
            }
            
            return true;
        }

        protected virtual List<SimCombatant> GetTargetsToHit(ZeusGameState state)
        {
            // Returns enemies of the missile's faction within AoeRangeEllipse of the target point
            // that pass the AoE tag filters; subclasses override this to exclude earlier victims.
            return state.GetObjectsInRange(TargetPosition, Faction.Enemy(), config.AoeRangeEllipse, x => x.GetCombatantData().Tags.Match(config.AoeWhitelist, config.AoeBlacklist));
        }

        /// <summary>
        /// Empty hook called once per damaged combatant; subclasses use it to record victims.
        /// </summary>
        protected virtual void OnDamageTaken(int unitID)
        {
              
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
            // Reports the configured TimeTillLaunch, which need not equal the timeTillLaunch
            // passed to the constructor.
            return config.TimeTillLaunch;
        }
    }
}
