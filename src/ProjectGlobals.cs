/*
 * Project-wide constants and start-up hooks: project and text database names, default language and
 * JSON library, UI reference resolution, and reference devices for shadow, LOD and full-building
 * thresholds. CreateManagers creates the core singleton managers one after another, then sets a 60
 * fps target and touch input. Other hooks list the partitions to hide or keep loaded and give the
 * global scenes prefab path and object name.
 */
using ZALVATIA;
using UnityEngine;
using UnityEngine.Advertisements;

public static class ProjectGlobals
{
	public static readonly string CompanyName = "Fabrikam";

	public static readonly string ProjectName = "CCB";

	public static readonly string TextDBName = "HeistLocalisedText";

	public static readonly string defaultLanguage = "English";

	public const EPSJson.JsonLib defaultJson = EPSJson.JsonLib.UnityJson;

	/// <summary>
	/// The UI reference resolution is portrait, 640 wide by 960 high.
	/// </summary>
	public static readonly float uiReferenceWidth = 640f;

	public static readonly float uiReferenceHeight = 960f;

	public static bool testShooty = true;

	public static readonly Hardware.iDevice minShadowPerf = Hardware.iDevice.iPhone5;

	public static readonly Hardware.iDevice minLODPerf = Hardware.iDevice.iPadMini1;

	public static readonly Hardware.iDevice minFullBuildingPerf = Hardware.iDevice.iPhone5;

	private static RuntimeAnimatorController forceRuntimeAnimatorController = null;

	private static bool forceLinkMethods = false;

	public static string[] PrefabLinkGlobalStrings = new string[0];

	public static void CreateManagers()
	{
		MonoSingletonAuto<LanguageManager>.Create();
		MonoSingletonAuto<TextManager>.Create();
		MonoSingletonAuto<EPSAnalyticsManager>.Create();
		MonoSingletonAuto<EPSHeapDumpManager>.Create();
		MonoSingletonAuto<EventManager>.Create();
		MonoSingletonAuto<UIManager>.Create();
		Application.targetFrameRate = 60;
		InputManager.UseTouches = true;
		RegisterCustomUpdates();
	}

	public static void OnGlobalScenesLoaded()
	{
	}

	/// <summary>
	/// Only the Skins partition is hidden.
	/// </summary>
	public static PartitionID[] HidePartitions()
	{
		return new PartitionID[1] { PartitionID.Skins };
	}

	public static PartitionID[] PersistentPartitions()
	{
		return new PartitionID[2]
		{
			PartitionID.SceneGroups,
			PartitionID.Persistent
		};
	}

	private static void RegisterCustomUpdates()
	{
	}

	public static uint MissionSortIndex(uint offset, uint length)
	{
		// Tuning constants must already be loaded. When uiSortIndex is exactly 0 this returns 0
		// without calling the native plugin; any other value forwards offset and length to it.
		return (!(MetaConstsManager.metaConsts.uiSortIndex != 0f)) ? 0u : EPSNativePlugin.MissionSortIndex(offset, length);
	}

	public static string GlobalScenesPrefabPath()
	{
		return "Assets/GameData/Prefabs/Global Scenes.prefab";
	}

	public static string GlobalScenesObjectName()
	{
		return "Global Scenes";
	}
}
