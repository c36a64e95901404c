using System;

namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// A component type a prefab link names: the assembly-qualified name and the type it resolves to.
	/// </summary>
	[Serializable]
	public class PrefabLinkAssemblyType
	{
		public string assemblyString;
		public Type assemblyType;
	}
}
