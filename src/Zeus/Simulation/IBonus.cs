namespace Zeus.Simulation
{
    /// <summary>
    /// A timed or passive bonus that a combatant carries.
    /// </summary>
    public interface IBonus : ITickable
    {
        void DisableBonus(ICombatEventListener listener);

        void StopForTicks(int ticksFrozen);
    }
}
