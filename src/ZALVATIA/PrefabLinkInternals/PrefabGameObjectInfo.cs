using UnityEngine;

namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// A GameObject of a nested prefab the link refers to: the prefab's object and the instantiated one it became.
	/// </summary>
	[System.Serializable]
	public class PrefabGameObjectInfo : PrefabReferenceInfo
	{
		public GameObject gameObject;
		public GameObject activeGameObject;
	}
}
