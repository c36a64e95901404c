/*
 * Keeps a renderer's sortingOrder tied to a reference transform's world Y, using
 * MapHelper.GetSortOrderForHeight plus a serialized offset. The value is set in Start and
 * recomputed every frame in Update.
 */
using UnityEngine;
using Zeus.Gameplay;

[RequireComponent(typeof(Renderer))]
public class ParticleSortOrderByY : MonoBehaviour
{
    [SerializeField]
    private int sortOffset;

    [SerializeField]
    private Transform referenceTransform;

    private new Renderer renderer;

    private void Start()
    {
        this.renderer = GetComponent<Renderer>();
        // With no reference assigned, the object's own transform is used, so Update always has a
        // transform to read.
        if (referenceTransform == null)
        {
            referenceTransform = transform;
        }
        this.renderer.sortingOrder = MapHelper.GetSortOrderForHeight(referenceTransform.position.y) + sortOffset;
    }

    private void Update()
    {
        this.renderer.sortingOrder = MapHelper.GetSortOrderForHeight(referenceTransform.position.y) + sortOffset;
    }
}
