using System;

namespace ZALVATIA.PrefabLinkInternals
{
	/// <summary>
	/// Which properties of a nested prefab's GameObject a prefab link changes.
	/// </summary>
	[Flags]
	public enum ComponentGameObjectFlags
	{
		none = 0,
		hasActiveEnabled = 1 << 0,
		hasActiveDisabled = 1 << 1,
		hasLayer = 1 << 2,
		hasTag = 1 << 3
	}
}
