namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// A property of a nested prefab's component that the link sets: the component (index into the component list), the property path and the value (indices into the string pool).
	/// </summary>
	[System.Serializable]
	public class ComponentPropertyInfo
	{
		public int componentIndex;
		public int propertyPathReference;
		public int valueData;
	}
}
