/*
 * Typed wrappers around Unity PlayerPrefs that scope every key to the current profile by prefixing
 * its UID and an underscore, so each profile's values stay apart. Bools are stored as the ints 1
 * and 0, and TimeSpans as their ToString text. Each read takes a fallback that is returned when
 * the key is absent. Every call fetches the UID from the ProfileManager instance.
 */
using System;
using UnityEngine;

public static class PlayerPrefsHelper
{
	public static bool ContainsKey(string key)
	{
		string storageKey = GenerateStorageKey(key);
		return UnityEngine.PlayerPrefs.HasKey(storageKey);
	}

	public static void WriteInt(string key, int val)
	{
		string storageKey = GenerateStorageKey(key);
		UnityEngine.PlayerPrefs.SetInt(storageKey, val);
	}

	public static int ReadInt(string key, int fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return UnityEngine.PlayerPrefs.GetInt(storageKey, fallback);
	}

	public static void WriteTimeSpan(string key, TimeSpan val)
	{
		string storageKey = GenerateStorageKey(key);
		UnityEngine.PlayerPrefs.SetString(storageKey, val.ToString());
	}

	public static TimeSpan ReadTimeSpan(string key, TimeSpan fallback)
	{
		string storageKey = GenerateStorageKey(key);
		string readVal = UnityEngine.PlayerPrefs.GetString(storageKey, fallback.ToString());
		TimeSpan result = new TimeSpan();
		// A stored string that does not parse as a TimeSpan yields the fallback instead of
		// throwing.
		if (!TimeSpan.TryParse(readVal, out result))
		{
			result = fallback;
		}

		return result;
	}

	public static void WriteBool(string key, bool val)
	{
		string storageKey = GenerateStorageKey(key);
		int storable = val ? 1 : 0;
		PlayerPrefs.SetInt(storageKey, storable);
	}

	public static bool ReadBool(string key, bool fallback)
	{
		string storageKey = GenerateStorageKey(key);
		int fBit = fallback ? 1 : 0;
		int result = PlayerPrefs.GetInt(storageKey, fBit);
		// Only a stored 1 reads true; any other int, such as 2, reads false.
		return result == 1;
	}

	public static void WriteString(string key, string val)
	{
		string storageKey = GenerateStorageKey(key);
		PlayerPrefs.SetString(storageKey, val);
	}

	public static string ReadString(string key, string fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.GetString(storageKey, fallback);
	}

	public static void WriteFloat(string key, float val)
	{
		string storageKey = GenerateStorageKey(key);
		PlayerPrefs.SetFloat(storageKey, val);
	}

	public static float ReadFloat(string key, float fallback)
	{
		string storageKey = GenerateStorageKey(key);
		return PlayerPrefs.GetFloat(storageKey, fallback);
	}

	private static string GenerateStorageKey(string suffix)
	{
		// For example, with UID "u42", key "volume" is stored as "u42_volume". The UID is read on
		// each call, so a profile switch changes which entries are seen.
		string result = MonoSingletonAuto<ProfileManager>.Instance.GetUID() + "_" + suffix;
		return result;
	}
}
