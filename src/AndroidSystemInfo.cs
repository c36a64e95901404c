/// <summary>
/// The Android build's device facts (android.os.Build DEVICE and HARDWARE). Off Android (as in the desktop
/// player) the player's machine answers for them.
/// </summary>
public static class AndroidSystemInfo
{
	/// <summary>The device's industrial design name (Build.DEVICE), matched against the tweak sheet's device overrides.</summary>
	public static string Device
	{
		get { return System.Environment.MachineName; }
	}

	/// <summary>The device's hardware name (Build.HARDWARE).</summary>
	public static string Hardware
	{
		get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); }
	}
}
