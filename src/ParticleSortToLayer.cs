using UnityEngine;

/// <summary>
/// Set the particle rendering order to a fixed layer.
/// NOTE: This will mark the layer as set so there will be no real way to update the sort order.
/// </summary>
[RequireComponent(typeof(Renderer))]
public class ParticleSortToLayer : MonoBehaviour
{
    public enum Layer
    {
        Ground
    }

    [SerializeField]
    private Layer layer;

    private bool isLayerSet;

    private void Start()
    {
        SetLayer();
    }

    private void SetLayer()
    {
        // Once set, changing layer has no effect.
        if (isLayerSet) return;
        Renderer renderer = GetComponent<Renderer>();
        switch (layer)
        {
            case Layer.Ground:
                // A fixed, strongly negative order, so it draws behind higher orders on the same
                // sorting layer.
                renderer.sortingOrder = -32099;
                break;
            default:
                break;
        }
        // Set even when no case matched, so unknown values also lock.
        isLayerSet = true;
    }

    // Because we disable things occasionally for pooling, its possible for Start to not be called between the times of disable/re-enabled,
    // this is a fail-safe to ensure its actually set.
    private void OnEnable()
    {
        SetLayer();
    }
}
