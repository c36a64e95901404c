using UnityEngine;

using System.Collections.Generic;
using System.Text;


// The static string cache has global scope and persists until the app exits.
// It should only be used for scenarios where the set of strings is small and unchanging.
// An example is material names.
//
public static class GlobalStringCache
{
	// Maps string hashcode to a string instance which is then shared throughout the project.
	//
	static Dictionary<int, string> stringMap = new Dictionary<int, string>();


	// Certain strings get special treatment.
	//
	static string emptyString = string.Empty;


	// Diagnostics only.
	//
	static int memTotal = 0;
	static bool enableStringPooling = false;
	static bool enableLogging = false;
	static bool enableVerboseLogging = false;


	public static void Enable()
	{
		enableStringPooling = true;
		enableLogging = true;
	}


	/// <summary>
	/// Hash is h*31 + c over every character, written as (h&lt;&lt;5)-h and unrolled two characters
	/// per pass. It must stay identical to GetHashCode(string) so a builder and an equal string map
	/// to the same key. Example: "ab" gives 97*31+98 = 3105.
	/// </summary>
	public static int GetHashCode(System.Text.StringBuilder sb)
	{
		int hash = 0;

		var i = 0;
		var e = sb.Length - 1;
		for( ; i < e; i+=2)
		{
			hash = ((hash << 5) - hash) + sb[i];
			hash = ((hash << 5) - hash) + sb[i+1];
		}
		// After the loop i equals Length-1 only for odd lengths. Bumping e to Length adds that
		// last character. Example: length 3 adds sb[2] here, while length 2 adds nothing.
		e++;
		if(i < e)
			hash = ((hash << 5) - hash) + sb[i];

		return hash;
	}


	public static int GetHashCode(string s)
	{
		int hash = 0;
		
		var i = 0;
		var e = s.Length - 1;
		for( ; i < e; i+=2)
		{
			hash = ((hash << 5) - hash) + s[i];
			hash = ((hash << 5) - hash) + s[i+1];
		}
		e++;
		if(i < e)
			hash = ((hash << 5) - hash) + s[i];
		
		return hash;
	}


	public static string String(System.Text.StringBuilder sb)
	{
		if(sb.Length == 0)
			return emptyString;

		int hashcode = GetHashCode(sb);
		string s;
		bool ret = stringMap.TryGetValue(hashcode, out s);
		// Equal hashes do not prove equal text, so the length and every character are compared
		// before the cached instance is reused.
		if(ret && s.Length == sb.Length)
		{
			bool same = true;
			for(int j = 0; j < s.Length && same; j++)
				same = s[j] == sb[j];
			if(same)
				return s;
		}

		s = sb.ToString();
		// There is one entry per hash, so a different string with the same hash replaces the
		// earlier entry.
		stringMap[hashcode] = s;

		return s;
	}


	// Accepts "string" or null. If s is a unique string instance it's placed in the cache.
	//
	public static string String(string s, System.Type theType, string field)
	{
		// Pooling stays off until Enable is called, and the input is then returned unchanged, so
		// callers must always use the return value.
		if(!enableStringPooling)
			return s;

		if(s == null)
			return null;

		if(s.Length == 0)
			return emptyString;

		int hashcode = GetHashCode(s);
		string s2;
		bool ret = stringMap.TryGetValue(hashcode, out s2);
		// The comparison is by value, so a colliding but different string falls through and takes
		// over the entry.
		if(ret && s2 == s)
		{
			var numBytes = System.Text.Encoding.Unicode.GetByteCount(s);
			// This counts the UTF-16 bytes of each duplicate replaced by the cached instance,
			// which is the figure Log reports. Example: a 10-character duplicate adds 20 bytes.
			memTotal += numBytes;

			return s2;
		}

		stringMap[hashcode] = s;
		s2 = s;

		return s2;
	}


	// Accepts a null array reference, array is updated in place.
	//
	public static void Strings(string[] strings, System.Type theType, string field)
	{
		if(!enableStringPooling)
			return;

		if(strings == null)
			return;

		for(int i = 0; i < strings.Length; i++)
		{
			strings[i] = String(strings[i], theType, field);
		}
	}


	// Accepts a null list reference, list is updated in place.
	//
	public static void Strings(List<string> strings, System.Type theType, string field)
	{
		if(!enableStringPooling)
			return;

		if(strings == null)
			return;

		for(int i = 0; i < strings.Count; i++)
		{
			strings[i] = String(strings[i], theType, field);
		}
	}

	
	// Call after all strings have been added to the dictionary.
	//
	public static void Log()
	{
		if(!enableStringPooling)
			return;

		if(!enableLogging)
			return;

		float f = (float)memTotal;
		// Example: 2097152 saved bytes logs 2 Mb.
		float divisor = 1048576.0f; //2^20
		float mb = f / divisor;

		Debug.LogError( mb + "[SPOOL]" + " " + "Mb saved by string pooling");

		if(!enableVerboseLogging)
			return;
		Debug.Log("[SPOOL]");
	}
}
