/*
 * Declares a class that holds no state and has only an empty parameterless constructor.
 */
namespace Zeus.Simulation
{
    public class CastOnSpawn
    {
        public CastOnSpawn()
        {
        }
    }
}
