/*
 * Decides the device's memory, performance and graphics capability levels and applies Unity
 * quality and timing settings from them. OnCreate builds a Hardware description, and Initialise
 * loads the stored levels from PlayerPrefs, falling back to defaults, before tuning quality
 * settings. Once tuning constants are loaded, ApplyTweakSheetProperties recomputes the memory and
 * performance levels from the device year class and per-device overrides. The levels live in
 * static fields, so static helpers such as PerfIsAtLeast and the LOD bias lookup read the same
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ZALVATIA;
using Math = System.Math;
using UnityEngine;

public sealed class DeviceSettings : MonoSingletonAuto<DeviceSettings>
{
	private static readonly string lowMemFSDivisorPreferenceKey = "DS_LowMemFSDivisor";

	private static readonly string deviceCapsMemLevelPreferenceKey = "DS_DeviceCapsMemLevel";

	private static readonly string deviceCapsPerfLevelPreferenceKey = "DS_DeviceCapsPerfLevel";

	private static readonly string deviceCapsGfxLevelPreferenceKey = "DS_DeviceCapsGfxLevel";

	private Hardware hardware;

	private Hardware.BuildTargets currentBuildTarget;

	public Hardware.iDevice editorEmulateDevice;

	private Hardware.iDevice forcedGameDevice;

	private Hardware.iDevice currentDevice;

	private bool audioIsAlreadyPlaying;

	/// <summary>
	/// Memory level 0 means the small memory model; these levels persist through the PlayerPrefs
	/// keys above.
	/// </summary>
	private static int _deviceCapsMemLevel;

	private static int _deviceCapsPerfLevel;

	private static int _deviceCapsGfxLevel;

	private List<float> gameLODBias;

	public static int BetaBuild
	{
		get
		{
			int result = 0;
			return result;
		}
	}

	public bool IsIPhone()
	{
		return hardware.iosDeviceType == Hardware.DeviceType.Phone;
	}

	public bool IsIPad()
	{
		return hardware.iosDeviceType == Hardware.DeviceType.Pad;
	}

	public static int IsJailBroken()
	{
		return EPSNativePlugin.IsJailBroken();
	}

	public bool AudioIsAlreadyPlaying
	{
		get
		{
			return audioIsAlreadyPlaying;
		}
	}

	public static float AudioVolume()
	{
		return 0f;
	}

	public static void ConfigureLibGC()
	{
	}

	public bool IsMetalDevice()
	{
		return hardware.iosIsMetalDevice;
	}

	public static uint DeviceSpecLevel(uint offset, uint length)
	{
		return EPSNativePlugin.DeviceSpecLevel(offset, length);
	}

	public static int DeviceCapsMemLevel
	{
		get
		{
			return _deviceCapsMemLevel;
		}
	}

	public static int DeviceCapsPerfLevel
	{
		get
		{
			return _deviceCapsPerfLevel;
		}
	}

	public static int DeviceCapsGfxLevel
	{
		get
		{
			return _deviceCapsGfxLevel;
		}
	}

	/// <summary>
	/// Compares the current perf level with the level Hardware gives the named device; with no live
	/// instance it answers false, so callers take the low-end path.
	/// </summary>
	public static bool PerfIsAtLeast(Hardware.iDevice dev)
	{
		if (MonoSingletonAuto<DeviceSettings>.ValidInstance())
		{
			return _deviceCapsPerfLevel >= MonoSingletonAuto<DeviceSettings>.Instance.hardware.DeviceCapsPerfLevel(dev);
		}
		return false;
	}

	/// <summary>
	/// With no live instance this answers true, so callers again treat the device as low-end.
	/// </summary>
	public static bool PerfIsLessThan(Hardware.iDevice dev)
	{
		if (MonoSingletonAuto<DeviceSettings>.ValidInstance())
		{
			return _deviceCapsPerfLevel < MonoSingletonAuto<DeviceSettings>.Instance.hardware.DeviceCapsPerfLevel(dev);
		}
		return true;
	}

	/// <summary>
	/// Each level starts at its Max value and drops to Mid or Min when the year class falls below
	/// the matching year threshold. For example, thresholds Min 2013 and Mid 2015 with a year class
	/// of 2014 give the Mid level.
	/// </summary>
	private static void SetDeviceCaps()
	{
		if (MetaConstsManager.metaConsts == null)
		{
			Debug.LogError("Attempt to set device caps before metaconsts loaded");
			return;
		}
		string[] devCapsOverride = MetaConstsManager.metaConsts.devCapsOverride;
		_deviceCapsMemLevel = MetaConstsManager.metaConsts.devCapsMemDefaultLevelMax;
		_deviceCapsPerfLevel = MetaConstsManager.metaConsts.devCapsPerfDefaultLevelMax;
		int yearClass = DeviceYearClass.CategorizeByYear();
		if (yearClass < MetaConstsManager.metaConsts.devCapsMemDefaultYearMin)
		{
			_deviceCapsMemLevel = MetaConstsManager.metaConsts.devCapsMemDefaultLevelMin;
		}
		else if (yearClass < MetaConstsManager.metaConsts.devCapsMemDefaultYearMid)
		{
			_deviceCapsMemLevel = MetaConstsManager.metaConsts.devCapsMemDefaultLevelMid;
		}
		if (yearClass < MetaConstsManager.metaConsts.devCapsPerfDefaultYearMin)
		{
			_deviceCapsPerfLevel = MetaConstsManager.metaConsts.devCapsPerfDefaultLevelMin;
		}
		else if (yearClass < MetaConstsManager.metaConsts.devCapsPerfDefaultYearMid)
		{
			_deviceCapsPerfLevel = MetaConstsManager.metaConsts.devCapsPerfDefaultLevelMid;
		}
		if (devCapsOverride == null)
		{
			return;
		}
		string device = AndroidSystemInfo.Device;
		// Entries take the form "device|mem|perf". The first entry whose device field equals the
		// Android device name replaces both levels, and entries with fewer than three fields are
		// skipped.
		foreach (string entry in devCapsOverride)
		{
			string[] parts = entry.Split('|');
			if (parts.Length >= 3)
			{
				if (parts[0] == device)
				{
					// On a bad number TryParse writes 0, so a malformed field sets that level to
					// 0.
					int.TryParse(parts[1], out _deviceCapsMemLevel);
					int.TryParse(parts[2], out _deviceCapsPerfLevel);
					break;
				}
			}
		}
		// Initialise restores these stored levels on later launches; they are written only when an
		// override list exists.
		PlayerPrefs.SetInt(deviceCapsMemLevelPreferenceKey, _deviceCapsMemLevel);
		PlayerPrefs.SetInt(deviceCapsPerfLevelPreferenceKey, _deviceCapsPerfLevel);
		PlayerPrefs.Save();
	}

	public bool UseSmallMemoryModel
	{
		get
		{
			return _deviceCapsMemLevel == 0;
		}
	}

	public bool UseNonResidentUI
	{
		get
		{
			return UseSmallMemoryModel;
		}
	}

	public override void OnCreate()
	{
		hardware = new Hardware(forcedGameDevice);
		Initialise();
	}

	public void SetEditorEmulateDevice(Hardware.iDevice device)
	{
	}

	/// <summary>
	/// Enabling selects the quality level named after the build target; disabling resets to level
	/// 0.
	/// </summary>
	public void OnEnable()
	{
		SetQualityLevel();
	}

	public void OnDisable()
	{
		QualitySettings.SetQualityLevel(0, false);
	}

	/// <summary>
	/// The body runs only when the build target differs from the last one applied. Stored mem and
	/// perf levels win unless overridePlayerPrefs is set; without them, mem falls back to 0 and
	/// perf to the hardware default. The gfx level ignores the flag.
	/// </summary>
	public void Initialise(bool overridePlayerPrefs = false)
	{
		if (currentBuildTarget != Hardware.BuildTarget)
		{
			currentBuildTarget = Hardware.BuildTarget;
			currentDevice = hardware.iosDevice;
			if (PlayerPrefs.HasKey(deviceCapsMemLevelPreferenceKey) && !overridePlayerPrefs)
			{
				_deviceCapsMemLevel = PlayerPrefs.GetInt(deviceCapsMemLevelPreferenceKey);
			}
			else
			{
				_deviceCapsMemLevel = 0;
			}
			if (PlayerPrefs.HasKey(deviceCapsPerfLevelPreferenceKey) && !overridePlayerPrefs)
			{
				_deviceCapsPerfLevel = PlayerPrefs.GetInt(deviceCapsPerfLevelPreferenceKey);
			}
			else
			{
				_deviceCapsPerfLevel = hardware.DevCapsPerfLevel;
			}
			if (PlayerPrefs.HasKey(deviceCapsGfxLevelPreferenceKey))
			{
				_deviceCapsGfxLevel = PlayerPrefs.GetInt(deviceCapsGfxLevelPreferenceKey);
			}
			else
			{
				_deviceCapsGfxLevel = 0;
			}
			SetQualityLevel();
			QualitySettings.pixelLightCount = 1;
			// Thresholds compare against reference device models: full-resolution textures from
			// iPad2 performance up, anisotropic filtering from iPhone4S, and four bone weights
			// from iPhone5.
			if (PerfIsAtLeast(Hardware.iDevice.iPad2))
			{
				QualitySettings.masterTextureLimit = 0;
			}
			else
			{
				QualitySettings.masterTextureLimit = 1;
			}
			if (PerfIsAtLeast(Hardware.iDevice.iPhone4S))
			{
				QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
			}
			else
			{
				QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
			}
			if (PerfIsAtLeast(Hardware.iDevice.iPhone5))
			{
				QualitySettings.antiAliasing = 0;
			}
			else if (PerfIsAtLeast(Hardware.iDevice.iPad3))
			{
				QualitySettings.antiAliasing = 0;
			}
			else
			{
				QualitySettings.antiAliasing = 0;
			}
			QualitySettings.softVegetation = false;
			QualitySettings.shadowProjection = ShadowProjection.CloseFit;
			QualitySettings.shadowCascades = 1;
			QualitySettings.shadowDistance = 150f;
			if (PerfIsAtLeast(Hardware.iDevice.iPhone5))
			{
				QualitySettings.blendWeights = BlendWeights.FourBones;
			}
			else if (PerfIsAtLeast(Hardware.iDevice.iPad2))
			{
				QualitySettings.blendWeights = BlendWeights.TwoBones;
			}
			else
			{
				QualitySettings.blendWeights = BlendWeights.OneBone;
			}
			QualitySettings.vSyncCount = 0;
			QualitySettings.lodBias = 1f;
			QualitySettings.maximumLODLevel = 0;
			QualitySettings.particleRaycastBudget = 256;
			// The physics step runs at 50 Hz, and a frame's delta time is capped at one third of a
			// second.
			Time.fixedDeltaTime = 0.02f;
			Time.maximumDeltaTime = 0.333333343f;
			Time.timeScale = 1f;
		}
	}

	/// <summary>
	/// Picks the quality entry whose name exactly matches the build target's enum name, using its
	/// index; with no match, level 0 is used.
	/// </summary>
	private void SetQualityLevel()
	{
		string name = Enum.GetName(typeof(Hardware.BuildTargets), currentBuildTarget);
		int qualityLevel = 0;
		string[] names = QualitySettings.names;
		foreach (string qualityName in names)
		{
			if (qualityName.Equals(name))
			{
				qualityLevel = Array.IndexOf(names, qualityName);
				break;
			}
		}
		QualitySettings.SetQualityLevel(qualityLevel, false);
	}

	/// <summary>
	/// Waiting for the constants also keeps SetDeviceCaps from logging its error.
	/// </summary>
	public void ApplyTweakSheetProperties()
	{
		if (MetaConstsManager.metaConsts == null)
		{
			return;
		}
		SetDeviceCaps();
	}

	/// <summary>
	/// Builds a 10-slot table once, defaulting each slot to 1, from "endLevel|bias" entries. Each
	/// entry fills the slots after the previous end up to and including endLevel, so end levels
	/// must stay below 10. For example, "2|0.5" then "5|0.8" give 0.5 for levels 0-2, 0.8 for 3-5
	/// and 1 for 6-9. Later changes to the constants are not picked up.
	/// </summary>
	public float GetGameLODBias()
	{
		if (gameLODBias == null)
		{
			int startLevel = 0;
			string[] deviceSettings_gameLODBiasLevels = MetaConstsManager.metaConsts.deviceSettings_gameLODBiasLevels;
			gameLODBias = new List<float>(10);
			for (int i = 0; i < 10; i++)
			{
				gameLODBias.Add(1f);
			}
			foreach (string entry in deviceSettings_gameLODBiasLevels)
			{
				string[] parts = entry.Split('|');
				int endLevel = int.Parse(parts[0]);
				float value = float.Parse(parts[1], CultureInfo.InvariantCulture);
				for (int j = startLevel; j < endLevel + 1; j++)
				{
					gameLODBias[j] = value;
				}
				startLevel = endLevel + 1;
			}
		}
		// Perf levels above 9 share the last slot.
		int index = Math.Min(DeviceCapsPerfLevel, 9);
		return gameLODBias[index];
	}
}
