/*
 * Death action that damages the player of the dying combatant's own faction by a fixed amount
 * through FactionData.DamagePlayer. Clone returns a new instance that shares the same data and
 * combatant.
 */
namespace Zeus.Simulation
{
    public class FixedDeathDamage : IDeathAction
    {
        private readonly FixedDeathDamageData data;
        private readonly SimCombatant combatant;

        public FixedDeathDamage(FixedDeathDamageData data, SimCombatant combatant)
        {
            this.data = data;
            this.combatant = combatant;
        }

        public void Perform(ICombatEventListener listener, ZeusGameState state)
        {
            FactionData faction = state.GetFaction(combatant.faction);

            faction.DamagePlayer(data.DamageToPlayer, listener);
        }

        public object Clone()
        {
            return new FixedDeathDamage(data, combatant);
        }
    }
}
