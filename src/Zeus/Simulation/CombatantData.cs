/*
 * Holds configuration for one combatant type: spawn action and timing, an optional intro
 * animation, tags, size, shielding, solid body data and an array of per-level data read through a
 * clamping indexer.
 */
using log4net;

using Zeus.Simulation.Components.Collision;

namespace Zeus.Simulation
{
    public class CombatantData : JsonDataConfiguration
    {
        public enum ActionType
        {
            Move,
            None
        }

        public CombatantData()
        {
        }

        [ShowUnityProperty("spawnAction", "Move")]
        public ActionType SpawnAction { get; set; }

        [ShowUnityProperty("introAnimation", "", "An optional animation to play at the start, overrides the default freeze behaviour.")]
        public string IntroAnimation { get; protected set; }

        [ShowUnityProperty("showSpawnClock", "false", "Show the spawn clock that waits for the initial time delay.")]
        public bool ShowSpawnClock { get; set; }

        [ShowUnityProperty("clockOffset", "0,0", "Grid coords for clock offset")]
        public GridVector ClockOffset { get; protected set; }

        [ShowUnityProperty("initialTimeDelay", "0", "Initial time delay in ms.")]
        public int InitialTimeDelay { get; set; }

        private static readonly ILog logger = LogManager.GetLogger(typeof(CombatantData));

        [ShowComponentData(null, "levels", null, "level data")]
        public CombatantLevelData[] LevelData { get; set; }

        /// <summary>
        /// Levels at or beyond the array length are clamped to the last entry and logged as errors,
        /// so level 7 with 5 entries returns LevelData[4]. A negative index is not clamped, and an
        /// empty or null array makes any access throw.
        /// </summary>
        public CombatantLevelData this[int i]
        {
            get
            {
                if (i >= LevelData.Length)
                {
                    // Cap the upgrades to the amount of supplied data.
                    logger.ErrorFormat("Accessing level data property out of bounds {0} of {1}, {2}. Capping. FIX DESIGN!!!!!1", i, LevelData.Length, Name);
                    i = LevelData.Length - 1;
                }

                return LevelData[i];
            }
        }

        [ShowUnityProperty("tags", "", "Add tags to filter attackers")]
        public TagSet Tags { get; set; }

        [ShowUnityProperty("aiTags", "", "Additional Tags for the AI")]
        public TagSet AiTags { get; set; }

        /// <summary>
        /// Held as separate x and y radii, so the unit's size can differ per axis.
        /// </summary>
        [ShowUnityProperty("radius", "30,30", "Radius (size) of this unit")]
        public GridVector Radius { get; set; }

        [ShowComponentData("CollisionComponent", "solidBodyData", typeof(CollisionComponent), null)]
        public SolidBodyData SolidBodyData { get; set; }

        [ShowUnityProperty("shielded", "false", "Is the unit shielded")]
        public bool Shielded { get; protected set; }

        [ShowUnityProperty("deployedHero", "false")]
        public bool DeployedHero { get; set; }
    }
}
