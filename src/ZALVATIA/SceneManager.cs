/*
 * Singleton scene manager that keeps one parent GameObject per PartitionID value, for grouping
 * objects under. Partitions are created on OnCreate. ProjectGlobals chooses which ones persist
 * through flushes and which start hidden. Flushing destroys the children of non-persistent
 * partitions. The manager also holds the list of registered scene names that SceneGroup checks
 * before loading, and reports whether the "_512" scene variants should be used. GlobalSceneData
 * instantiates the global-scenes prefab into the SceneGroups partition and waits for its
 * SceneGroup to load. It then notifies ProjectGlobals once.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZALVATIA
{
	public sealed class SceneManager : MonoSingletonAuto<SceneManager>
	{	
		/// <summary>
		/// Partitions are created here, so the static partition methods depend on OnCreate having
		/// run.
		/// </summary>
		public override void OnCreate()
		{
			CreatePartitions();
			RegisterEventListeners();
		}
		
		
		public static void AddToPartition( GameObject obj, PartitionID id )
		{
			// The array is indexed by the enum's numeric value.
			obj.transform.parent = Instance.partitions[ (int)id ].gameObject.transform;
		}
		
		
		public static void AddToPartition( Transform obj, PartitionID id )
		{
			obj.parent = Instance.partitions[ (int)id ].gameObject.transform;
		}
		
		
		public static GameObject GetPartition( PartitionID id )
		{
			Partition p = Instance.partitions[ (int)id ];
			if ( p != null )
			{
				return p.gameObject;
			}
			return null;
		}
		
		
		public static GameObject FindInPartition( PartitionID id, string name )
		{
			return Helper.FindInChildren( GetPartition( id ), name );
		}
		
		
		/// <summary>
		/// Returns the first match in partition index order, or null if none matches.
		/// </summary>
		public static GameObject FindInPartitions( string name )
		{
			GameObject go = null;
			
			foreach( var partition in Instance.partitions )
			{
				go = Helper.FindInChildren( partition.gameObject, name );
				if ( go )
				{
					break;
				}
			}
			
			return go;
		}
		
		
		private void CreatePartitions()
		{
			foreach( int id in Enum.GetValues( typeof( PartitionID ) ) )
			{
				Partition partition = new Partition();
				// Example: value 2 named Foo gives "[2] Partition : Foo".
				GameObject go = new GameObject( "[" + id + "] Partition : " + ( ( PartitionID ) id ).ToString() );
				go.transform.parent = this.transform;
				
				partition.gameObject = go;
				partitions[ id ] = partition;
			}
			
			foreach( var id in ProjectGlobals.PersistentPartitions() )
			{
				// The persists flag only protects a partition from FlushPartitions and
				// FlushPartition.
				partitions[ (int)id ].persists = true;
			}
			
			foreach( var id in ProjectGlobals.HidePartitions() )
			{
				// A hidden partition is inactive, so everything parented under it is inactive in
				// the hierarchy.
				partitions[ (int)id ].gameObject.SetActive( false );
			}
		}
		
		
		public static void FlushPartitions()
		{
			// Does nothing when no instance exists.
			if ( Instance )
			{
				foreach( var id in Enum.GetValues( typeof( PartitionID ) ) )
				{
					var partition = Instance.partitions[ (int)id ];
					if ( partition.persists == false )
					{
						partition.Empty();
					}
				}
			}
		}
		
		
		public static void FlushPartition( int partitionID )
		{
			if ( Instance )
			{
				// partitionID is used as an index without a range check.
				var partition = Instance.partitions[ partitionID ];
				if ( partition.persists == false )
				{
					partition.Empty();
				}
			}
		}
		
		
		public static ObjectPoolManager ObjectPools
		{
			get
			{
				// Returns null when there is no valid instance.
				if ( ValidInstance() )
				{
					return Instance.objectPoolManager;
				}
				return null;
			}
		}
		
		
		private void RegisterEventListeners()
		{
			// Adapts the event delegate's signature to the parameterless handler.
			EventSet.EventDelegate onLevelReady = ( MonoBehaviour obj, EventArgs args ) =>
			{
				OnLevelReady();
			};
			EventManager.AddListener( "OnLevelReady", onLevelReady );
		}
		
		
		private void OnLevelReady()
		{
		}
		
		
		public bool Use512Scenes()
		{
			return MonoSingletonAuto<DeviceSettings>.Instance.UseSmallMemoryModel;
		}
		
		
		public void RegisterScene( string scene )
		{
			// Duplicates are allowed, and DeRegisterScene removes one occurrence. A name
			// registered twice stays registered after a single DeRegisterScene.
			registeredScenes.Add( scene );
		}
		
		
		public void DeRegisterScene( string scene )
		{
			registeredScenes.Remove( scene );
		}
		
		
		public bool SceneRegistered( string scene )
		{
			return registeredScenes.Contains( scene );
		}
		
		
		private sealed class Partition
		{
			public GameObject gameObject;
			public bool persists;
			
			public void Empty()
			{
				// Destroy is deferred to the end of the frame, so the children stay in the
				// transform while this loop runs.
				foreach( Transform child in gameObject.transform )
				{
					UnityEngine.Object.Destroy( child.gameObject );
				}
			}
		}
		
		
		/// <summary>
		/// Sized by the count of PartitionID values and indexed by value, so the values must run
		/// from 0 to count minus 1.
		/// </summary>
		private Partition[]  partitions = new Partition[System.Enum.GetValues( typeof( PartitionID ) ).Length];
		private List<string> registeredScenes = new List<string>();
		private ObjectPoolManager objectPoolManager = new ObjectPoolManager();
	}
	
	
	[ObsoleteAttribute]
	public sealed class GlobalSceneData //as opposed to the the scene group data.
	{
		public static GameObject GlobalScenes { get { return globalScenes; } }
		public static bool GlobalScenesReady { get { return globalScenesReady; } }
		

		/// <summary>
		/// This does nothing once the scenes are ready. With no prefab given, the prefab is looked
		/// up by name. If none is found, the scenes are still marked ready. The loop polls Loaded
		/// once per frame until the group finishes.
		/// </summary>
		public static IEnumerator LoadGlobalScenes( GameObject gsPrefab = null )
		{
			if ( !globalScenesReady )
			{
				GameObject prefab = gsPrefab;
				if ( prefab == null )
				{
					prefab = FindGlobalSceneObject();
				}
				
				if ( prefab != null )
				{
					globalScenes = UnityEngine.Object.Instantiate( prefab ) as GameObject;
					// Removes the "(Clone)" suffix Instantiate adds, so the instance's name
					// matches the prefab's.
					globalScenes.name = globalScenes.name.Replace( "(Clone)", string.Empty );
					SceneManager.AddToPartition( globalScenes.transform, PartitionID.SceneGroups );
					var scenes = globalScenes.GetComponent<SceneGroup>();
					scenes.LoadAsync();
				
					while( scenes.Loaded == false )
					{	
						yield return null;
					}
					
					yield return Core.WaitForEndOfFrame;
				}
				
				OnGlobalScenesLoaded();
			}
		}
		
		
		private static GameObject FindGlobalSceneObject()
	   	{
			string globalScenesName = ProjectGlobals.GlobalScenesObjectName();
			// The results include prefab assets and inactive objects. The first parentless object
			// with the configured name wins.
			var assets = Resources.FindObjectsOfTypeAll( typeof( GameObject ) );
			foreach( var asset in assets )
			{
				var go = asset as GameObject;
				if ( go.transform.parent == null ) //only root objects
				{
					if ( go.name == globalScenesName )
					{
						return go;
					}
				}
			}
			
			DebugLog.Error( "FATAL - Failed to find global scenes object" );
			
			return null;
		}
		
		
		private static void OnGlobalScenesLoaded()
		{
			// The guard makes ProjectGlobals.OnGlobalScenesLoaded run at most once.
			if ( !globalScenesReady )
			{
				ProjectGlobals.OnGlobalScenesLoaded();
				globalScenesReady = true;
			}
		}

		
		private static bool globalScenesReady = false;
		private static GameObject globalScenes;
	}
}
