/*
 * Empty BlastData subclass used as the data type for the blast entries in CombatantLevelData.
 */
namespace Zeus.Simulation
{
    public class SimpleBlastData : BlastData
    {
        public SimpleBlastData() {  }
    }
}
