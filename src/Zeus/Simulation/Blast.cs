/*
 * Serializable blast settings: the main and knock-back radii, a mass and a collision layer. Each
 * property carries a ShowUnityProperty attribute holding a key and a value string. SimpleBlast is
 * an empty IBlast implementation.
 */
using Zeus.Simulation.Collision;

namespace Zeus.Simulation
{
    public class BlastData : JsonData
    {
        public BlastData() {  }

        [ShowUnityProperty("radius", "10,10")]
        public GridVector Radius { get; set; }

        [ShowUnityProperty("knockBackRadius", "10,10")]
        public GridVector KnockBackRadius { get; set; }

        [ShowUnityProperty("mass", "1")]
        public float Mass { get; set; }

        [ShowUnityProperty("layer", "All", null)]
        public CollisionResolver.CollisionLayer Layer { get; set; }
    }

    public class SimpleBlast : IBlast
    {

    }
}
