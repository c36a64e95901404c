/*
 * Stores a per-card boolean in PlayerPrefs under the key "CardStats_" plus the card id, returning
 * false when nothing is stored. Migrate writes true for every id in the given set and then sets a
 * completion flag, which MigrationComplete reads.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CardStatsState {

	private const string MIGRATION_KEY = "CardStatsMigrationComplete";
	private const string PREFIX = "CardStats_";
	private const bool DefaultValue = false;
	private const bool MigrationValue = true;

	private static string GetKey(FrontendCardReference c)
	{
		return PREFIX + c.Id;
	}
	private static string GetKey(int id)
	{
		return PREFIX + id;
	}

	public static bool GetCardStatsState(FrontendCardReference c)
	{
		// A null card reads as the default false and is never written.
		if (c == null){
			return DefaultValue;
		}
		return PlayerPrefsHelper.ReadBool(GetKey(c), DefaultValue);
	}

	public static void SetCardStatsState(FrontendCardReference c, bool value)
	{
		if (c == null){
			return;
		}
		PlayerPrefsHelper.WriteBool(GetKey(c), value);
	}

	public static bool MigrationComplete(){
		return PlayerPrefsHelper.ReadBool(MIGRATION_KEY, DefaultValue);
	}

	public static void Migrate(HashSet<int> allCards){
		foreach(int i in allCards){
			PlayerPrefsHelper.WriteBool(GetKey(i), MigrationValue);
		}
		// The completion flag is written only after every card has been written, so it is not set
		// if the loop stops early.
		PlayerPrefsHelper.WriteBool(MIGRATION_KEY, MigrationValue);
	}
}
