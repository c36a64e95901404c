/*
 * Holds how fast a unit moves, in cells per time step, as a float so fractions are allowed
 * (default 1), and whether it is a flyer that ignores blocked areas.
 */
namespace Zeus.Simulation
{
    public class MovementData : JsonData
    {
        #region Properties

        [ShowUnityProperty("speed", "1", "The speed (in cells) that this unit will intend on moving per time step.")]
        public float Speed { get; set; }

        [ShowUnityProperty("isFlyer", "false", "Flyer's are a special case. They will ignore blocked out areas.")]
        public bool IsFlyer { get; set; }

        #endregion
        #region Constructors

        public MovementData()
        {}

        #endregion
    }
}
