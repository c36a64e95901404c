using UnityEngine;

public struct UIRaycastHit
{
    public float distance;
    public Vector3 point;
    public UIElement element;
    public float sortValue;

    /// <summary>
    /// Initialises all of the variables within this hit class to default values.
    /// </summary>
    public void Initialise()
    {
        // Raycast writes these fields only on a hit, so reset before reuse to avoid stale values.
        distance = 0.0f;
        point = Vector3.zero;
        element = null;
        sortValue = 0.0f;
    }
}
