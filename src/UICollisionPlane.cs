/*
 * Lets a UI element be hit by rays against a rectangle in its own plane. It registers with the
 * UICollisionPlaneManager singleton while enabled, and deregisters on disable only if that
 * instance is still valid. Raycast checks the layer mask first. It then intersects the plane,
 * drops points by a distance test, and finally checks local-space extents before filling the hit.
 */
using System;
using UnityEngine;

public class UICollisionPlane : MonoBehaviour
{
    // Attachment
    private UIElement element;

    // Plane config
    private Vector2 extents = Vector2.one;
    /// <summary>
    /// Reused and overwritten on every Raycast call.
    /// </summary>
    private Plane plane = new Plane();
    private Vector3 center = Vector3.zero;

    #region Accessors
    /// <summary>
    /// Full width and height; the test in Raycast uses half of each. For example, (4,2) accepts
    /// local x within 2 of center.x and y strictly within 1.
    /// </summary>
    public Vector2 Extents
    {
        get
        {
            return extents;
        }
        set
        {
            extents = value;
        }
    }
    public Vector3 Center
    {
        get
        {
            return center;
        }
        set
        {
            center = value;
        }
    }
    public UIElement Element
    {
        get
        {
            return element;
        }
        set
        {
            element = value;
        }
    }
    #endregion

    /// <summary>
    /// Element is only looked up here, so Raycast returns false before Start unless the property
    /// was set.
    /// </summary>
    private void Start()
    {
        element = GetComponent<UIElement>();
    }

    private void OnEnable()
    {
        // Register with manager.
        MonoSingletonAuto<UICollisionPlaneManager>.Instance.Register(this);
    }

    private void OnDisable()
    {
        // Deregister from manager.
        if (MonoSingletonAuto<UICollisionPlaneManager>.ValidInstance() == true)
        {
            MonoSingletonAuto<UICollisionPlaneManager>.Instance.Deregister(this);
        }
    }

    public bool Raycast(Ray ray, int layerMask, ref UIRaycastHit hit)
    {
        if (element != null)
        {
            // Ensure our layer mask allows for our attached game object's layer, if not, we're ignored.
            if ((1 << element.gameObject.layer & layerMask) != 0)
            {
                float distance = 0.0f;
                Transform elementTransform = element.CachedTransform;
                Vector3 forward = elementTransform.forward;

                // Raycast the plane.
                plane.normal = forward;
                // A Unity Plane keeps dot(normal, p) + distance = 0, so this passes the plane
                // through center plus the element's position.
                plane.distance = Vector3.Dot(-forward, center + elementTransform.position);

                if (plane.Raycast(ray, out distance))
                {
                    Vector3 location = ray.GetPoint(distance);

                    // Within the extent bounds?
                    Vector3 positionTest = location - (center + elementTransform.position);
                    // A quick reject before the transform: points farther from the anchor than the
                    // length of extents are dropped.
                    if (positionTest.sqrMagnitude <= extents.sqrMagnitude)
                    {
                        Vector3 localPoint = elementTransform.InverseTransformPoint(location);

                        // The x edge counts as a hit, but the y edge does not.
                        if (Math.Abs(localPoint.x - center.x) <= extents.x / 2.0f && Math.Abs(localPoint.y - center.y) < extents.y / 2.0f)
                        {
                            hit.distance = distance;
                            hit.point = location;
                            hit.element = element;
                            hit.sortValue = hit.point.z;

                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }
}
