using UnityEngine;

/// <summary>
/// One arena of the ladder (an asset): its place in the list, the rank that unlocks it, whether the arena list
/// shows it, whether it is the tutorial's arena, and the battle chips a match there costs and wins.
/// </summary>
public class ArenaDefinition : ScriptableObject
{
	public int index;
	public int rank;
	public bool isVisible = true;
	public bool isTutorial;
	public int chipWager;
	public int chipReward;
}
