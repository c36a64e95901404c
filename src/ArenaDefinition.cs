using UnityEngine;

/// <summary>
/// One arena of the ladder (an asset): its place in the list, the rank that unlocks it, whether the arena list
/// shows it, whether it is the tutorial's arena or is announced but not open yet, the battle chips a match there
/// costs and wins, and the cards (friendly ids without the level) first found there.
/// </summary>
public class ArenaDefinition : ScriptableObject
{
	public int index;
	public int rank;
	public bool isVisible = true;
	public bool isTutorial;
	public int chipWager;
	public int chipReward;
	public bool isComingSoon;
	public string[] cardsAvailable;

	/// <summary>Whether the player's rank has unlocked this arena.</summary>
	public bool isActive
	{
		get { return MonoSingletonAuto<ProfileManager>.Instance.GetProfile().PlayerRank >= rank; }
	}
}
