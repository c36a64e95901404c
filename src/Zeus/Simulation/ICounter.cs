namespace Zeus.Simulation
{
    /// <summary>
    /// A counter which can wait for a given number of ticks, and then reset itself.
    /// </summary>
    public interface ICounter : ITickable
    {
        /// <summary>
        /// Settable, so the done state can be changed outside Tick.
        /// </summary>
        bool IsDone { get; set; }
    }
}
