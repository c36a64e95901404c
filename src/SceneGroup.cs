/*
 * Loads a list of scenes additively as one group, tracks the SceneRoot object each scene
 * contributes, and later deactivates, unloads or destroys those roots. Awake and CreateSceneList
 * split sceneList into two working lists: one without "_512" names, and one that swaps each base
 * scene for its "_512" variant when that variant is listed. SceneManager.Use512Scenes chooses
 * which list to use. LoadAsync runs a coroutine on the SceneManager singleton. The coroutine loads
 * the optional flattened scene and then every scene not yet registered, registering each name so
 * other groups skip it. sceneRootCache maps root names to SceneRoot components found in memory,
 * and rootObjectMap is rebuilt from it after every load and unload.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALVATIA;
using SceneManager = ZALVATIA.SceneManager;


[ObsoleteAttribute]
public class SceneGroup : MonoBehaviour 
{
	public delegate void EventDelegate( SceneGroup obj, EventArgs args );
	


	
	public string                            groupID;
	public List<string>                      sceneList = new List<string>();
	/// <summary>
	/// An empty value means there is no flattened scene. Otherwise it is loaded before the scene
	/// list, unless it is the root this group sits under or is already registered.
	/// </summary>
	public string                            flattenedScene = string.Empty;
	/// <summary>
	/// When false, roots that carry DisabledOnLoad stay inactive after the group loads.
	/// </summary>
	public bool                              activateDisabledRoots = true;
	
	
	public Dictionary<string , GameObject > RootObjectMap { get { return rootObjectMap; } }
	
	/// <summary>
	/// This is static, so it switches every group between asynchronous loading and LoadScene at
	/// once.
	/// </summary>
	public static bool BlockingLoad { get; set; }
	public bool Loaded { get { return loaded; } }
	
	
	private bool                            loaded = false;
	private SceneRoot                       sceneRoot = null;
	private List<string>                    workingSceneList = new List<string>();
	/// <summary>
	/// It has the same length and order as workingSceneList, with each entry either the base name
	/// or its "_512" variant.
	/// </summary>
	private List<string>                    workingSceneList_512 = new List<string>();
	
	
	private void Awake()
	{
		ProcessSceneList();
	}
	

	/// <summary>
	/// The root's SceneRoot is cached on the first hit. If there is none, the field stays null and
	/// the lookup repeats on the next call.
	/// </summary>
	public SceneRoot GetSceneRoot()
	{
		if ( sceneRoot == null )
		{
			sceneRoot = this.transform.root.GetComponent<SceneRoot>();
		}
		return sceneRoot;
	}
	
	
	/// <summary>
	/// This replaces the list's contents and rebuilds the working lists. sceneNames must not be
	/// null, or the foreach throws.
	/// </summary>
	public void CreateSceneList( string[] sceneNames )
	{
		if ( sceneList != null )
		{
			sceneList.Clear();
		}
		else
		{
			sceneList = new List<string>();
		}
		
		foreach( string s in sceneNames )
		{
			sceneList.Add( s );
		}
		ProcessSceneList();
	}
	
	
	/// <summary>
	/// Example: sceneList {"A","A_512","B"} yields workingSceneList {"A","B"} and
	/// workingSceneList_512 {"A_512","B"}. The filter is a substring test, so any name containing
	/// "_512" anywhere is dropped.
	/// </summary>
	private void ProcessSceneList()
	{
		if ( sceneList == null )
		{
			return;
		}
		
		workingSceneList.Clear();
		workingSceneList_512.Clear();
		
		//remove the 512 scenes 
		foreach( string s in sceneList )
		{
			if ( s.Contains( "_512" ) == false )
			{
				workingSceneList.Add( s );
			}
		}
		
		foreach( string s in workingSceneList )
		{
			string test512 = s + "_512";
			if ( sceneList.Contains( test512 ) )
			{
				workingSceneList_512.Add( test512 );
			}
			else
			{
				workingSceneList_512.Add( s );
			}
		}
	}
	
	
	private IEnumerable<string> WorkingSceneList()
	{
		// The choice is made on each call from the device's memory model, not when the lists are
		// built.
		if ( MonoSingletonAuto<SceneManager>.Instance.Use512Scenes() )
		{
			return workingSceneList_512;
		}
		return workingSceneList;
	}
	
	
	/// <summary>
	/// Returns null when no root with that name is in the map.
	/// </summary>
	public GameObject RootObject( string name )
	{
		GameObject o = null;
		rootObjectMap.TryGetValue( name, out o );
		return o;
	}
	
	
	/// <summary>
	/// This is a shallow copy: the new dictionary holds the same GameObject references.
	/// </summary>
	public Dictionary<string,GameObject> CloneRootObjectMap()
	{
		var cloneMap = new Dictionary<string,GameObject>( RootObjectMap.Count );
		foreach( var kvp in RootObjectMap )
		{
			cloneMap.Add( kvp.Key, kvp.Value );
		}
		return cloneMap;
	}
	
	
	public void EnableScene( string name, bool state )
	{
		GameObject o = RootObject( name );
		if ( o != null )
		{
			o.SetActive( state );
		}
	}
	
	
	/// <summary>
	/// Returns true when the load coroutine starts. Loaded becomes true only when that coroutine
	/// finishes. An empty list sets loaded at once without calling OnSceneGroupLoaded, so
	/// rootObjectMap is not rebuilt.
	/// </summary>
	public bool LoadAsync()
	{
		OnSceneGroupBeginLoad();
		DebugLog.Info( "SceneGroup {0} : begin async load of group", this.gameObject.name );
		if ( sceneList.Count > 0 )
		{
			// The coroutine belongs to the SceneManager singleton, so disabling or destroying this
			// component does not stop it.
			MonoSingletonAuto<SceneManager>.Instance.StartCoroutine( LoadSceneList_Async() );
			return true;
		}
		else
		{
			DebugLog.Info( "SceneGroup {0} : group is empty", this.gameObject.name );
			loaded = true;
			return false;
		}
	}
	
	
	private IEnumerator LoadSceneList_Async()
	{
		if ( flattenedScene != string.Empty )
		{
			string rootSceneName = GetSceneRoot().name;
			// The flattened scene is skipped when the group's own root object has that scene's
			// name.
			if ( ( rootSceneName != flattenedScene ) && ( MonoSingletonAuto<SceneManager>.Instance.SceneRegistered( flattenedScene ) == false ) )
			{
				yield return MonoSingletonAuto<SceneManager>.Instance.StartCoroutine( SceneHelper.LoadSceneAdditive( flattenedScene ) );
				MonoSingletonAuto<SceneManager>.Instance.RegisterScene( flattenedScene );
				RefreshSceneRootCache( flattenedScene );
			}
		}
		
		foreach( string sName in WorkingSceneList() )
		{
			string sFileName = sName;
			// Refreshing first lets a scene whose root is already in memory be registered without
			// being loaded again.
			RefreshSceneRootCache( sFileName );
			if ( MonoSingletonAuto<SceneManager>.Instance.SceneRegistered( sFileName ) == false )
			{
				// A cached root counts as loaded, so only the registration below happens for it.
				if ( sceneRootCache.ContainsKey( sFileName ) == false )
				{
					var timeSpan = new ZALVATIA.Utils.DebugTimeSpan( "[TIMER] loading scene : " + sFileName );
					var nSingletonRoots = CountSingletonRoots();
					
					if ( BlockingLoad == false )
					{
						yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync( sFileName, LoadSceneMode.Additive );
					}
					else
					{
						UnityEngine.SceneManagement.SceneManager.LoadScene( sFileName, LoadSceneMode.Additive );
					}

					if ( nSingletonRoots != CountSingletonRoots() )
					{
						Debug.LogError( "Scene : " + sFileName + " contains a [Singletons] root - please remove!" );
					}
					// This picks up the SceneRoot the newly loaded scene added.
					RefreshSceneRootCache( sFileName );
					timeSpan.Log();
				}
				MonoSingletonAuto<SceneManager>.Instance.RegisterScene( sFileName );
			}
		}
		
		// Roots are mapped, activated and marked loaded before the final end-of-frame wait.
		OnSceneGroupLoaded();
		yield return Core.WaitForEndOfFrame;
	}
	
	
	/// <summary>
	/// With destroy true, each root's name is deregistered and then unloaded as a scene name, so
	/// roots are expected to be named after their scenes. With false, roots are only deactivated
	/// and their scenes stay loaded and registered. The cache is cleared before BuildRootObjectMap,
	/// so the map ends up empty either way.
	/// </summary>
	public void Unload( bool destroy = true )
	{
		ForceRefreshSceneRootCache();
		
		List<GameObject> allObjects = RootObjects();
		List<string> killScenes = new List<string>();
		sceneRootCache.Clear();
		
		foreach( var obj in allObjects )
		{
			string sName = obj.name; //so we can use it after it's unity gone
			if ( destroy )
			{
				MonoSingletonAuto<SceneManager>.Instance.DeRegisterScene( sName );
				killScenes.Add( sName );
			}
			else
			{
				obj.SetActive( false );
			}
		}
		
		// The map is rebuilt before the scenes unload, while the cleared cache still leaves it
		// empty.
		BuildRootObjectMap();

		foreach( var sName in killScenes )
		{
			UnityEngine.SceneManagement.SceneManager.UnloadScene( sName );
		}
		
		OnSceneGroupUnloaded();
	}
	
	
	/// <summary>
	/// Destroys each root object immediately. Unlike Unload, it neither deregisters nor unloads the
	/// scenes.
	/// </summary>
	public void UnloadImmediate()
	{
		UnloadScenes( delegate( GameObject obj )
		{
			DestroyImmediate( obj );
		} );
	}
	
	
	public void EnableScenes( bool state )
	{
		foreach ( var name in sceneList )
		{
			// Roots are looked up by scene name in the hierarchy, not through the cache or
			// rootObjectMap.
			GameObject subScene = GameObject.Find( name );
			if ( subScene != null )
			{
				subScene.SetActive( state );
					}
				}
			}
	
	
	private void UnloadScenes( System.Action<GameObject> unloadDelegate )
	{
		// A full rescan finds roots loaded by any route, not only by this group.
		ForceRefreshSceneRootCache();
		
		List<GameObject> allObjects = RootObjects();
		sceneRootCache.Clear();
		
		foreach( var obj in allObjects )
		{
			unloadDelegate( obj );
		}
		
		BuildRootObjectMap();
		
		OnSceneGroupUnloaded();
	}
	
	
	private void OnSceneGroupBeginLoad()
	{
		loaded = false;
	}
	
	
	/// <summary>
	/// The event is broadcast before rootObjectMap is rebuilt, so listeners still see the previous
	/// map.
	/// </summary>
	public void OnSceneGroupLoaded()
	{
		EventManager.BroadcastEvent( "OnSceneGroupLoaded", this );
		BuildRootObjectMap();
		ActivateRootNodes( true, activateDisabledRoots );
		AssignLightProbes();
		loaded = true;
	}
	
	
	private void OnSceneGroupUnloaded()
	{
		loaded = false;
	}
	
	
	/// <summary>
	/// Roots with DisabledOnLoad are skipped only when activating with _activateDisabledRoots
	/// false. Deactivation applies to every non-null root.
	/// </summary>
	public void ActivateRootNodes( bool state, bool _activateDisabledRoots )
	{
		foreach( var obj in rootObjectMap.Values )
		{
			if ( obj != null )
			{
				if ( ( _activateDisabledRoots == false ) && ( state == true ) )
				{
					//is it disabled on load
					ZALVATIA.DisabledOnLoad d = obj.GetComponent<ZALVATIA.DisabledOnLoad>();
					if ( d )
					{
						continue;
					}
				}
				obj.SetActive( state );
			}
		}
	}


	
	
	/// <summary>
	/// Accepts only existing objects with no parent transform.
	/// </summary>
	protected virtual bool IsValidRootObject( GameObject obj )
	{
		if ( ( obj != null ) 
		     && ( obj.transform != null ) 
		     && ( obj.transform.parent == null ) )
		{
			return true;
		}
		return false;
	}


    /// <summary>
    /// Order is the sceneList order followed by the flattened scene. Names missing from the cache
    /// are left out, so an empty cache gives an empty list.
    /// </summary>
    private List<GameObject> RootObjects()
	{
		List<GameObject> rootObjects = new List<GameObject>( sceneRootCache.Count );
		foreach( var sName in sceneList )
		{
			if ( sceneRootCache.ContainsKey( sName ) == true )
			{
				rootObjects.Add( sceneRootCache[ sName ].gameObject );
			}
		}
		
		if ( sceneRootCache.ContainsKey( flattenedScene ) == true )
		{
			rootObjects.Add( sceneRootCache[ flattenedScene ].gameObject );
		}
		return rootObjects;
    }
	

	/// <summary>
	/// A new dictionary is created each time. Roots with the same name overwrite earlier ones.
	/// </summary>
	private void BuildRootObjectMap()
	{
		rootObjectMap = new Dictionary<string, GameObject>();
		var instances = RootObjects();

		foreach( var o in instances )
		{
			rootObjectMap[ o.name ] = o;
		}
	}
	
	
	private void AssignLightProbes()
	{
		foreach( var go in RootObjectMap.Values )
		{
			// Inactive children are searched too, because includeInactive is true.
			var probeHelper = go.GetComponentsInChildren<LightProbeHelper>( true );
			if ( probeHelper.Length > 0 )
			{
				DebugLog.Info( "AssignLightProbes : assigning asset {0} from {1}", probeHelper[ 0 ].ToString(), probeHelper[ 0 ].gameObject.name );
				probeHelper[ 0 ].Assign();
				// Only the first helper, on the first root in dictionary enumeration order, is
				// assigned.
				break; //we're only expecting 1 of these to be valid, and it only gets assigned to the first scene which has one setup.
			}
		}
	}
	
	
	/// <summary>
	/// Under each root, this collects the GameObjects of renderers marked static and combines them
	/// with the root as the static batch root.
	/// </summary>
	private void StaticBatchRootNodes() //this doesn't consider 'combining' nested prefabs as it stands .. will get more complex very quickly if we want to do that
	{
		foreach( var obj in RootObjects() )
		{
			if ( obj != null )
			{
				var go = obj.GetComponentsInChildren<Renderer>();
				List<GameObject> toBeBatched = new List<GameObject>();
				foreach( var p in go )
				{
					if ( p.gameObject.isStatic == true )
					{
						toBeBatched.Add( p.gameObject );
					}
				}
				
				StaticBatchingUtility.Combine( toBeBatched.ToArray(), obj.gameObject );
			}
		}
    }
	
	
	private void ForceRefreshSceneRootCache()
	{
		// FindObjectsOfTypeAll also returns inactive objects. Entries are keyed by name and
		// overwritten, and are removed only when the cache is cleared during unloads.
		SceneRoot[] roots = Resources.FindObjectsOfTypeAll<SceneRoot>();
		foreach( var root in roots )
		{
			sceneRootCache[ root.name ] = root;
		}
	}
	
	
	/// <summary>
	/// The full scan runs only when the name is not yet cached.
	/// </summary>
	private void RefreshSceneRootCache( string sName )
	{
		if ( sceneRootCache.ContainsKey( sName ) == true )
		{
			return;
		}
		ForceRefreshSceneRootCache();
	}
	
	
	/// <summary>
	/// Sums, across every scene name in the list, the loaded GameObjects whose name equals that
	/// scene name.
	/// </summary>
	public int CountSceneInstances()
	{
		int count = 0;
		foreach( var scene in sceneList )
		{
			count += CountSceneInstances<GameObject>( scene );
		}
		return count;
	}
	
	
	/// <summary>
	/// Counts every object of type T with exactly that name, including inactive ones.
	/// </summary>
	public int CountSceneInstances<T>( string sName ) where T : UnityEngine.Object
	{
		int count = 0;
		//"No Game Objects" are not garbage collected until the next scene load
		T[] go = Resources.FindObjectsOfTypeAll<T>();
		foreach( var o in go )
		{
			if ( o.name == sName )
			{
		   		count++;
			}
		}
		return count;
	}
	
	
	private int CountSingletonRoots()
	{
		int count = 0;
		return count;
	}
	
	
	/// <summary>
	/// Keyed by root object name and rebuilt by BuildRootObjectMap.
	/// </summary>
	private Dictionary<string, GameObject>		rootObjectMap = new Dictionary<string, GameObject>(32);
	/// <summary>
	/// Keyed by the SceneRoot GameObject's name, which the lookups here treat as the scene name.
	/// </summary>
	private Dictionary<string, SceneRoot>		sceneRootCache = new Dictionary<string, SceneRoot>(32);
}
