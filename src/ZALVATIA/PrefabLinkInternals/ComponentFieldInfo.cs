namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// A serialized field of a nested prefab's component that the link sets: the component (index into the component list), the field path and the value (indices into the string pool).
	/// </summary>
	[System.Serializable]
	public class ComponentFieldInfo
	{
		public int componentIndex;
		public int propertyPathReference;
		public int valueData;
	}
}
