/*
 * Serializable game card data: identity, level, rarity, display text and a base card looked up by
 * ID through the card definition manager. After deserialization it pools its strings, marks the
 * card upgradable when it has a level-up ID, and works out how many cards an upgrade costs.
 */
using System;
using UnityEngine;

public partial class GameCardDefinition : CardDefinition, ISerializationCallbackReceiver
{
	public int id;

	public int level;

	public string rarity;

	public string baseID;

	public bool disabled;

	public int discoveryArena;

	public string friendlyName;

	public string friendlyType;

	public string description;

	public string tactics;

	public string[] displayStats;

	[NonSerialized]
	public int cardsForUpgrade;

	[NonSerialized]
	public bool canUpgrade;

	public GameCardDefinition GetBaseCard()
	{
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(baseID) as GameCardDefinition;
	}

	public T GetBaseCard<T>() where T : GameCardDefinition
	{
		return MonoSingletonAuto<CardDefinitionManager>.Instance.CardDefinition(baseID) as T;
	}

	public virtual void OnAfterDeserialize()
	{
		baseID = GlobalStringCache.String(baseID, typeof(CreepCardDefinition), "baseID");
		PoolBaseStrings();
		canUpgrade = !string.IsNullOrEmpty(levelUpID);
		if (!canUpgrade)
		{
			return;
		}
		// A cost matches when its text before the first '_' equals that of friendlyID. For
		// example, friendlyID "knight_1" with cost "knight_2:5" gives 5, and a match with no ':'
		// gives 1. The last match wins, and with no match the count stays 0.
		foreach (string cost in levelUpCost)
		{
			if (cost.Split('_')[0] == friendlyID.Split('_')[0])
			{
				string[] parts = cost.Split(':');
				cardsForUpgrade = (parts.Length >= 2) ? int.Parse(parts[1]) : 1;
			}
		}
	}

	public void OnBeforeSerialize()
	{
	}
}
