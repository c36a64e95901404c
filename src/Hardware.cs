using System;
using UnityEngine;

/// <summary>
/// The device the game runs on, and how capable it is: iOS devices rank by their model, any other device ranks
/// with the most capable one.
/// </summary>
public class Hardware
{
	public enum BuildTargets
	{
		Unknown,
		iOS,
		Android,
		Standalone
	}

	public enum DeviceType
	{
		Unknown,
		Phone,
		Pad
	}

	/// <summary>Models in order of performance.</summary>
	public enum iDevice
	{
		Unknown,
		iPhone4,
		iPhone4S,
		iPad2,
		iPadMini1,
		iPad3,
		iPhone5,
		iPad4,
		iPhone5S,
		iPadAir,
		iPhone6,
		iPhone6S,
		iPhoneNewer
	}

	public readonly iDevice iosDevice;

	public readonly DeviceType iosDeviceType;

	public readonly bool iosIsMetalDevice;

	public Hardware(iDevice forcedDevice)
	{
		iosDevice = forcedDevice;
		iosDeviceType = forcedDevice == iDevice.Unknown ? DeviceType.Unknown
			: forcedDevice.ToString().StartsWith("iPad", StringComparison.Ordinal) ? DeviceType.Pad : DeviceType.Phone;
		iosIsMetalDevice = forcedDevice >= iDevice.iPhone5S;
	}

	public static BuildTargets BuildTarget
	{
		get
		{
			switch (Application.platform)
			{
				case RuntimePlatform.IPhonePlayer:
					return BuildTargets.iOS;
				case RuntimePlatform.Android:
					return BuildTargets.Android;
				default:
					return BuildTargets.Standalone;
			}
		}
	}

	public int DevCapsPerfLevel
	{
		get { return DeviceCapsPerfLevel(iosDevice == iDevice.Unknown ? iDevice.iPhoneNewer : iosDevice); }
	}

	public int DeviceCapsPerfLevel(iDevice device)
	{
		return (int)device;
	}
}
