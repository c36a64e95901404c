/*
 * Design-table row for towers, adding asset names and the activation delay on top of
 * CombatantData.
 */
using static Zeus.Simulation.GameData;

namespace Zeus.Simulation
{
    [RegisterUnityTable(typeof(TowerData), "design", "towers")]
    public class TowerData : CombatantData
    {
        [ShowUnityProperty("audio", "", "The associated audio.")]
    	public string AudioPrefab { get; set; }

        [ShowUnityProperty("view3D", "", "The associated view, 3D version.")]
        public string ViewPrefab3D { get; set; }
        
        [ShowUnityProperty("activationDurationMillis", 0, "How long after activating the tower will be able to update.")]
        public int ActivationDurationMillis { get; set; }
    }
}
