/*
 * Holds a countdown before death, default 1000, and whether a stopwatch is shown for it; the
 * setters are protected, so code outside this class and its subclasses cannot assign them.
 */
namespace Zeus.Simulation
{
    public class DeathCounterData : JsonData
    {
        #region Properties

        [ShowUnityProperty("timer", "1000", "Countdown timer until death.")]
        public int Timer { get; protected set; }

        [ShowUnityProperty("showStopwatch", "false", "Show nice stopwatch until death.")]
        public bool ShowStopwatch { get; protected set; }

        #endregion
        #region Constructors

        public DeathCounterData()
        {}

        #endregion
        #region BaseClass Overrides
        #endregion
        #region Methods
        #endregion
    }
}
