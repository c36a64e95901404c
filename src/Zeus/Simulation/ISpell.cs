using Zeus.Messaging;

namespace Zeus.Simulation
{
    /// <summary>
    /// A spell which is advanced by the simulation until it reports that it is finished.
    /// </summary>
    public interface ISpell
    {
        int ID { get; }
        Faction Faction { get; }
        /// <summary>
        /// Takes the whole simulation rather than the game state used by ITickable.Tick, and
        /// returns whether the spell has finished.
        /// </summary>
        bool Tick(ZeusSimulation simulation, ICombatEventListener listener);
    }
}
