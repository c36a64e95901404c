/*
 * ScriptableObject asset mapping names to sprites. Unity serializes two parallel arrays, which are
 * rebuilt into a dictionary after load and regenerated from it before save. Lookups of unknown
 * names return the sprite stored under "CardFallback".
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[CreateAssetMenu(fileName = "SpriteMap", menuName = "Dravetor/Sprite Map", order = 1)]
public class SpriteAtlasMap : ScriptableObject, ISerializationCallbackReceiver {
	[SerializeField]
	private string[] spriteKeys;

	[SerializeField]
	private Sprite[] spriteVals;

	private Dictionary<string, Sprite> spriteMap = new Dictionary<string, Sprite>();

	[CanBeNull]
	public Sprite GetSpriteByName(string name){
        // If "CardFallback" itself is not in the map, the indexer throws KeyNotFoundException
        // rather than returning null.
        return spriteMap.ContainsKey(name) ? spriteMap[name] : spriteMap["CardFallback"];
    }

	public void OnBeforeSerialize(){
		var sKeys = new List<string> (spriteMap.Count);
		var sVals = new List<Sprite> (spriteMap.Count);

		foreach (var kvp in spriteMap) {
			sKeys.Add (kvp.Key);
			sVals.Add (kvp.Value);
		}

		spriteKeys = sKeys.ToArray ();
		spriteVals = sVals.ToArray ();
	}

	public void OnAfterDeserialize(){
		// Arrays of unequal length pair up only as far as the shorter one goes. A repeated key
		// keeps the last sprite given for it.
		int count = Mathf.Min (spriteKeys.Length, spriteVals.Length);
		spriteMap = new Dictionary<string, Sprite> (count);

		for (int i = 0; i < count; i++) {
			spriteMap [spriteKeys [i]] = spriteVals[i];
		}

		// The arrays are emptied after load; OnBeforeSerialize refills them from the dictionary
		// before the next save.
		spriteKeys = null;
		spriteVals = null;
	}
}
