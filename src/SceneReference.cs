/*
 * A scene group whose listed scenes are shown as references inside another scene. MakeReference
 * finds each listed scene's root by name and appends a suffix to the name of every object beneath
 * it. It then parents the root under this object and removes DisabledOnLoad from it.
 * RemoveReference and OnWillSaveScene destroy those roots immediately through UnloadImmediate.
 * VerifySceneCanRun looks at components under the parented roots for a SceneReferenceAttribute
 * that forbids running.
 */
using UnityEngine;
using System.Linq;
using ZALVATIA;
using UnityEngine.SceneManagement;



public sealed class SceneReference : SceneGroup
{
	public void Start()
	{
	}
	
	
	public void MakeReference()
	{
		// Each object gets " [REFERENCE]" by default, or the ReferenceSuffix of the last component
		// on it that carries SceneReferenceAttribute.
		Hierarchy.HierarchyDelegate appendFixMessage = (GameObject obj) => 
		{
			var components = obj.GetComponents<Component>();
			string extraMessage = " [REFERENCE]";
			foreach( var component in components )
			{
				if ( ( bool )component ) //filter out missing scripts
				{
					var validationAttributes = EPSSystemExtensions._GetCustomAttributes<SceneReferenceAttribute>( component.GetType(), true ).ToList();
					var vAttr = validationAttributes.FirstOrDefault() as SceneReferenceAttribute;
					if ( vAttr != null )
					{
						extraMessage = vAttr.ReferenceSuffix;
					}
				}
				else
				{
					Debug.LogError( "OMG component is null : " + obj.name );
				}
			}
			obj.name += extraMessage ;
			return true;
		};
		
		foreach( var scene in sceneList )
		{
			GameObject sceneRoot = GameObject.Find( scene );
			if ( sceneRoot != null )
			{
				foreach( Transform child in sceneRoot.transform )
				{
					// Only descendants are renamed. The scene root keeps its name, which the later
					// GameObject.Find calls by scene name rely on.
					Hierarchy.TraverseApplyFunctor( child.gameObject, appendFixMessage );
				}
				
				// Once parented here, the root passes the parent check in VerifySceneCanRun and
				// still counts as a root for the IsValidRootObject override.
				sceneRoot.transform.parent = this.transform;
				if ( sceneRoot.GetComponent<DisabledOnLoad>() )
				{
			   		DestroyImmediate( sceneRoot.GetComponent<DisabledOnLoad>() );
			   		sceneRoot.SetActive( true );
				}
			}
		}
	}
	
	
	public void RemoveReference()
	{
		UnloadImmediate();
	}
	
	
	/// <summary>
	/// The referenced roots are destroyed before the scene is saved.
	/// </summary>
	public void OnWillSaveScene()
	{
		RemoveReference();
	}
	
	/// <summary>
	/// Direct children of this object also count as roots, because MakeReference parents scene
	/// roots here.
	/// </summary>
	protected override bool IsValidRootObject( GameObject obj )
	{
		if ( ( obj.transform.parent == null ) || ( obj.transform.parent == this.transform ) )
		{
			return true;
		}
		return false;
	}
	
	
	/// <summary>
	/// Returns false when any component under a parented root, including inactive ones, has a
	/// SceneReferenceAttribute with CanRunInReferenceScene false. The break ends only the current
	/// root's loop, but canRun stays false.
	/// </summary>
	public bool VerifySceneCanRun()
	{
		bool canRun = true;
		
		foreach( var scene in sceneList )
		{
			GameObject sceneRoot = GameObject.Find( scene );
			if ( ( sceneRoot != null ) && ( sceneRoot.transform.parent != null ) ) //only for references
			{
		   		var components = sceneRoot.GetComponentsInChildren<Component>( true );
		   		foreach( var obj in components )
		   		{
					var validationAttributes = EPSSystemExtensions._GetCustomAttributes<SceneReferenceAttribute>( obj.GetType(), true ).ToList();
					var vAttr = validationAttributes.FirstOrDefault() as SceneReferenceAttribute;
			   		if ( ( vAttr != null ) && vAttr.CanRunInReferenceScene == false )
			   		{
					   	canRun = false;
					   	break;
			   		}
		   		}
		   	}
		}
		return canRun;
	}
}
