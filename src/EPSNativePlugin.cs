/// <summary>
/// Calls into the device's native plug-in; a desktop player has none, so it answers as a device without one.
/// </summary>
public static class EPSNativePlugin
{
	/// <summary>1 when the device is jail-broken, else 0 (as the plug-in's C entry point answers).</summary>
	public static int IsJailBroken()
	{
		return 0;
	}

	public static uint DeviceSpecLevel(uint offset, uint length)
	{
		return 0;
	}

	public static uint MissionSortIndex(uint offset, uint length)
	{
		return 0;
	}
}
