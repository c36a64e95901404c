/*
 * Static helpers for the UI layer. They round positions to whole screen units, scale values by
 * UIManager.DefinitionScalar, find the nearest UIElement at or above a GameObject, compute element
 * rectangles from pivot and render size, and draw debug outlines. The touch-event helpers resolve
 * a GameObject to an element through FindParentElement and forward the handler to that element's
 * Root. They do nothing when the element or its Root is missing. CalculateRenderRect supplies both
 * Offset and the camera placement in UIViewport3D.
 */
using ZALVATIA;
using System.Collections.Generic;
using UnityEngine;

//---------------------------------------------------------------------------------
public static class UIUtility
{
    //---------------------------------------------------------------------------------
    public static Vector3 RoundToScreenCoordinates(Vector3 coord)
    {
        // Mathf.Round sends halves to the even neighbour (2.5 gives 2, 3.5 gives 4); z is kept as
        // is.
        return new Vector3(Mathf.Round(coord.x), Mathf.Round(coord.y), coord.z);
    }

    //---------------------------------------------------------------------------------
    public static void RoundToScreenCoordinates(Vector3[] coords)
    {
        // A null collection is ignored; otherwise every element's x and y are rounded in place.
        if (coords != null)
        {
            for (int i = 0; i < coords.Length; ++i)
            {
                // Vector3 is a struct, so the element is copied, changed and stored back.
                var coord = coords[i];

                coord.x = Mathf.Round(coord.x);
                coord.y = Mathf.Round(coord.y);

                coords[i] = coord;
            }
        }
    }

    //---------------------------------------------------------------------------------
    public static void RoundToScreenCoordinates(List<Vector3> coords)
    {
        if (coords != null)
        {
            for (int i = 0; i < coords.Count; ++i)
            {
                // The List indexer returns a copy of the struct, so the write-back below is what
                // changes the list.
                var coord = coords[i];

                coord.x = Mathf.Round(coord.x);
                coord.y = Mathf.Round(coord.y);

                coords[i] = coord;
            }
        }
    }

    //---------------------------------------------------------------------------------
    public static int AdjustForDefinition(int value)
    {
        // The cast truncates toward zero: 3 with a scalar of 1.5 gives 4.5, which becomes 4.
        return (int)((float)value * UIManager.DefinitionScalar);
    }

    //---------------------------------------------------------------------------------
    public static float AdjustForDefinition(float value)
    {
        return value * UIManager.DefinitionScalar;
    }

    //---------------------------------------------------------------------------------
    public static void AdjustForDefinition(Size value, ref Size result)
    {
        // Writes into the caller's result instead of returning a new value.
        float scalar = UIManager.DefinitionScalar;

        result.width = value.width * scalar;
        result.height = value.height * scalar;
    }

    //---------------------------------------------------------------------------------
    public static Size AdjustForDefinition(Size value)
    {
        float scalar = UIManager.DefinitionScalar;

        return new Size(value.width * scalar, value.height * scalar);
    }

    //---------------------------------------------------------------------------------
    public static RectOffset AdjustForDefinition(RectOffset value)
    {
        // Each side is rounded to the nearest integer with RoundToInt, unlike the int overload,
        // which truncates.
        float scalar = UIManager.DefinitionScalar;

        return new RectOffset(
            Mathf.RoundToInt((float)value.left * scalar),
            Mathf.RoundToInt((float)value.right * scalar),
            Mathf.RoundToInt((float)value.top * scalar),
            Mathf.RoundToInt((float)value.bottom * scalar));
    }

    //---------------------------------------------------------------------------------
    public static UIElement FindParentElement(GameObject go)
    {
        if (go != null)
        {
            // The walk starts at go's own transform, so a UIElement on go itself is returned
            // before any on its parents; null comes back when no ancestor up to the scene root has
            // one.
            for (var transform = go.transform; transform != null; transform = transform.parent)
            {
                var element = transform.GetComponent<UIElement>();

                if (element != null)
                {
                    return element;
                }
            }
        }

        return null;
    }

    //---------------------------------------------------------------------------------
    public static Vector2 Offset(UIElement elementFrom, UIElement elementTo)
    {
        var offset = Vector2.zero;

        // Unity's bool conversion is false for null or destroyed objects, and the offset stays
        // zero in that case.
        if (elementFrom && elementTo)
        {
            var fromRect = CalculateRenderRect(elementFrom);
            var toRect = CalculateRenderRect(elementTo);

            // Dividing by the scalar that AdjustForDefinition multiplies by: a from-x of 200, a
            // to-x of 100 and a scalar of 2 give an offset of 50.
            offset.x = (fromRect.x - toRect.x) / UIManager.DefinitionScalar;
            offset.y = (fromRect.y - toRect.y) / UIManager.DefinitionScalar;
        }

        return offset;
    }

    //---------------------------------------------------------------------------------
    public static void AddClickEvent(GameObject go, UIRoot.TouchEventHandler del)
    {
        // The handler is registered against the nearest element at or above go, which may be a
        // parent rather than go itself.
        var element = FindParentElement(go);

        if (element != null && element.Root != null)
        {
            element.Root.AddClickEvent(element, del);
        }
    }

    //---------------------------------------------------------------------------------
    public static void AddReleaseEvent(GameObject go, UIRoot.TouchEventHandler del)
    {
        var element = FindParentElement(go);

        if (element != null && element.Root != null)
        {
            element.Root.AddReleaseEvent(element, del);
        }
    }

    //---------------------------------------------------------------------------------
    public static void AddLeaveEvent(GameObject go, UIRoot.TouchEventHandler del)
    {
        var element = FindParentElement(go);

        if (element != null && element.Root != null)
        {
            element.Root.AddLeaveEvent(element, del);
        }
    }

    //---------------------------------------------------------------------------------
    public static void AddDragEvent(GameObject go, UIRoot.TouchEventHandler del)
    {
        var element = FindParentElement(go);

        if (element != null && element.Root != null)
        {
            element.Root.AddDragEvent(element, del);
        }
    }

    //---------------------------------------------------------------------------------
    public static void RemoveClickEvent(GameObject go, UIRoot.TouchEventHandler del)
    {
        // Removal resolves the element the same way, so it matches a handler added through the
        // same GameObject.
        var element = FindParentElement(go);

        if (element != null && element.Root != null)
        {
            element.Root.RemoveClickEvent(element, del);
        }
    }

    //---------------------------------------------------------------------------------
    public static void RemoveReleaseEvent(GameObject go, UIRoot.TouchEventHandler del)
    {
        var element = FindParentElement(go);

        if (element != null && element.Root != null)
        {
            element.Root.RemoveReleaseEvent(element, del);
        }
    }

    //---------------------------------------------------------------------------------
    public static void RemoveLeaveEvent(GameObject go, UIRoot.TouchEventHandler del)
    {
        var element = FindParentElement(go);

        if (element != null && element.Root != null)
        {
            element.Root.RemoveLeaveEvent(element, del);
        }
    }

    //---------------------------------------------------------------------------------
    public static void RemovDragEvent(GameObject go, UIRoot.TouchEventHandler del)
    {
        var element = FindParentElement(go);

        if (element != null && element.Root != null)
        {
            element.Root.RemoveDragEvent(element, del);
        }
    }

    //---------------------------------------------------------------------------------
    public static void DebugOutlineElement(UIElement element, Color colour)
    {
        // Local rectangle around the pivot: with pivot x 0.5 and width 100, left is -50 and right
        // is 50.
        float left = -(element.RenderTransform.pivot.x * element.RenderSize.width);
        float right = left + element.RenderSize.width;
        float top = -(element.RenderTransform.pivot.y * element.RenderSize.height);
        float bottom = top + element.RenderSize.height;

        // Corners are placed at local z -1 and then converted to world space through the element's
        // transform.
        var tl = element.transform.TransformPoint(new Vector3(left, top, -1.0f));
        var tr = element.transform.TransformPoint(new Vector3(right, top, -1.0f));
        var br = element.transform.TransformPoint(new Vector3(right, bottom, -1.0f));
        var bl = element.transform.TransformPoint(new Vector3(left, bottom, -1.0f));

        // Debug.DrawLine draws for a single frame, so the outline only persists while this is
        // called every frame.
        Debug.DrawLine(tl, tr, colour);
        Debug.DrawLine(tr, br, colour);
        Debug.DrawLine(br, bl, colour);
        Debug.DrawLine(bl, tl, colour);
    }

    //---------------------------------------------------------------------------------
    public static void DebugOutlinePoints(Vector2[] points, Color colour)
    {
        // Runs Length+1 times with modulo indices so the last point joins back to the first; the
        // array must hold at least one point.
        for (int i = 0; i <= points.Length; ++i)
        {
            int p1 = i % points.Length;
            int p2 = (i + 1) % points.Length;

            // Point y values are negated and drawn at z -1 directly, without any element
            // transform.
            Vector3 v1 = new Vector3(points[p1].x, -points[p1].y, -1.0f);
            Vector3 v2 = new Vector3(points[p2].x, -points[p2].y, -1.0f);

            Debug.DrawLine(v1, v2, colour);
        }
    }

    //---------------------------------------------------------------------------------
    public static Rect CalculateRenderRect(UIElement element)
    {
        var pivot = element.RenderTransform.pivot;
        var size = element.RenderSize;

        // Same pivot-relative rectangle as the debug outline; pivot (0,0) with size 100x50 gives
        // left 0, right 100, top 0 and bottom 50.
        float left = -(pivot.x * size.width);
        float right = left + size.width;
        float top = -(pivot.y * size.height);
        float bottom = top + size.height;

        var cachedTransform = element.CachedTransform;

        // Only the two diagonal corners are transformed, so the result is axis-aligned even if the
        // transform rotates.
        var tl = cachedTransform.TransformPoint(new Vector3(left, top, 1.0f));
        var br = cachedTransform.TransformPoint(new Vector3(right, bottom, 1.0f));


        // With an identity transform the 100x50 example gives Rect(0, -50, 100, -50). The y is the
        // negated bottom, the height is tl.y - br.y, and callers negate the height or take its
        // absolute value.
        return new Rect(tl.x, -br.y, br.x - tl.x, -br.y - -tl.y);
    }

    //---------------------------------------------------------------------------------
    public static Rect CalculateRenderRectNoTransform(UIElement element)
    {
        // Same rectangle in the element's own space, with no transform applied.
        float left = -(element.RenderTransform.pivot.x * element.RenderSize.width);
        float right = left + element.RenderSize.width;
        float top = -(element.RenderTransform.pivot.y * element.RenderSize.height);
        float bottom = top + element.RenderSize.height;

        var tl = new Vector3(left, top, 1.0f);
        // tr holds the right-bottom corner.
        var tr = new Vector3(right, bottom, 1.0f);


        // Height here always equals minus the render height: pivot 0.5 and size 100x50 give
        // Rect(-50, -25, 100, -50).
        return new Rect(tl.x, -tr.y, tr.x - tl.x, -tr.y - -tl.y);
    }
}

//---------------------------------------------------------------------------------
