/*
 * Death action that does not spawn at once but stores a deferred action on the dying combatant.
 * CombatResolver runs that action after pruning dead units. It then looks up the configured unit
 * type and spawns Amount troops at the combatant's faction, level and position with Anywhere
 * placement.
 */
namespace Zeus.Simulation
{
    class DeathActionSpawnTroop : IDeathAction
    {
        private readonly SimCombatant combatant;
        private readonly DeathActionSpawnTroopData data;
        private readonly ZeusSimulation simulation;

        public DeathActionSpawnTroop(ZeusSimulation simulation, SimCombatant combatant, DeathActionSpawnTroopData data)
        {
            this.combatant = combatant;
            this.data = data;
            this.simulation = simulation;
        }

        public void Perform(ICombatEventListener listener, ZeusGameState state)
        {
            combatant.DeferredAction = () =>
            {
                UnitData unittype = simulation.GetDatabaseEntry<UnitData>(data.TroopId);
                simulation.SpawnTroops(combatant.faction, combatant.level, unittype, data.Amount, combatant.position, 0, 0, SpawnRulesData.PlacementType.Anywhere);
            };
        }
    }
}
