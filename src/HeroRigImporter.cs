/*
 * Builds a hero's visual rig at runtime from prefabs set in the inspector. ImportRig instantiates
 * rigFile as a child and positions and scales it. It then assigns animController to the rig's
 * Animator, puts materials on named skinned meshes and attaches particle effects to named bones.
 * After one second it toggles this object's collider. Repeat imports and Clear find the instance
 * by rigFile.name, so the rig's name must stay unchanged.
 */
using log4net;
using UnityEngine;

/// <summary>
/// Attached to hero prefabs, rigs hero character models.
/// </summary>
public class HeroRigImporter : MonoBehaviour
{
	private static readonly ILog logger = LogManager.GetLogger( typeof(HeroRigImporter) );

	[SerializeField] private GameObject rigFile;

	[SerializeField] private RuntimeAnimatorController animController;
	[SerializeField] private MaterialToMeshEntry[] materials;
	[SerializeField] private VfxToBoneEntry[] effects;

	[SerializeField] private Vector3 localPosition = Vector3.zero;

	[SerializeField] private Vector3 scale = Vector3.one;

	void Start()
	{
		ImportRig();
	}

	/// <summary>
	/// Instantiates the rig prefab as a child of this GameObject, unless an instance already exists,
	/// then sets up its animator, materials and effects.
	/// </summary>
	public void ImportRig() 
	{
		// Repeat calls do nothing while a child named rigFile.name exists, so only one rig
		// instance is built.
		if (RigInstanceExists())
		{
			return;
		}

		GameObject rigInstance = (GameObject)Instantiate(rigFile, gameObject.transform);
		// Renaming drops the "(Clone)" suffix Unity adds, so the name lookups in RigInstanceExists
		// and Clear can find this instance.
		rigInstance.name = rigFile.name;

		rigInstance.transform.localScale = scale;
		rigInstance.transform.localPosition = localPosition;

		Animator animator = rigInstance.GetComponent<Animator>();
		animator.runtimeAnimatorController = animController;

		foreach(var mat in materials)
		{
			SetMaterial( mat.meshName, mat.mat );
		}
		// AttachVfx ends with a Rebind, so the animator picks up the effect objects added under
		// its bones.
		AttachVfx( );

		StartCoroutine( RefreshCollider( ) );
	}

	/// <summary>
	/// Clear any imported rigs instances.
	/// </summary>
	public void Clear() 
	{
		Transform t = Helper.FindInChildren(gameObject.transform, rigFile.name);
		if (t != null)
		{
			Destroy(t.gameObject);
		}
	}

	System.Collections.IEnumerator RefreshCollider( )
	{
		// After a one-second wait, the collider on this GameObject is switched off and on again;
		// if none exists, only a warning is logged.
		var delay = new WaitForSeconds( 1 );
		yield return delay;
		var c = GetComponent<Collider>( );
		if( c != null )
		{
			c.enabled = false;
			c.enabled = true;
		}
		else
		{
			logger.WarnFormat( "Hero {0} does not have a collider - rotations will not work", rigFile.name );
		}
	}

	private bool RigInstanceExists()
	{
		return Helper.FindInChildren(gameObject.transform, rigFile.name) != null;
	}

	private void SetMaterial(string meshName, Material mat)
	{
		// The mesh is found by object name anywhere under this hierarchy. A missing object or
		// renderer logs a warning and skips only this entry.
		Transform t = Helper.FindInChildren( gameObject.transform, meshName );
		if( t == null )
		{
			logger.WarnFormat("Failed to set the material on the hero prefab: joint {0} not found", meshName);
			return;
		}

		SkinnedMeshRenderer renderer = t.GetComponent<SkinnedMeshRenderer>();
		if ( renderer == null)
		{
			logger.WarnFormat("Failed to set the material on the hero prefab: joint {0} does not has a SkinnedMeshRenderer component", meshName);
			return;
		}

		renderer.material = mat;
		logger.InfoFormat("Material : {0}", renderer.materials[0].name);
	}

	private void AttachVfx()
	{
		Animator animator = GetComponentInChildren<Animator>();
		if (animator == null)
		{
			logger.WarnFormat("Failed to find the hero animator in the child objects");
			return;
		}

		foreach(VfxToBoneEntry entry in effects)
		{
			// An entry without a prefab or bone name is skipped with a warning, and the loop goes
			// on with the rest.
			if(entry.vfxPrefab == null || string.IsNullOrEmpty(entry.boneName))
			{
				logger.WarnFormat("Failed to initialize a vfx for the unit/hero prefab");
				continue;
			}

			Transform t = Helper.FindInChildren( gameObject.transform, entry.boneName );
			if( t == null )
			{
				logger.WarnFormat( "Failed to initialize a vfx for the unit/hero prefab: bone {0} not found", entry.boneName );
				continue;
			}

			// Each effect becomes a child of its bone, offset by entry.position and named after
			// its prefab.
			ParticleSystem vfxInstance = Instantiate(entry.vfxPrefab, t);
			vfxInstance.transform.localPosition = entry.position;
			vfxInstance.name = entry.vfxPrefab.name;
		}

		animator.Rebind();
	}
}

[System.Serializable]
public class MaterialToMeshEntry
{
	public Material mat;
	public string meshName;
}

[System.Serializable]
public class VfxToBoneEntry
{
	public ParticleSystem vfxPrefab;
	public string boneName;
	public Vector3 position;
}
