namespace Zeus.Simulation
{
    /// <summary>
    /// Something which is advanced once per simulation tick.
    /// </summary>
    public interface ITickable
    {
        /// <summary>
        /// State and listener are passed on every tick instead of being stored by the implementer.
        /// </summary>
        void Tick(ZeusGameState state, ICombatEventListener listener);
    }
}
