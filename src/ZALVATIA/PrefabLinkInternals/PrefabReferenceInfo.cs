namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// Where a modified object of a nested prefab is: the component's file ID in its prefab (0 for the prefab's model transform, found by GUID), the prefab's GUID hash and the hash of the PrefabLink that instantiates it.
	/// </summary>
	[System.Serializable]
	public class PrefabReferenceInfo
	{
		public int fileID;
		public int prefabGuid;
		public int prefabLinkHash;
	}
}
