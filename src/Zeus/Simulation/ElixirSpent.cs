/*
 * Immutable outcome of spending elixir: whether the spend succeeded, and a delay in ticks.
 */
using Zeus.Messaging;
using Zeus.Simulation.Data;

namespace Zeus.Simulation
{
    public struct ElixirSpent
    {
        public readonly bool Success;
        public readonly int DelayTicks;

        public ElixirSpent(bool success, int delayTicks)
        {
            Success = success;
            DelayTicks = delayTicks;
        }
    }
}
