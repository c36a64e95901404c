/*
 * Fires an area missile that skips combatants already in a victim set and adds each one it
 * damages, writing an info log line per hit. The set comes from the caller, so missiles given the
 * same set never damage the same unit twice between them. The missile also ends without damage if
 * its shooter no longer exists at impact.
 */
using System.Collections.Generic;
using log4net;
using Zeus.Messaging;
using Dravetor.Simulation;


namespace Zeus.Simulation
{
    /// <summary> Lingering damage: A harmful missile that leaves an aoe damage collider  after damage is made, damaging units that are within AOE range. </summary>
    public class MissileLingeringDamage : MissileAOE
    {        
        private static readonly ILog logger = LogManager.GetLogger(typeof(MissileLingeringDamage));

        /// <summary>
        /// This set is shared by reference with the caller; the target filter reads it and each hit
        /// writes to it.
        /// </summary>
        private HashSet<int> victimSet;
        
        public MissileLingeringDamage(int timeTillLaunch, GridVector Position, Faction faction, int level, int targetID, GridVector targetPosition, MissileData config, BonusValue bonusDamage, int combatantId, ZeusSimulation simulation, BlastData blastData, float damageMultiplier, HashSet<int> victims) 
            : base(timeTillLaunch, Position, faction, level, targetID, targetPosition, config, bonusDamage, combatantId, simulation, blastData, damageMultiplier)
        {
            victimSet = victims;
        }
        
        /// <summary>
        /// Returning true makes the base Tick end the missile at impact with no damage, blast or
        /// spawn when the shooter is gone.
        /// </summary>
        protected override bool DealsNoDamageAfterUnitDeath()
        {
            return true;
        }

        protected override List<SimCombatant> GetTargetsToHit(ZeusGameState state)
        {
            return state.GetObjectsInRange(TargetPosition, Faction.Enemy(), config.AoeRangeEllipse, x => x.GetCombatantData().Tags.Match(config.AoeWhitelist, config.AoeBlacklist) && !victimSet.Contains(x.id));
        }
            
        protected override void OnDamageTaken(int unitID)
        {
            victimSet.Add(unitID);
            logger.InfoFormat("Unit took damage from MissileLingeringDamage: missileId={0}, unitId={1}", Id, unitID);
        }
    }
}
