/*
 * Death action that damages every matching enemy within an elliptical range of the dying unit. It
 * then creates a blast at the unit's position if one was supplied.
 */
using System.Collections.Generic;

namespace Zeus.Simulation
{
    class AOEDeathDamage : IDeathAction
    {
        private readonly SimCombatant combatant;
        private readonly AOEDeathDamageData data;
        private readonly BlastData blast;
        private readonly ZeusSimulation simulation;

        public AOEDeathDamage(SimCombatant combatant, AOEDeathDamageData data, BlastData blast, ZeusSimulation simulation)
        {
            this.combatant = combatant;
            this.data = data;
            this.blast = blast;
            this.simulation = simulation;
        }

        public void Perform(ICombatEventListener listener, ZeusGameState state)
        {
            // Keeps only enemies whose tags pass the whitelist/blacklist match and that have a
            // Hitpoints component, so the loop below can call TakeDamage without a null check.
            List<SimCombatant> units = state.GetObjectsInRange(combatant.position, combatant.faction.Enemy(), data.RangeEllipse, x => x.GetCombatantData().Tags.Match(data.Whitelist, data.Blacklist) && x.Hitpoints != null);

            foreach (SimCombatant troop in units)
            {
                // Structures take their own damage value, separate from other units.
                int damage = troop.IsStructure() ? data.DamageStructures : data.Damage;
                troop.Hitpoints.TakeDamage(state, listener, damage);
            }

            if (blast != null)
            {
                BlastManager.CreateBlast(blast, combatant.faction, combatant.position, simulation, state, listener);
            }
        }
    }
}
