/*
 * Holds the settings for a summon spell: unit count, troop and level, cast time, indicator size
 * and animation name. Each property carries a ShowUnityProperty-style attribute with a key string,
 * a value and optional descriptive text.
 */
namespace Zeus.Simulation
{
	using Simulation;
	using UnityEngine;

	public class SummonSpellData : JsonData
	{
		[ShowUnityProperty("numberOfUnits", 5, null)]
		public int NumberOfUnits { get; protected set; }

		/// <summary>
		/// Unlike its neighbours, TroopId has a public setter, so code outside the class can change
		/// it.
		/// </summary>
		[ShowUnityPropertyTableSelection("design", "troops", "troopId", null, "The Troop.")]
		public int TroopId { get; set; }

		[ShowUnityProperty("troopLevel", 1, null)]
		public int TroopLevel { get; protected set; }

		[ShowUnityProperty("castTime", 3, null)]
		public float CastTime { get; protected set; }

		[ShowUnityProperty("indicatorSize", 50, "Size of the targeting indicator")]
		public int IndicatorSize { get; protected set; }

		[ShowUnityProperty("summonAnimation", "Ability", "Play this animation for summoning")]
		public string AnimationSummon { get; protected set; }
	}
}
