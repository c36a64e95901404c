using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// Instantiate this component into every scene you wish to be considered part of a scene group.
/// </summary>
public class SceneRoot : MonoBehaviour
{
	public string     sceneRootName = string.Empty;
	/// <summary>
	/// Extra checks are meant to be added with +=. Replacing the delegate drops this default, and
	/// setting it to null makes IsSceneReady throw.
	/// </summary>
	public Func<bool> isSceneReady = () => 
	{
		return true; //we always have at least this delegate called when checking if a sceneroot is ready. 
	};								 
	
	
	private void Awake()
	{
		// When the flag is set, this root survives later non-additive scene loads.
		if ( SceneCollection.additiveLoadingHack == true )
		{
			DontDestroyOnLoad( this );
		}
	}
	
	
	/// <summary>
	/// Each delegate is invoked separately because invoking a multicast Func returns only the last
	/// result; checking stops at the first false.
	/// </summary>
	public bool IsSceneReady()
	{
		var invocationList = isSceneReady.GetInvocationList();
		foreach( var i in invocationList )
		{
			System.Object returnValue = i.DynamicInvoke( null );
			bool boolValue = Convert.ToBoolean( returnValue );
			if ( boolValue == false )
			{
				return false;
			}
		}
		return true;
	}
	
	
	/// <summary>
	/// Only components on this GameObject are checked, not those on its children.
	/// </summary>
	public List<ISceneRoot> GetSceneInterfaceComponents()
	{
		var sceneInterfaceList = new List<ISceneRoot>();
		var componentList = GetComponents<MonoBehaviour>();
		foreach( var component in componentList )
		{
			if ( typeof( ISceneRoot ).IsAssignableFrom( component.GetType() ) )
			{
				sceneInterfaceList.Add( component as ISceneRoot );
			}
		}
		return sceneInterfaceList;
	}
}
