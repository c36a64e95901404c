/*
 * Fires an area missile that filters out ids already in a caller-supplied victim set and records
 * every combatant it damages, logging each at debug level. It does not override
 * DealsNoDamageAfterUnitDeath, so it keeps the base rule for shooters that die before impact.
 */
using System.Collections.Generic;
using log4net;
using Zeus.Messaging;

namespace Zeus.Simulation
{
    
    /// <summary> RandomCircle: Hits up to N units inside a circle picked randomly. And once that unit is hit, it cannot be hit again (only that missile).  </summary>    
    public class MissileRandomCircle : MissileAOE
    { 
        private static readonly ILog logger = LogManager.GetLogger(typeof(MissileRandomCircle));

        /// <summary>
        /// This is the same set the caller passed in; sharing it across missiles makes a unit hit
        /// by one of them immune to the others.
        /// </summary>
        private HashSet<int> victimSet;
        
        public MissileRandomCircle(int timeTillLaunch, GridVector Position, Faction faction, int level, int targetID, GridVector targetPosition, MissileData config, BonusValue bonusDamage, int combatantId, ZeusSimulation simulation, BlastData blastData, float damageMultiplier, HashSet<int> victimSet) 
            : base(timeTillLaunch, Position, faction, level, targetID, targetPosition, config, bonusDamage, combatantId, simulation, blastData, damageMultiplier)
        {
            this.victimSet = victimSet;
        }
        
        protected override List<SimCombatant> GetTargetsToHit(ZeusGameState state)
        {
            // Only the victim-set check is added to the base filter, so the area is still
            // AoeRangeEllipse around TargetPosition.
            return state.GetObjectsInRange(TargetPosition, Faction.Enemy(), config.AoeRangeEllipse, x => x.GetCombatantData().Tags.Match(config.AoeWhitelist, config.AoeBlacklist) && !victimSet.Contains(x.id));
        }
            
        protected override void OnDamageTaken(int unitID)
        {
            victimSet.Add(unitID);
            logger.DebugFormat("Unit took damage from MissileRandomCircle:  missileId={0}, unitId={1}", Id, unitID);
        }
    }
}
