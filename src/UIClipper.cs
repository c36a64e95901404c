using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class UIClipper
{
    /// <summary>
    /// Clipper works on integer points, so coordinates are multiplied by this factor and truncated,
    /// which keeps 0.1 unit precision. For example, 12.37 becomes 123 and comes back as 12.3.
    /// Truncation is toward zero, so -12.37 becomes -123.
    /// </summary>
    private static readonly float ScaleFactor = 10.0f;

    /// <summary>
    /// The top of the stack is the clip area for whatever is being drawn now. An empty stack means
    /// nothing is clipped.
    /// </summary>
    private static Stack<ClippingStackInfo> clippingStack = new Stack<ClippingStackInfo>();
    private static Vector2 localPosition = Vector2.zero;

    // Global polygon clipper objects to prevent re-allocation each frame.
    private static ClipperLibUnity.Clipper clipper = new ClipperLibUnity.Clipper();
    /// <summary>
    /// These lists, the clipper and the triangulator are shared by every call. No two clipping
    /// calls may run at the same time or interleave.
    /// </summary>
    private static List<ClipperLibUnity.IntPoint> polygon = new List<ClipperLibUnity.IntPoint>();
    private static List<ClipperLibUnity.IntPoint> clipPolygon = new List<ClipperLibUnity.IntPoint>();
    private static List<List<ClipperLibUnity.IntPoint>> solution = new List<List<ClipperLibUnity.IntPoint>>();
    private static Triangulator triangulator = new Triangulator();
    /// <summary>
    /// These are scratch buffers for the integer conversions. Every polygon handed to the complex
    /// paths may hold at most 64 points, or the writes run past the array.
    /// </summary>
    private static ClipperLibUnity.IntPoint[] intPointArray1 = new ClipperLibUnity.IntPoint[64];
    private static ClipperLibUnity.IntPoint[] intPointArray2 = new ClipperLibUnity.IntPoint[64];

    // Globally defined extra variables to prevent re-allocation in UI elements each frame.
    private static Vector2 interp = Vector2.zero;
    private static Size vertexSize = default(Size);
    private static Size uvSize = default(Size);

    // Globally defined values used in simple clipping to prevent the need for re-allocation each frame.
    private static Vector3[] simpleClippedVertices = new Vector3[4];
    /// <summary>
    /// In simple mode ClipVertices returns these shared arrays. The next simple clip overwrites the
    /// caller's results, so copy them if they must be kept.
    /// </summary>
    private static Vector2[] simpleClippedUVs = new Vector2[4];
    /// <summary>
    /// Two triangles cover a quad whose corners run top left, top right, bottom right, bottom left.
    /// </summary>
    private static int[] simpleClippedTriangles = new int[6] { 0, 1, 2, 2, 3, 0 };

    // Global polygon pre-allocated to 4 points for the elements which don't use complex clipping.
    private static Vector2[] clipSpace = new Vector2[4];

    /// <summary>
    /// Determines whether or not the clipping stack is greater than 0 signifying that an item is clipped.
    /// </summary>
    /// <returns><c>true</c> if clipping; otherwise, <c>false</c>.</returns>
    public static bool NeedsClipping()
    {
        return (clippingStack.Count > 0);
    }

    /// <summary>
    /// Pushes the clipping information onto the stack. Also sets the method to be used for further clipping if a new method is specified.
    /// This is important for example when simple clipping is being used but a UITextField has to apply complex clipping, the simple clipping will use the complex clipping algorithm from
    /// now on until it is popped off the stack.
    /// </summary>
    /// <param name="clipRect">Clip rect.</param>
    /// <param name="clipMethod">Clip method.</param>
    public static void PushClippingInfo(Vector2[] clipRect, ClipMethod clipMethod)
    {
        // Once a complex entry is on top, every nested push is forced to complex too. A simple
        // child inside a complex parent therefore never falls back to rectangle clamping.
        ClippingStackInfo info = new ClippingStackInfo();

        if (clippingStack.Count > 0)
        {
            // Sub-clip spaces for simple clipping will be done by clipping with the more complex method.
            if (clippingStack.Peek().clipMethod == ClipMethod.Complex)
                clipMethod = ClipMethod.Complex;
        }

        info.clipRect = clipRect;
        info.clipMethod = clipMethod;

        clippingStack.Push(info);
    }

    /// <summary>
    /// Pushes another clipping info onto the stack. Same as above but used if a Clipping Stack Info is already defined.
    /// </summary>
    /// <param name="info"></param>
    public static void PushClippingInfo(ClippingStackInfo info)
    {
        // The info is pushed as given. Unlike the other overload, a simple method is not promoted
        // to complex here.
        clippingStack.Push(info);
    }

    /// <summary>
    /// Pops the clipping info off the stack.
    /// </summary>
    /// <returns>The clipping info.</returns>
    public static ClippingStackInfo PopClippingInfo()
    {
        // Each push needs a matching pop. Popping an empty stack throws InvalidOperationException.
        return clippingStack.Pop();
    }

    /// <summary>
    /// Gets the clip polygon.
    /// </summary>
    /// <returns>The clip polygon.</returns>
    public static Vector2[] GetClipPolygon()
    {
        if (NeedsClipping() == true)
        {
            // Returns the stored array itself, not a copy, so editing it alters the active clip
            // area.
            return clippingStack.Peek().clipRect;
        }

        return null;
    }

    /// <summary>
    /// Gets the clip method.
    /// </summary>
    /// <returns>The clip method.</returns>
    public static ClipMethod GetClipMethod()
    {
        if (NeedsClipping() == true)
        {
            return clippingStack.Peek().clipMethod;
        }

        // With nothing pushed, callers take the simple paths.
        return ClipMethod.Simple;
    }

    /// <summary>
    /// Resets the clipping information so no clipping is done.
    /// </summary>
    public static void ResetClippingInfo()
    {
        clippingStack.Clear();
    }
    
    /// <summary>
    /// Returns whether or not any parent uses complex clipping.
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static bool UsesComplexClipping(UIElement element)
    {
        // Only ancestors are checked, not the element itself. The first complex one found ends the
        // walk.
        Transform parent = element.transform.parent;
        while (parent != null)
        {
            element = parent.GetComponent<UIElement>();
            if (element != null)
            {
                if (element.ClipMethod == ClipMethod.Complex)
                    return true;
            }
            parent = parent.parent;
        }
        return false;
    }

    /// <summary>
    /// Calculates the world space clip rectangle points for the specified element.
    /// </summary>
    /// <returns>The clip rectangle.</returns>
    /// <param name="element">Element.</param>
    public static Vector2[] CalculateWorldSpaceClipRect(UIElement element, bool useClipBorder = true)
    {
        // Writes into the element's own ClipRect array and returns that same array, which must
        // hold at least four points. Corners are ordered top left, top right, bottom right, bottom
        // left, with y growing downward.
        Vector2[] clipRect = element.ClipRect;
        
        Size elementSize = element.RenderSize;

        // This is the offset of the pivot from the top left corner. For width 100 and pivot x 0.5,
        // the rect spans -50 to 50 before the border.
        localPosition.Set(element.RenderTransform.pivot.x * elementSize.width, element.RenderTransform.pivot.y * elementSize.height);

        if (useClipBorder == true)
        {
            RectOffset border = element.ClipBorder;

            // Top left.
            clipRect[0].x = -localPosition.x + border.left;
            // The border shrinks each side inward. In the 100 wide example, left and right borders
            // of 5 give a horizontal of 10, so x runs from -45 to 45.
            clipRect[0].y = -localPosition.y + border.top;

            // Top right.
            clipRect[1].x = (clipRect[0].x + elementSize.width) - border.horizontal;
            clipRect[1].y = clipRect[0].y;

            // Bottom right.
            clipRect[2].x = clipRect[1].x;
            clipRect[2].y = (clipRect[1].y + elementSize.height) - border.vertical;

            // Bottom left.
            clipRect[3].x = clipRect[0].x;
            clipRect[3].y = clipRect[2].y;
        }
        else
        {
            // Top left.
            clipRect[0].x = -localPosition.x;
            clipRect[0].y = -localPosition.y;

            // Top right.
            clipRect[1].x = clipRect[0].x + elementSize.width;
            clipRect[1].y = clipRect[0].y;

            // Bottom right.
            clipRect[2].x = clipRect[1].x;
            clipRect[2].y = clipRect[1].y + elementSize.height;

            // Bottom left.
            clipRect[3].x = clipRect[0].x;
            clipRect[3].y = clipRect[2].y;
        }

        // Convert clip points into world space positions (including rotation)
        Transform t = element.CachedTransform;

        // Output y is the negated world y (ty is subtracted below). The rotation angle is negated
        // to give the same visual turn on this flipped axis.
        float angle = -t.eulerAngles.z;
        float tx = t.position.x;
        float ty = t.position.y;
        
        if (element.ReadFlag(UIElement.CoreFlags.ClipScaleAdjust) == true)
        {
            // The adjustment applies only when the flag is set, the scale is not one and a root
            // exists. Otherwise the raw position is used.
            Vector3 lossy = t.lossyScale;

            // Scaled clip rect, need to apply scale to element ClipRect as well.
            if (lossy != Vector3.one)
            {
                // Need root.
                if (element.Root != null)
                {
                    // Apply scaling to ClipRect.
                    UIRoot root = element.Root;

                    float rootWidth = UIUtility.AdjustForDefinition(root.Width);
                    float rootHeight = UIUtility.AdjustForDefinition(root.Height);

                    // Undoes scaling about the root centre. With root width 800, tx 600 and
                    // lossy.x 2: (600 - 400) / 2 + 400 = 500. For y, height 600, ty -100 and
                    // lossy.y 2 give (-100 + 300) / 2 - 300 = -200.
                    tx = (tx - rootWidth / 2.0f) / lossy.x + rootWidth / 2.0f;
                    ty = (ty + rootHeight / 2.0f) / lossy.y - rootHeight / 2.0f;
                }
            }
        }

        // eulerAngles.z lies in [0, 360), so only an unrotated element takes the cheaper
        // translate-only branch.
        if (Math.Abs(angle) > Mathf.Epsilon)
        {
            // Need to use full trigonometry formula since angle is not 0.
            float a = (float)Math.Cos(angle * Mathf.Deg2Rad);
            float b = (float)Math.Sin(angle * Mathf.Deg2Rad);

            // The original corner is copied out first because x is overwritten before y is
            // computed from it.
            localPosition = clipRect[0];
            clipRect[0].x = localPosition.x * a - localPosition.y * b + tx;
            clipRect[0].y = localPosition.x * b + localPosition.y * a - ty;
             
            localPosition = clipRect[1];
            clipRect[1].x = localPosition.x * a - localPosition.y * b + tx;
            clipRect[1].y = localPosition.x * b + localPosition.y * a - ty;
             
            localPosition = clipRect[2];
            clipRect[2].x = localPosition.x * a - localPosition.y * b + tx;
            clipRect[2].y = localPosition.x * b + localPosition.y * a - ty;
             
            localPosition = clipRect[3];
            clipRect[3].x = localPosition.x * a - localPosition.y * b + tx;
            clipRect[3].y = localPosition.x * b + localPosition.y * a - ty;
        }
        else
        {
            clipRect[0].x += tx;
            clipRect[0].y -= ty;
                                      
            clipRect[1].x += tx;
            clipRect[1].y -= ty;
                                      
            clipRect[2].x += tx;
            clipRect[2].y -= ty;
                                      
            clipRect[3].x += tx;
            clipRect[3].y -= ty;
        }

        if (GetClipMethod() != ClipMethod.Simple)
        {
            // Complex clipping, adjust all points so they're scaled up.
            for (int c = 0; c < 4; c++)
            {
                // Snaps complex clip corners to the same 0.1 grid the integer conversion uses, so
                // later Clipper results line up with these points. For example, 5.06 becomes 5.0.
                clipRect[c].x = ((int)(clipRect[c].x * ScaleFactor)) / ScaleFactor;
                clipRect[c].y = ((int)(clipRect[c].y * ScaleFactor)) / ScaleFactor;
            }
        }

        return clipRect;
    }

    /// <summary>
    /// Converts the provided clipping polygon into clip space using the element's center as the origin.
    /// </summary>
    /// <returns>The clip polygon to clip space.</returns>
    /// <param name="element">Element.</param>
    /// <param name="clipPolygon">Clip polygon.</param>
    public static Vector2[] ConvertClipPolygonToClipSpace(UIElement element, Vector2[] clipPolygon)
    {
        // The returned array is shared and reused by the next call; it is only reallocated when
        // the point count changes. clipPolygon must not be null.
        if (clipSpace == null || clipSpace.Length != clipPolygon.Length)
        {
            clipSpace = new Vector2[clipPolygon.Length];
        }

        Transform t = element.CachedTransform;

        // This inverts CalculateWorldSpaceClipRect. The position is removed first, then the points
        // are rotated by +angle, undoing the earlier rotation by -angle.
        float angle = t.eulerAngles.z;
        Vector3 tPos = t.position;

        int length = clipPolygon.Length;

        if (element.ReadFlag(UIElement.CoreFlags.ClipScaleAdjust) == true)
        {
            Vector3 lossy = t.lossyScale;

            // Scaled clip rect, need to apply scale to element ClipRect as well.
            if (lossy != Vector3.one)
            {
                // Need root.
                if (element.Root != null)
                {
                    // Apply scaling to ClipRect.
                    UIRoot root = element.Root;

                    float rootWidth = UIUtility.AdjustForDefinition(root.Width);
                    float rootHeight = UIUtility.AdjustForDefinition(root.Height);

                    tPos.x = (tPos.x - rootWidth / 2.0f) / lossy.x + rootWidth / 2.0f;
                    tPos.y = (tPos.y + rootHeight / 2.0f) / lossy.y - rootHeight / 2.0f;
                }
            }
        }

        if (Math.Abs(angle) > Mathf.Epsilon)
        {
            float a = (float)Math.Cos(angle * Mathf.Deg2Rad);
            float b = (float)Math.Sin(angle * Mathf.Deg2Rad);

            for (int c = 0; c < length; c++)
            {
                // Adding tPos.y removes the earlier subtraction of ty, since clip space stores
                // negated world y.
                clipSpace[c].x = (clipPolygon[c].x - tPos.x) * a - (clipPolygon[c].y + tPos.y) * b;
                clipSpace[c].y = (clipPolygon[c].x - tPos.x) * b + (clipPolygon[c].y + tPos.y) * a;
            }
        }
        else
        {
            for (int c = 0; c < length; c++)
            {
                clipSpace[c].x = clipPolygon[c].x - tPos.x;
                clipSpace[c].y = clipPolygon[c].y + tPos.y;
            }
        }
        
        return clipSpace;
    }

    /// <summary>
    /// Gets the intersection of two clip spaces.
    /// </summary>
    /// <returns>The clip areas.</returns>
    /// <param name="existingClipPolygon">Existing clip area to clip against, if <c>null</c> then <paramref name="clipRect"/> is returned.</param>
    /// <param name="clipRect">Clip area to apply clipping with.</param>
    public static Vector2[] MergeClipAreas(Vector2[] existingClipPolygon, Vector2[] clipRect)
    {
        // The caller gets the same clipRect array back, not a copy.
        if (existingClipPolygon == null)
        {
            return clipRect;
        }
        
        float rectMinX;
        float rectMaxX;
        float rectMinY;
        float rectMaxY;

        float existingMinX;
        float existingMaxX;
        float existingMinY;
        float existingMaxY;

        // The fast path assumes both polygons are axis-aligned quads in top left, top right,
        // bottom right, bottom left order, so min and max come straight from corners 0, 1 and 3.
        // Disjoint bounds return an empty array, never null. Edges that only touch are not counted
        // as disjoint.
        if (GetClipMethod() == ClipMethod.Simple && clipRect.Length == 4 && existingClipPolygon.Length == 4)
        {
            // Simple clipping and both areas are rectangles, we can use very quick code to determine the results.
            rectMinX = clipRect[0].x;
            rectMaxX = clipRect[1].x;
            rectMinY = clipRect[0].y;
            rectMaxY = clipRect[3].y;

            existingMinX = existingClipPolygon[0].x;
            existingMaxX = existingClipPolygon[1].x;
            existingMinY = existingClipPolygon[0].y;
            existingMaxY = existingClipPolygon[3].y;
        }
        else
        {
            rectMinX = float.PositiveInfinity;
            rectMaxX = float.NegativeInfinity;
            rectMinY = float.PositiveInfinity;
            rectMaxY = float.NegativeInfinity;

            existingMinX = float.PositiveInfinity;
            existingMaxX = float.NegativeInfinity;
            existingMinY = float.PositiveInfinity;
            existingMaxY = float.NegativeInfinity;
                        
            // We have either non-rectangle clip areas or simple clipping is disabled, do bounds quick check and then use clipper to do the more expensive check.
            for (int i = 0; i < clipRect.Length; i++)
            {
                rectMinX = Math.Min(rectMinX, clipRect[i].x);
                rectMaxX = Math.Max(rectMaxX, clipRect[i].x);
                rectMinY = Math.Min(rectMinY, clipRect[i].y);
                rectMaxY = Math.Max(rectMaxY, clipRect[i].y);
            }

            for (int i = 0; i < existingClipPolygon.Length; i++)
            {
                existingMinX = Math.Min(existingMinX, existingClipPolygon[i].x);
                existingMaxX = Math.Max(existingMaxX, existingClipPolygon[i].x);
                existingMinY = Math.Min(existingMinY, existingClipPolygon[i].y);
                existingMaxY = Math.Max(existingMaxY, existingClipPolygon[i].y);
            }
        }

        // Bounds check.
        if (rectMinX > existingMaxX || rectMaxX < existingMinX || rectMinY > existingMaxY || rectMaxY < existingMinY)
        {
            // Definitely no intersection in the bounds, so there is no clip area left.
            return new Vector2[0];
        }
        else if (GetClipMethod() == ClipMethod.Simple && rectMinX >= existingMinX && rectMaxX <= existingMaxX && rectMinY >= existingMinY && rectMaxY <= existingMaxY)
        {
            // New rect fits entirely within the other, nothing more to do but return the new rectangle because we know now it's a clipping against a subspace of a clipped space.
            return clipRect;
        }
        else
        {
            // The containment shortcut above is taken only in simple mode. Complex mode always
            // reaches Clipper, even when one area lies inside the other.
            if (GetClipMethod() == ClipMethod.Simple)
            {
                // Simple direct rect clipping, quick case where we just use clamps.
                Vector2[] clippedRect = new Vector2[4];

                // Existing corners are clamped into the new rect, giving the overlap. For x spans
                // 0 to 100 and 50 to 150, 0 becomes 50 and 100 stays, leaving 50 to 100.
                clippedRect[0].Set(Mathf.Clamp(existingClipPolygon[0].x, clipRect[0].x, clipRect[1].x), Mathf.Clamp(existingClipPolygon[0].y, clipRect[0].y, clipRect[3].y));
                clippedRect[1].Set(Mathf.Clamp(existingClipPolygon[1].x, clipRect[0].x, clipRect[1].x), Mathf.Clamp(existingClipPolygon[1].y, clipRect[0].y, clipRect[3].y));
                clippedRect[2].Set(Mathf.Clamp(existingClipPolygon[2].x, clipRect[0].x, clipRect[1].x), Mathf.Clamp(existingClipPolygon[2].y, clipRect[0].y, clipRect[3].y));
                clippedRect[3].Set(Mathf.Clamp(existingClipPolygon[3].x, clipRect[0].x, clipRect[1].x), Mathf.Clamp(existingClipPolygon[3].y, clipRect[0].y, clipRect[3].y));

                // If width or height becomes 0, do not clip, it will cause divide by 0 issues.
                if (Mathf.Approximately(clippedRect[0].x - clippedRect[1].x, 0) || Mathf.Approximately(clippedRect[0].y - clippedRect[3].y, 0) == true)
                {
                    // Zero width or height yields an empty area rather than a degenerate rect.
                    return new Vector2[0];
                }
                else
                {
                    return clippedRect;
                }
            }
            else
            {
                // Non-rectangle clip area or simple is disabled, use clipper for accurate intersection checks.
                polygon.Clear();
                clipPolygon.Clear();
                solution.Clear();
                clipper.Clear();

                // Assign values.
                for (int i = 0; i < existingClipPolygon.Length; i++)
                {
                    intPointArray1[i].Set((int)(existingClipPolygon[i].x * ScaleFactor), (int)(existingClipPolygon[i].y * ScaleFactor));
                    polygon.Add(intPointArray1[i]);
                }

                for (int i = 0; i < clipRect.Length; i++)
                {
                    intPointArray2[i].Set((int)(clipRect[i].x * ScaleFactor), (int)(clipRect[i].y * ScaleFactor));
                    clipPolygon.Add(intPointArray2[i]);
                }

                // Add polys.
                clipper.AddPath(polygon, ClipperLibUnity.PolyType.ptSubject, true);
                clipper.AddPath(clipPolygon, ClipperLibUnity.PolyType.ptClip, true);

                // Execute
                clipper.Execute(ClipperLibUnity.ClipType.ctIntersection, solution, ClipperLibUnity.PolyFillType.pftNonZero, ClipperLibUnity.PolyFillType.pftNonZero);

                // Only the first polygon of the solution is kept; any further pieces are dropped.
                if (solution.Count == 0 || solution[0].Count == 0)
                {
                    // No intersection so point or lines will be defined meaning there is no clip area.
                    return new Vector2[0];
                }
                else
                {
                    int vertexCount = solution[0].Count;

                    // We have a clipping result, convert back to Vector2 from ClipperLib.IntPoint and return it.
                    Vector2[] clippedClipRect = new Vector2[vertexCount];

                    for (int i = 0; i < vertexCount; i++)
                    {
                        // Points come back on the 0.1 grid, so a merged area may differ from the
                        // float inputs by up to 0.1.
                        clippedClipRect[i].Set(solution[0][i].X / ScaleFactor, solution[0][i].Y / ScaleFactor);
                    }

                    return clippedClipRect;
                }
            }
        }
    }

    /// <summary>
    /// Clips the vertices within the specified clipRect.
    /// </summary>
    /// <param name="vertices">Vertices.</param>
    /// <param name="uvs">UVs.</param>
    /// <param name="clipRect">Clip rect.</param>
    /// <param name="clippedVertices">Clipped vertices.</param>
    /// <param name="clippedUVs">Clipped U vs.</param>
    /// <param name="clippedTriangles">Clipped triangles.</param>
    public static void ClipVertices(Vector2[] vertices, Vector2[] uvs, Vector2[] clipRect, out Vector3[] clippedVertices, out Vector2[] clippedUVs, out int[] clippedTriangles, bool rotated90 = false, bool uvFlipped = false)
    {
        // Simple mode needs exactly four vertices in top left, top right, bottom right, bottom
        // left order, and a rectangular clipRect in the same order.
        if (GetClipMethod() == ClipMethod.Simple)
        {
            // Simple clipping, just clamp each vertex within the clipRect.
            clippedVertices = simpleClippedVertices;
            clippedTriangles = simpleClippedTriangles;

            // Vertex y is negated on output, turning clip space y back into world y.
            clippedVertices[0].Set(Mathf.Clamp(vertices[0].x, clipRect[0].x, clipRect[1].x), -Mathf.Clamp(vertices[0].y, clipRect[0].y, clipRect[3].y), 0.0f);
            clippedVertices[1].Set(Mathf.Clamp(vertices[1].x, clipRect[0].x, clipRect[1].x), -Mathf.Clamp(vertices[1].y, clipRect[0].y, clipRect[3].y), 0.0f);
            clippedVertices[2].Set(Mathf.Clamp(vertices[2].x, clipRect[0].x, clipRect[1].x), -Mathf.Clamp(vertices[2].y, clipRect[0].y, clipRect[3].y), 0.0f);
            clippedVertices[3].Set(Mathf.Clamp(vertices[3].x, clipRect[0].x, clipRect[1].x), -Mathf.Clamp(vertices[3].y, clipRect[0].y, clipRect[3].y), 0.0f);
            
            // Detect no draw case (i.e., total clip)
            if (Math.Abs(clippedVertices[0].x - clippedVertices[1].x) < 0.001f || Math.Abs(clippedVertices[0].y - clippedVertices[3].y) < 0.001f)
            {
                // A width or height under 0.001 after clamping means the quad is fully clipped.
                // All outputs are null and nothing should be drawn.
                clippedVertices = null;
                clippedUVs = null;
                clippedTriangles = null;
            }
            else if (uvs != null)
            {
                clippedUVs = simpleClippedUVs;

                // Interpolate UVs, requires 90 rotation and flipping variants.
                if (rotated90 == true)
                {
                    // Calculate width and height manually for 90 rotation caes.
                    vertexSize.width = vertices[3].x - vertices[0].x;
                    // With rotated90 the quad's corners are stored rotated, so width runs from
                    // corner 0 to 3 and height from 0 to 1.
                    vertexSize.height = vertices[1].y - vertices[0].y;
                    
                    if (uvFlipped == true)
                    {
                        // Uv's are unflipped yet vertices are, just need to change the xy axis around.
                        uvSize.width = uvs[1].y - uvs[0].y;
                        uvSize.height = uvs[3].x - uvs[0].x;

                        for (int i = 0; i < 4; i++)
                        {
                            interp.x = (clippedVertices[i].x - vertices[0].x) / vertexSize.width;
                            // Negating again recovers the clamped clip space y, so interp is the
                            // fraction across the unclipped quad.
                            interp.y = (-clippedVertices[i].y - vertices[0].y) / vertexSize.height;

                            clippedUVs[i].x = uvs[0].x + uvSize.height * interp.x;
                            clippedUVs[i].y = 1.0f - (uvs[0].y + uvSize.width * interp.y);
                        }
                    }
                    else
                    {
                        // Both UV and vertices are flipped on the same axis so they can be calculated traditionally.
                        uvSize.width = uvs[1].x - uvs[0].x;
                        uvSize.height = uvs[3].y - uvs[0].y;

                        for (int i = 0; i < 4; i++)
                        {
                            interp.x = (clippedVertices[i].x - vertices[0].x) / vertexSize.width;
                            interp.y = (-clippedVertices[i].y - vertices[0].y) / vertexSize.height;

                            clippedUVs[i].x = uvs[0].x + uvSize.width * interp.y;
                            clippedUVs[i].y = 1.0f - (uvs[0].y + uvSize.height * interp.x);
                        }
                    }
                }
                else
                {
                    // Worked example: vertices x 0 to 100 and a vertex clamped to 25 give interp.x
                    // 0.25. With uvs x 0.5 to 0.75, the UV x becomes 0.5 + 0.25 * 0.25 = 0.5625.
                    vertexSize.width = vertices[1].x - vertices[0].x;
                    vertexSize.height = vertices[3].y - vertices[0].y;

                    if (uvFlipped == true)
                    {
                        // Uv's are unflipped yet vertices are, just need to change the xy axis around.
                        uvSize.width = uvs[1].y - uvs[0].y;
                        uvSize.height = uvs[3].x - uvs[0].x;

                        for (int i = 0; i < 4; i++)
                        {
                            interp.x = (clippedVertices[i].x - vertices[0].x) / vertexSize.width;
                            interp.y = (-clippedVertices[i].y - vertices[0].y) / vertexSize.height;

                            clippedUVs[i].x = uvs[0].x + uvSize.height * interp.y;
                            clippedUVs[i].y = 1.0f - (uvs[0].y + uvSize.width * interp.x);
                        }
                    }
                    else
                    {
                        // Both UV and vertices are flipped on the same axis so they can be calculated traditionally.
                        uvSize.width = uvs[1].x - uvs[0].x;
                        uvSize.height = uvs[3].y - uvs[0].y;

                        for (int i = 0; i < 4; i++)
                        {
                            interp.x = (clippedVertices[i].x - vertices[0].x) / vertexSize.width;
                            interp.y = (-clippedVertices[i].y - vertices[0].y) / vertexSize.height;

                            clippedUVs[i].x = uvs[0].x + uvSize.width * interp.x;
                            // v is written as 1 minus the interpolated value, so the supplied uvs
                            // are measured with v running downward like clip space y.
                            clippedUVs[i].y = 1.0f - (uvs[0].y + uvSize.height * interp.y);
                        }
                    }
                }
            }
            else
            {
                clippedUVs = null;
            }
        }
        else
        {
            // Complex clipping algorithm.

            // Convert vertices and clipRect into Vector2 based arrays so clipper can use them.
            polygon.Clear();
            // Complex mode allocates fresh output arrays that the caller owns, unlike the shared
            // arrays of the simple path.
            clipPolygon.Clear();
            solution.Clear();
            clipper.Clear();

            for (int i = 0; i < vertices.Length; i++)
            {
                intPointArray1[i].Set((int)(vertices[i].x * ScaleFactor), (int)(vertices[i].y * ScaleFactor));
                
                polygon.Add(intPointArray1[i]);
            }

            for (int i = 0; i < clipRect.Length; i++)
            {
                intPointArray2[i].Set((int)(clipRect[i].x * ScaleFactor), (int)(clipRect[i].y * ScaleFactor));
                
                clipPolygon.Add(intPointArray2[i]);
            }

            // Add polys.
            clipper.AddPath(polygon, ClipperLibUnity.PolyType.ptSubject, true);
            clipper.AddPath(clipPolygon, ClipperLibUnity.PolyType.ptClip, true);

            // Execute
            clipper.Execute(ClipperLibUnity.ClipType.ctIntersection, solution, ClipperLibUnity.PolyFillType.pftNonZero, ClipperLibUnity.PolyFillType.pftNonZero);
            
            // Exactly one result polygon is drawn. No intersection, or an intersection split into
            // several pieces, is treated as fully clipped.
            if (solution.Count == 1)
            {
                int vertexCount = solution[0].Count;

                // We have a clipping result, convert back to Vector2 from ClipperLib.IntPoint.
                Vector2[] clippedClipRect = new Vector2[vertexCount];

                for (int i = 0; i < vertexCount; i++)
                {
                    clippedClipRect[i].Set(solution[0][i].X / ScaleFactor, solution[0][i].Y / ScaleFactor);
                }

                // Triangulation uses clip space points, before y is negated for the vertices.
                clippedTriangles = triangulator.Triangulate(clippedClipRect);

                clippedVertices = new Vector3[vertexCount];

                for (int i = 0; i < vertexCount; i++)
                {
                    clippedVertices[i].Set(clippedClipRect[i].x, -clippedClipRect[i].y, 0.0f);
                }

                // UV generation? Convert vertices back into (0 .. 1) based values.
                if (uvs != null)
                {
                    clippedUVs = new Vector2[vertexCount];

                    if (rotated90 == true)
                    {
                        // Calculate width and height manually for 90 rotation caes.
                        vertexSize.width = vertices[3].x - vertices[0].x;
                        vertexSize.height = vertices[1].y - vertices[0].y;

                        if (uvFlipped == true)
                        {
                            // Uv's are unflipped yet vertices are, just need to change the xy axis around.
                            uvSize.width = uvs[1].y - uvs[0].y;
                            uvSize.height = uvs[3].x - uvs[0].x;
                            
                            for (int i = 0; i < vertexCount; i++)
                            {
                                interp.x = (clippedClipRect[i].x - vertices[0].x) / vertexSize.width;
                                // clippedClipRect is still in clip space, so no negation is needed
                                // here, unlike the simple path.
                                interp.y = (clippedClipRect[i].y - vertices[0].y) / vertexSize.height;
                                
                                clippedUVs[i].x = uvs[0].x + uvSize.height * interp.x;
                                clippedUVs[i].y = 1.0f - (uvs[0].y + uvSize.width * interp.y);
                            }
                        }
                        else
                        {
                            // Both UV and vertices are flipped on the same axis so they can be calculated traditionally.
                            uvSize.width = uvs[1].x - uvs[0].x;
                            uvSize.height = uvs[3].y - uvs[0].y;

                            for (int i = 0; i < vertexCount; i++)
                            {
                                interp.x = (clippedClipRect[i].x - vertices[0].x) / vertexSize.width;
                                interp.y = (clippedClipRect[i].y - vertices[0].y) / vertexSize.height;

                                clippedUVs[i].x = uvs[0].x + uvSize.width * interp.y;
                                clippedUVs[i].y = 1.0f - (uvs[0].y + uvSize.height * interp.x);
                            }
                        }
                    }
                    else
                    {
                        vertexSize.width = vertices[1].x - vertices[0].x;
                        vertexSize.height = vertices[3].y - vertices[0].y;

                        if (uvFlipped == true)
                        {
                            // Uv's are unflipped yet vertices are, just need to change the xy axis around.
                            uvSize.width = uvs[1].y - uvs[0].y;
                            uvSize.height = uvs[3].x - uvs[0].x;
                            
                            for (int i = 0; i < vertexCount; i++)
                            {
                                interp.x = (clippedClipRect[i].x - vertices[0].x) / vertexSize.width;
                                interp.y = (clippedClipRect[i].y - vertices[0].y) / vertexSize.height;
                                
                                clippedUVs[i].x = uvs[0].x + uvSize.height * interp.y;
                                clippedUVs[i].y = 1.0f - (uvs[0].y + uvSize.width * interp.x);
                            }
                        }
                        else
                        {
                            // Both UV and vertices are flipped on the same axis so they can be calculated traditionally.
                            uvSize.width = uvs[1].x - uvs[0].x;
                            uvSize.height = uvs[3].y - uvs[0].y;

                            for (int i = 0; i < vertexCount; i++)
                            {
                                interp.x = (clippedClipRect[i].x - vertices[0].x) / vertexSize.width;
                                interp.y = (clippedClipRect[i].y - vertices[0].y) / vertexSize.height;

                                clippedUVs[i].x = uvs[0].x + uvSize.width * interp.x;
                                clippedUVs[i].y = 1.0f - (uvs[0].y + uvSize.height * interp.y);
                            }
                        }
                    }
                }
                else
                {
                    clippedUVs = null;
                }
            }
            else
            {
                // Full clipping, no draws.
                clippedVertices = null;
                clippedUVs = null;
                clippedTriangles = null;
            }
        }
    }

    /// <summary>
    /// Clips the vertices within the specified clipRect.
    /// </summary>
    /// <param name="vertices">Vertices.</param>
    /// <param name="uvs">UVs.</param>
    /// <param name="clipRect">Clip rect.</param>
    /// <param name="clippedVertices">Clipped vertices.</param>
    /// <param name="clippedUVs">Clipped U vs.</param>
    /// <param name="clippedTriangles">Clipped triangles.</param>
    public static void ClipVerticesNonQuad(Vector2[] vertices, Vector2[] uvs, Rect vertexRect, Rect uvRect, Vector2[] clipRect, out Vector3[] clippedVertices, out Vector2[] clippedUVs, out int[] clippedTriangles)
    {
        // Complex clipping algorithm.

        // Convert vertices and clipRect into Vector2 based arrays so clipper can use them.
        polygon.Clear();
        // Always uses Clipper whatever the current clip method, so any vertex count up to 64 is
        // accepted.
        clipPolygon.Clear();
        solution.Clear();
        clipper.Clear();

        for (int i = 0; i < vertices.Length; i++)
        {
            intPointArray1[i].Set((int)(vertices[i].x * ScaleFactor), (int)(vertices[i].y * ScaleFactor));

            polygon.Add(intPointArray1[i]);
        }

        for (int i = 0; i < clipRect.Length; i++)
        {
            intPointArray2[i].Set((int)(clipRect[i].x * ScaleFactor), (int)(clipRect[i].y * ScaleFactor));

            clipPolygon.Add(intPointArray2[i]);
        }

        // Add polys.
        clipper.AddPath(polygon, ClipperLibUnity.PolyType.ptSubject, true);
        clipper.AddPath(clipPolygon, ClipperLibUnity.PolyType.ptClip, true);

        // Execute
        clipper.Execute(ClipperLibUnity.ClipType.ctIntersection, solution, ClipperLibUnity.PolyFillType.pftNonZero, ClipperLibUnity.PolyFillType.pftNonZero);

        if (solution.Count == 1)
        {
            int vertexCount = solution[0].Count;

            // We have a clipping result, convert back to Vector2 from ClipperLib.IntPoint.
            Vector2[] clippedClipRect = new Vector2[vertexCount];

            for (int i = 0; i < vertexCount; i++)
            {
                clippedClipRect[i].Set(solution[0][i].X / ScaleFactor, solution[0][i].Y / ScaleFactor);
            }

            clippedTriangles = triangulator.Triangulate(clippedClipRect);

            clippedVertices = new Vector3[vertexCount];

            for (int i = 0; i < vertexCount; i++)
            {
                clippedVertices[i].Set(clippedClipRect[i].x, -clippedClipRect[i].y, 0.0f);
            }

            // UV generation? Convert vertices back into (0 .. 1) based values.
            if (uvs != null)
            {
                clippedUVs = new Vector2[vertexCount];

                for (int i = 0; i < vertexCount; i++)
                {
                    // UVs map through the given rects instead of quad corners, so vertexRect needs
                    // non-zero width and height.
                    interp.x = (clippedClipRect[i].x - vertexRect.x) / vertexRect.width;
                    interp.y = (clippedClipRect[i].y - vertexRect.y) / vertexRect.height;

                    clippedUVs[i].x = uvRect.x + uvRect.width * interp.x;
                    clippedUVs[i].y = 1.0f - (uvRect.y + uvRect.height * interp.y);
                }
            }
            else
            {
                clippedUVs = null;
            }
        }
        else
        {
            // Full clipping, no draws.
            clippedVertices = null;
            clippedUVs = null;
            clippedTriangles = null;
        }
    }

    /// <summary>
    /// Determines whether or not a point is in a polygon.
    /// Points on the polygon boundary count as inside.
    /// </summary>
    /// <param name="testPoint">Test point.</param>
    /// <param name="clipPolygon">Clip polygon.</param>
    public static bool PointInPolygon(Vector2 testPoint, Vector2[] clipPolygon)
    {
        // Determine whether or not the point lies within the polygon.
        ClipperLibUnity.IntPoint point = new ClipperLibUnity.IntPoint((int)(testPoint.x * ScaleFactor), (int)(testPoint.y * ScaleFactor));
        // A local list shadows the shared field. This leaves the shared clipper state untouched at
        // the cost of one allocation per call.
        List<ClipperLibUnity.IntPoint> polygon = new List<ClipperLibUnity.IntPoint>(clipPolygon.Length);

        for (int i = 0; i < clipPolygon.Length; i++)
        {
            polygon.Add(new ClipperLibUnity.IntPoint((int)(clipPolygon[i].x * ScaleFactor), (int)(clipPolygon[i].y * ScaleFactor)));
        }

        // Clipper's PointInPolygon returns 0 outside, 1 inside and -1 on the boundary, so any
        // non-zero result counts as inside.
        if (ClipperLibUnity.Clipper.PointInPolygon(point, polygon) == 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Calculates the clip status of an element. Used to detect redraw and whether an element is partially or totally clipped.
    /// </summary>
    /// <param name="element"></param>
    /// <param name="clipRect"></param>
    /// <returns></returns>
    public static ClipStatus CalculateClipStatus(UIElement element, Vector2[] clipRect)
    {
        // Recalculates without the border and overwrites element.ClipRect as a side effect.
        Vector2[] elementClipRect = CalculateWorldSpaceClipRect(element, false);

        float rectMinX;
        float rectMaxX;
        float rectMinY;
        float rectMaxY;

        float elementMinX;
        float elementMaxX;
        float elementMinY;
        float elementMaxY;

        // Only clipRect's length is checked here. The element rect from
        // CalculateWorldSpaceClipRect is read by corner as a four point quad.
        if (GetClipMethod() == ClipMethod.Simple && clipRect.Length == 4)
        {
            // Simple clipping and both areas are rectangles, we can use very quick code to determine the results.
            rectMinX = clipRect[0].x;
            rectMaxX = clipRect[1].x;
            rectMinY = clipRect[0].y;
            rectMaxY = clipRect[3].y;

            elementMinX = elementClipRect[0].x;
            elementMaxX = elementClipRect[1].x;
            elementMinY = elementClipRect[0].y;
            elementMaxY = elementClipRect[3].y;
        }
        else
        {
            rectMinX = float.PositiveInfinity;
            rectMaxX = float.NegativeInfinity;
            rectMinY = float.PositiveInfinity;
            rectMaxY = float.NegativeInfinity;

            elementMinX = float.PositiveInfinity;
            elementMaxX = float.NegativeInfinity;
            elementMinY = float.PositiveInfinity;
            elementMaxY = float.NegativeInfinity;

            // We have either non-rectangle clip areas or simple clipping is disabled, do bounds quick check and then use clipper to do the more expensive check.
            for (int i = 0; i < clipRect.Length; i++)
            {
                rectMinX = Math.Min(rectMinX, clipRect[i].x);
                rectMaxX = Math.Max(rectMaxX, clipRect[i].x);
                rectMinY = Math.Min(rectMinY, clipRect[i].y);
                rectMaxY = Math.Max(rectMaxY, clipRect[i].y);
            }

            for (int i = 0; i < elementClipRect.Length; i++)
            {
                elementMinX = Math.Min(elementMinX, elementClipRect[i].x);
                elementMaxX = Math.Max(elementMaxX, elementClipRect[i].x);
                elementMinY = Math.Min(elementMinY, elementClipRect[i].y);
                elementMaxY = Math.Max(elementMaxY, elementClipRect[i].y);
            }
        }

        // Bounds check.
        if (elementMinX > rectMaxX || elementMaxX < rectMinX || elementMinY > rectMaxY || elementMaxY < rectMinY)
        {
            // Definitely no intersection in the bounds, so the element is totally clipped.
            return ClipStatus.Total;
        }
        else if (GetClipMethod() == ClipMethod.Simple && elementMinX >= rectMinX && elementMaxX <= rectMaxX && elementMinY >= rectMinY && elementMaxY <= rectMaxY)
        {
            // Element fits entirely within the clipping, no clip.
            return ClipStatus.None;
        }
        else
        {
            if (GetClipMethod() == ClipMethod.Simple)
            {
                if (elementMinX < rectMinX || elementMaxX > rectMaxX || elementMinY < rectMinY || elementMaxY > rectMaxY)
                {
                    // Element does not fit within the clipping but there is a clip.
                    return ClipStatus.Partial;
                }
                else
                {
                    return ClipStatus.Total;
                }
            }
            else
            {
                polygon.Clear();
                clipPolygon.Clear();
                solution.Clear();
                clipper.Clear();

                for (int i = 0; i < elementClipRect.Length; i++)
                {
                    intPointArray1[i].Set((int)(elementClipRect[i].x * ScaleFactor), (int)(elementClipRect[i].y * ScaleFactor));
                    polygon.Add(intPointArray1[i]);
                }

                for (int i = 0; i < clipRect.Length; i++)
                {
                    intPointArray2[i].Set((int)(clipRect[i].x * ScaleFactor), (int)(clipRect[i].y * ScaleFactor));
                    clipPolygon.Add(intPointArray2[i]);
                }

                // Add polys.
                clipper.AddPath(polygon, ClipperLibUnity.PolyType.ptSubject, true);
                clipper.AddPath(clipPolygon, ClipperLibUnity.PolyType.ptClip, true);

                // Execute
                clipper.Execute(ClipperLibUnity.ClipType.ctIntersection, solution, ClipperLibUnity.PolyFillType.pftNonZero, ClipperLibUnity.PolyFillType.pftNonZero);

                if (solution.Count == 1)
                {
                    // A rectangle lying fully inside the clip area comes back as its own four
                    // corners, so any other count means something was cut.
                    int vertexCount = solution[0].Count;

                    // Element is not a rectangle, so cannot be Total or None, it must be Partial.
                    if (vertexCount != 4)
                    {
                        return ClipStatus.Partial;
                    }
                    else
                    {
                        // Check the intersection has every original point, if it doesn't then it must be Partial.
                        // Bit-mask required to make sure a vertex isn't used twice from the list.
                        int bitMask = 0;
                        // Each result point must match a distinct original corner, in any order,
                        // since Clipper may start the ring from another corner. Bit c marks corner
                        // c as used, and 15 (binary 1111) means all four matched. Matching is
                        // exact on the 0.1 grid.
                        for (int i = 0; i < vertexCount; i++)
                        {
                            ClipperLibUnity.IntPoint p = solution[0][i];

                            for (int c = 0; c < vertexCount; c++)
                            {
                                if ((bitMask & (1 << c)) == 0)
                                {
                                    if (p.X == polygon[c].X && p.Y == polygon[c].Y)
                                    {
                                        bitMask |= 1 << c;
                                        break;
                                    }
                                }
                            }
                        }

                        // Mask required 15.
                        if (bitMask != 15)
                        {
                            return ClipStatus.Partial;
                        }
                        else
                        {
                            // We have a clipping result and every vertex was in the original polygon. The element therefore must be None because it's smaller in size.
                            return ClipStatus.None;
                        }
                    }
                }
                else
                {
                    // No result, so no visible section, so Total.
                    return ClipStatus.Total;
                }
            }
        }
    }

    /// <summary>
    /// Simple clamps axis-aligned rectangles; Complex runs polygon intersection through Clipper and
    /// stays in force for nested pushes.
    /// </summary>
    public enum ClipMethod
    {
        Simple, Complex
    }

    public enum ClipStatus
    {
        Invalid = -1,   // No status was asked to be generated.
        None,   // No clipping occurred. Nothing needs to be re-drawn.
        Partial,    // Parts were clipped away. A redraw is required, possibly with complex clipping enabled depending on the complexity of the shape. This is difficult to detect and therefore it is an option left to the user if they wish to always goto complex clipping mode.
        Total,  // Element has nothing drawnable. No redraws may be performed and possibly the element can be removed from the transform stack temporarily or completely.
    }

    /// <summary>
    /// Copying this struct shares the clipRect array rather than duplicating it.
    /// </summary>
    public struct ClippingStackInfo
    {
        public Vector2[] clipRect;
        public ClipMethod clipMethod;
    }
}
