namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// A recorded property modification of a nested prefab's component: the component (index into the component list), the property path and the value (indices into the string pool).
	/// </summary>
	[System.Serializable]
	public class ComponentPropertyModificationInfo
	{
		public int componentIndex;
		public int propertyPathReference;
		public int valueData;
	}
}
