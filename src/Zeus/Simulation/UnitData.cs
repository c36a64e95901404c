/*
 * Design-table row for troops, extending CombatantData with view and audio prefab names. SimTroop
 * returns it from GetCombatantData.
 */
using static Zeus.Simulation.GameData;

namespace Zeus.Simulation
{
    [RegisterUnityTable(typeof(UnitData), "design", "troops")]
    public class UnitData : CombatantData
    {
    	[ShowUnityProperty("view", "", "The associated view, this will be combined with the faction colour before loading.")]
    	public string ViewPrefab { get; set; }

        [ShowUnityProperty("audio", "", "The associated audio.")]
    	public string AudioPrefab { get; set; }
    }
}
