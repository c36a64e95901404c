/*
 * Extends HitpointsData, so it carries Hitpoints too, and adds an amount of decay per tick
 * (default 1) and a tick frequency (default 0).
 */
namespace Zeus.Simulation
{
    public class HitpointsDecayingData : HitpointsData
    {
        #region Properties

        [ShowUnityProperty("decayPerTick", "1")]
        public int HitpointsDecay { get; protected set; }

        [ShowUnityProperty("tickFrequency", "0")]
        public int TickFrequency { get; protected set; }

        #endregion

        #region Constructors
        
        public HitpointsDecayingData()
        {}

        #endregion
    }
}
