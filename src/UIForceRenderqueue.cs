/*
 * Once, on the first LateUpdate, sets one material's render queue, on per-renderer copies when
 * makeUnique is set or else on shared materials, which changes it for every renderer using them.
 */
using UnityEngine.UI;
using UnityEngine;

public sealed class UIForceRenderqueue : MonoBehaviour
{
	public int materialIndex;
	public bool makeUnique;
	public int queueIndex = 3000;
	private bool initialized;

    private void LateUpdate()
    {
		if (!initialized)
		{
			// Set before the Renderer lookup, so an object without a Renderer is never checked
			// again.
			initialized = true;

			Renderer rend = GetComponent<Renderer>();
			if (rend != null)
			{
				if (makeUnique)
				{
					Material[] materials = rend.materials;
					if (materials != null)
					{
						materials[materialIndex].renderQueue = queueIndex;
						rend.materials = materials;
					}
				}
				else
				{
					Material[] materials = rend.sharedMaterials;
					if (materials != null)
					{
						materials[materialIndex].renderQueue = queueIndex;
						rend.sharedMaterials = materials;
					}
				}
			}
		}
    }
}
