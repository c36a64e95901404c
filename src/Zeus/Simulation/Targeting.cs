/*
 * Picks targets for one combatant each step: a navigation target to move toward and a ranged
 * combat target to attack, both stored as ids where 0 means none. Tick refreshes each target whose
 * filter is not None. It keeps the current target while that target stays within a looser sticky
 * range; otherwise it searches for the closest enemy within the raw range. The filter decides
 * which enemies count: Beeline checks targetability, hit points and tags, and Maprules adds zone
 * rules between attacker and victim.
 */
using System;
using log4net;
using UnityEngine;

namespace Zeus.Simulation
{
    public class Targeting : ITargeting, ITickable
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Targeting));

        private readonly SimCombatant combatant;
        private readonly TargetingData targetingData;
        /// <summary>
        /// The combatant's own radius is added once, here, to the sticky awareness range and to the
        /// combat range; these are the limits used to keep an existing target.
        /// </summary>
        private readonly GridVector awarenessStickPlusRadius;
        private readonly GridVector combatRangePlusRadius;
        public int NavigationTargetID { get; private set; }
        public int RangedCombatTargetID { get; private set; }

        public Targeting(SimCombatant combatant, GridVector combatantRadius, TargetingData data)
        {
            this.combatant = combatant;
            targetingData = data;
            // Maprules as the ranged filter only logs a warning; construction goes on unchanged.
            if (data.RangedFilter == TargetingFilterType.Maprules)
            {
                logger.WarnFormat("Ranged filter of targeting set to Maprules for unit {0}. Check Morwen's general mental health state and if he is fine, then remove this warning.",
                    combatant.GetCombatantData().Name);
            }
            awarenessStickPlusRadius = combatantRadius + data.AwarenessRangeSticky;
            combatRangePlusRadius = combatantRadius + data.CombatRange;
        }

        /// <summary>
        /// The raw combat range, without the combatant's radius.
        /// </summary>
        public GridVector CombatRange
        {
            get
            {
                return targetingData.CombatRange;
            }
        }

        public TargetingData GetData()
        {
            return targetingData;
        }

        public SimCombatant GetNavigationTarget(ZeusGameState state)
        {
            // Id 0 stands for no target and skips the lookup.
            if (NavigationTargetID == 0)
            {
                return null;
            }

            return state.getCombatantByID(NavigationTargetID);
        }

        public SimCombatant GetRangedCombatTarget(ZeusGameState state)
        {
            if (RangedCombatTargetID == 0)
            {
                return null;
            }

            return state.getCombatantByID(RangedCombatTargetID);
        }
        
        public void Tick(ZeusGameState state, ICombatEventListener listener)
        {
            if (targetingData.MovementFilter != TargetingFilterType.None)
            {
                // Navigation acquires with the plain awareness range and keeps its target with the
                // sticky range.
                NavigationTargetID = UpdateTarget(
                    state,
                    GetNavigationTarget(state),
                    targetingData.MovementFilter,
                    awarenessStickPlusRadius,
                    targetingData.AwarenessRange);
            }

            if (targetingData.RangedFilter != TargetingFilterType.None)
            {
                RangedCombatTargetID = UpdateTarget(
                    state,
                    GetRangedCombatTarget(state),
                    targetingData.RangedFilter,
                    combatRangePlusRadius,
                    targetingData.CombatRange);
            }
        }
        
        /// <summary>
        /// A current target is kept while its radius touches or overlaps this combatant's range
        /// plus radius. That test is on range alone, without rerunning the filter. Otherwise the
        /// closest enemy within rawRange that passes the filter is chosen, and 0 is returned when
        /// there is none.
        /// </summary>
        private int UpdateTarget(ZeusGameState state, SimCombatant oldTarget, TargetingFilterType filter, GridVector rangePlusSelf, GridVector rawRange)
        {
            if (oldTarget != null)
            {
                if (ZeusGameState.RadiusTouchOrOverlap(
                        combatant.position, rangePlusSelf,
                        oldTarget.position, oldTarget.GetCombatantData().Radius))
                {
                    return oldTarget.id;
                }
            }

            var filterFunc = GetFilterFunc(filter);
            
            oldTarget = state.GetClosestObject(state, combatant.faction.Enemy(), combatant, rawRange, filterFunc);
            return oldTarget == null ? 0 : oldTarget.id;
        }

        /// <summary>
        /// None maps to null, but Tick never calls UpdateTarget with None, so only Beeline and
        /// Maprules reach the search.
        /// </summary>
        private Func<SimCombatant, ZeusGameState, bool> GetFilterFunc(TargetingFilterType filterType)
        {
            switch (filterType)
            {
                case TargetingFilterType.Beeline:
                    return FilterTargetsBeeline;
                
                case TargetingFilterType.Maprules:
                    return FilterTargetsMapRules;
                
                default:
                    return null;
            }
        }

        /// <summary>
        /// The basic checks come first and return early; a victim that passes them is accepted if
        /// any of the three zone rules allows the attacker's zone to reach the victim's zone.
        /// </summary>
        private bool FilterTargetsMapRules(SimCombatant potentialVictim, ZeusGameState state)
        {
            if (!potentialVictim.IsTargetable(state)) { return false; }
            if (potentialVictim.Hitpoints == null) { return false; }
            if (!potentialVictim.GetCombatantData().Tags.Match(targetingData.Whitelist, targetingData.Blacklist)) { return false; }
            
            ZeusSimulation.Zone victimZone = ZeusSimulation.GetZone(potentialVictim.position);
            ZeusSimulation.Zone predatorZone = ZeusSimulation.GetZone(combatant.position);

            if (ZeusSimulation.BeelineAttacksAllowed(predatorZone, victimZone)) { return true; }
            if (ZeusSimulation.BridgeTargeting(predatorZone, victimZone)) { return true; }
            if (ZeusSimulation.NavMapReversalAllowed(predatorZone, victimZone, combatant.faction)) { return true; }
            
            return false;
        }
        
        private bool FilterTargetsBeeline(SimCombatant potentialVictim, ZeusGameState state)
        {
            if (!potentialVictim.IsTargetable(state)) { return false; }
            if (potentialVictim.Hitpoints == null) { return false; }
            if (!potentialVictim.GetCombatantData().Tags.Match(targetingData.Whitelist, targetingData.Blacklist)) { return false; }

            return true;
        }

        public enum TargetingFilterType
        {
            None,
            Beeline,
            Maprules
        }
    }
}
