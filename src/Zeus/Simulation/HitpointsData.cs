/*
 * Holds a unit's hitpoints, default 10; HitpointsDecayingData extends it with decay settings.
 */
namespace Zeus.Simulation
{
    public class HitpointsData : JsonData
    {
        #region Properties
        
        [ShowUnityProperty("hitpoints", "10")]
        public int Hitpoints { get; protected set; }
        
        #endregion
        #region Constructors

        public HitpointsData()
        {}

        #endregion
    }
}
