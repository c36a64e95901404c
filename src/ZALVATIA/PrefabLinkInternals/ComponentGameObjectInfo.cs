using UnityEngine;

namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// A change to a nested prefab's GameObject: which of active state, layer and tag change (flags), the layer and the tag (an index into the string pool).
	/// </summary>
	[System.Serializable]
	public class ComponentGameObjectInfo : PrefabReferenceInfo
	{
		public ComponentGameObjectFlags componentGameObjectFlags;
		public int layer;
		public int tagStringReference;
	}
}
