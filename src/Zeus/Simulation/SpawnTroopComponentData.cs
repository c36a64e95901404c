/*
 * Holds settings for spawning troops over time: which troop, how many and at what level, plus
 * major and minor wait times and a period, all in seconds as floats with default 5.
 */
namespace Zeus.Simulation
{
    public class SpawnTroopComponentData : JsonData
    {
        #region Properties

        [ShowUnityProperty("troopId", "0")]
        public int TroopId { get; protected set; }

        [ShowUnityProperty("troopCount", "1")]
        public int TroopCount { get; protected set; }

        [ShowUnityProperty("troopLevel", "1")]
        public int TroopLevel { get; protected set; }

        /// <summary>
        /// The two wait times have public setters; the other properties' setters are protected.
        /// </summary>
        [ShowUnityProperty("majorWaitTimeSeconds", "5")]
        public float MajorWaitTimeSeconds { get; set; }

        [ShowUnityProperty("minorWaitTimeSeconds", "5")]
        public float MinorWaitTimeSeconds { get; set; }

        [ShowUnityProperty("periodInSeconds", "5")]
        public float PeriodInSeconds { get; protected set; }

        #endregion
        #region Constructors

        public SpawnTroopComponentData()
        {}

        #endregion
    }
}
