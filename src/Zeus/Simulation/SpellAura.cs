/*
 * Declares an empty class that holds no state and does nothing.
 */
namespace Zeus.Simulation
{
    public class SpellAura
    {
        public SpellAura()
        {
        }
    }
}
