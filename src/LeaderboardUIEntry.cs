/*
 * Holds the data for one leaderboard row and is built either for a player or for a clan by the two
 * constructors. Each constructor sets only its own group of fields. A player entry therefore keeps
 * clanIcon at -1 and a null clan name, and a clan entry keeps its player fields null. uiObject
 * points back at the row's GameObject.
 */
using UnityEngine;

public class LeaderboardUIEntry
{
	public int position;

	public string playerName;

	public string playerIcon;

	public string playerId;

	public string clanName;

	public long clanId;

	public int clanMembersCount;

	public long clanIcon = -1L;

	public long trophiesCount;

	public bool currentPlayer;

	public bool ownClan;

	public GameObject uiObject;

	public LeaderboardUIEntry(GameObject uiObject, int position, string playerName, string playerIcon, string playerId, long trophiesCount, bool currentPlayer = false)
	{
		this.uiObject = uiObject;
		this.position = position;
		this.playerName = playerName;
		this.playerIcon = playerIcon;
		this.playerId = playerId;
		this.trophiesCount = trophiesCount;
		this.currentPlayer = currentPlayer;
	}

	public LeaderboardUIEntry(GameObject uiObject, int position, string clanName, long clanIcon, long clanId, int clanMembersCount, long trophiesCount, bool ownClan = false)
	{
		this.uiObject = uiObject;
		this.position = position;
		this.clanName = clanName;
		this.clanIcon = clanIcon;
		this.clanId = clanId;
		this.clanMembersCount = clanMembersCount;
		this.trophiesCount = trophiesCount;
		this.ownClan = ownClan;
	}
}
