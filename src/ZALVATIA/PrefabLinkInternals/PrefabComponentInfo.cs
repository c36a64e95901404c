using UnityEngine;

namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// A component of a nested prefab that the link modifies or adds: the component once found, whether the link creates it, and its type (an index into the assembly-type pool).
	/// </summary>
	[System.Serializable]
	public class PrefabComponentInfo : PrefabReferenceInfo
	{
		public Component component;
		public bool create;
		public int typeReference;
	}
}
