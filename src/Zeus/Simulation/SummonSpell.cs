/*
 * Casts troops onto the field after a delay. The first Tick tells the listener the cast has
 * started, and later ticks count down the cast time. When it runs out, NumberOfUnits troops of
 * TroopId are spawned at the target and Tick returns true.
 */
using Zeus.Messaging;

namespace Zeus.Simulation
{
    public class SummonSpell : ISpell
    {
        private readonly SummonSpellData summonSpellData;
        private readonly GridVector targetPosition;
        private int ticksLeft;
        private bool performedCast;

        public SummonSpell(int id, SummonSpellData summonSpellData, Faction faction, GridVector targetPosition)
        {
            ID = id;
            this.summonSpellData = summonSpellData;
            Faction = faction;
            this.targetPosition = targetPosition;
            // CastTime 1.5 with a 100 ms step gives 15, so the spawn happens on the fifteenth
            // Tick; a cast time under one step spawns on the first.
            this.ticksLeft =(int)(summonSpellData.CastTime * 1000f / Dravetor.Simulation.ActionCommandQueue.TimeDeltaMillis);
        }

        public int ID { get; private set; }
        
        public Faction Faction { get; private set; }

        public bool Tick(ZeusSimulation simulation, ICombatEventListener listener)
        {
            if (!performedCast)
            {
                listener.OnCastSummonSpell(ID, Faction, ticksLeft, targetPosition);
                performedCast = true;
            }
            --ticksLeft;
            if (ticksLeft <= 0)
            {
                UnitData unitData = simulation.GetDatabaseEntry<UnitData>(summonSpellData.TroopId);
                simulation.SpawnTroops(Faction,summonSpellData.TroopLevel-1, unitData, summonSpellData.NumberOfUnits,
                    targetPosition, 0, 0, SpawnRulesData.PlacementType.SpawnAnywhere);
                return true;
            }

            return false;
        }
    }
}
