/*
 * Creates the game's global manager singletons once and provides two debugging and memory helpers.
 * Init runs only until it has succeeded once. It creates the managers in a fixed order, with the
 * scene manager last, after the project's own managers. UnloadUnusedAssets is a coroutine that
 * releases unreferenced assets and then forces a garbage collection, waiting a frame after each
 * step. DumpClasses logs every loadable class in every assembly. The two cached yield instructions
 * are shared, so coroutines can yield them without allocating.
 */
using System;
using System.Collections;
using System.Reflection;
using UnityEngine;


public static class Core
{
	public static YieldInstruction WaitForEndOfFrame { get { return waitForEndOfFrame; } }
	public static YieldInstruction WaitForFixedUpdate { get { return waitForFixedUpdate; } }
	
	
	/// <summary>
	/// The coreInitialized flag is set only after every manager has been created, so later calls do
	/// nothing.
	/// </summary>
	public static void Init()
	{
		if ( !coreInitialized )
		{
			SingletonGlobals.Init();
			DebugLog.Info( "Core.Init()" );
			// DeviceSettings is created before SceneManager, whose Use512Scenes reads it.
			MonoSingletonAuto<DeviceSettings>.Create();
			MonoSingletonAuto<TimeManager>.Create();
			MonoSingletonAuto<ZALVATIA.UIManager>.Create();
			ProjectGlobals.CreateManagers();
			MonoSingletonAuto<ZALVATIA.SceneManager>.Create();
			coreInitialized = true;
		}
	}
	
	
	public static IEnumerator UnloadUnusedAssets()
	{
		DebugLog.Debug( "UnloadUnusedAssets()" );
		yield return Resources.UnloadUnusedAssets();
		yield return WaitForEndOfFrame;
		DebugLog.Debug( "UnloadUnusedAssets() Complete" );
		
		// The collection runs after the asset unload has completed, so objects released by that
		// unload can be reclaimed.
		DebugLog.Debug( "System.GC.Collect()" );
		System.GC.Collect();
		yield return WaitForEndOfFrame;
		DebugLog.Debug( "System.GC.Collect() Complete" );
	}
	
	
	public static void DumpClasses()
	{
		foreach( Assembly assembly in AppDomain.CurrentDomain.GetAssemblies() )
		{
			foreach( Type type in Helper.GetLoadableTypes( assembly ) )
			{
				if ( type.IsClass )
				{
					// This uses LogError rather than an info log, so every class shows up as an
					// error entry.
					Debug.LogError( "Assembly : " + assembly.FullName + " Class : " + type.Name );
				}
			}
		}
	}
	
	
	private static bool             coreInitialized = false;
	private static YieldInstruction waitForEndOfFrame = new WaitForEndOfFrame();
	private static YieldInstruction waitForFixedUpdate = new WaitForFixedUpdate();
}
