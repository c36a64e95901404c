/*
 * Asset holding a tutorial bot's settings, read by GenericTutorialBot. The deck, levels, hero and
 * tower fields are returned directly through the bot's properties, and the behaviour fields drive
 * its timers and IsActive checks.
 */
using UnityEngine;

/// <summary>
/// Describes the battle deck, hero and towers for a <see cref="GenericTutorialBot"/> bot, when playing the tutorial.
/// </summary>
public class TutorialBotDescription : ScriptableObject 
{
	/// <summary>
	/// Returned as the bot's Deck, with cardLevels as Levels, and paired with it by index.
	/// </summary>
	[Header("Battle Deck")]
	[Tooltip("Which cards are in the bot's Battle Deck. The size of this set needs to be the same size as the Card Levels set.")]
	public int[] deck;

	[Tooltip("The levels of the cards corresponding with the cards in the Battle Deck. The size of this set needs to be the same size as the Deck set. The levels here are Zero-Indexed, so 0 here corresponds with level 1, and so on.")]
	public int[] cardLevels;

	[Header("The Hero")]
	[Tooltip("The ID of the card that represents the hero used by the bot.")]
	public int heroCardId;

	[Tooltip("The level of the hero used by the bot. The level here is Zero-Indexed, so a 0 here corresponds with level 1, and so on.")]
	public int heroLevel;

	/// <summary>
	/// Hero power is tried only while the bot is active, on its own timer separate from card plays.
	/// </summary>
	[Tooltip("Whether or not the bot uses its Hero Power.")]
	public bool useHeroPower;

	[Tooltip("If using their hero power, how long between plays of its use. The hero power will still only be played if the bot's hero power is ready.")]
	public float secondsBetweenHeroPowerPlays;

	[Header("Towers")]
	[Tooltip("The ID of the card that the bot uses for the front tower.")]
	public int frontTowerId;

	[Tooltip("The level of the front tower. The level here is Zero-Indexed, so a 0 here corresponds with level 1, and so on.")]
	public int frontTowerLevel;

	[Tooltip("The ID of the card that the bot uses for the back tower.")]
	public int backTowerId;

	[Tooltip("The level of the back tower. The level here is Zero-Indexed, so a 0 here corresponds with level 1, and so on.")]
	public int backTowerLevel;

	/// <summary>
	/// When false, MakeDecision returns at once, so the hero power is never used either.
	/// </summary>
	[Header("Behaviour")]
    [Tooltip("If checked, the bot will play cards. Otherwise, the bot will not interact in its game.")]
    public bool playsCards;

	/// <summary>
	/// In GenericTutorialBot this means fewer than 4 of the bot's towers are counted while its
	/// castle still exists.
	/// </summary>
	[Tooltip("If checked, this bot will only start interacting with the game if one of its towers are destroyed.")]
	public bool waitUntilFirstTowerDestoyed;

	[Tooltip("How many seconds between each card played by the bot.")]
	public float secondsBetweenCardPlays;

	/// <summary>
	/// Subtracted from secondsBetweenCardPlays to seed the card timer, so a larger value delays the
	/// first play further.
	/// </summary>
	[Tooltip("Once the bot can play, how long in seconds will the bot begin to act?")]
	public float initialCardWaitTime;
	
	/// <summary>
	/// Checked only when waitUntilFirstTowerDestoyed is set, and it makes the bot idle once the
	/// player has no towers counted.
	/// </summary>
	[Tooltip("If ticked, the bot will not kill the player by holding back on playing cards.")]
	public bool doNotKillPlayer;

}
