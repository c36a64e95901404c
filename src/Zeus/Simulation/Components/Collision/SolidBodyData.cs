/*
 * Holds collision body settings (mass, an immovable flag and a collision layer), with public
 * setters unlike the other data holders here.
 */
using Zeus.Simulation.Collision;

namespace Zeus.Simulation.Components.Collision
{
    public class SolidBodyData : JsonData
    {
        [ShowUnityProperty("mass", "0")]
        public float Mass { get; set; }

        [ShowUnityProperty("isImmovable", "false")]
        public bool IsImmovable { get; set; }

        [ShowUnityProperty("collisionLayer", "None")]
        public CollisionResolver.CollisionLayer CollisionLayer { get; set; }
    }
}
