using UnityEngine;

/// <summary>
/// Moves the renderers under this object (meshes, sprites, particles) to another sorting layer, e.g. to draw a
/// tutorial character above a popup.
/// </summary>
public class ChangeMeshRenderLayer : MonoBehaviour
{
	[SerializeField]
	private string sortingLayerName = "Default";

	public void UpdateSortingLayers(string layerName)
	{
		sortingLayerName = layerName;
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
		{
			r.sortingLayerName = layerName;
		}
	}
}
