/*
 * Draws a UI Image, then reflects its vertices inside their bounding box. The mirrorVerticaly flag
 * flips x, giving a left-right flip, and mirrorHorizontally flips y, giving an up-down flip. The
 * reflected vertices are added to the mesh helper as a triangle stream.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#pragma warning disable
// --------------------------------------
// CustomImage.cs
// --------------------------------------

namespace UnityEngine.UI
{
    public class CustomImage:Image
    {
    
        [SerializeField]
        private bool mirrorVerticaly;
        [SerializeField]
        private bool mirrorHorizontally;

        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            base.OnPopulateMesh(toFill);
            if (mirrorVerticaly || mirrorHorizontally)
            {
                List<UIVertex> uiVertexList = new List<UIVertex>();
                // Gets the mesh as a flat triangle list, three vertices per triangle, which is the
                // layout AddUIVertexTriangleStream expects.
                toFill.GetUIVertexStream(uiVertexList);

                // The bounds start at zero rather than at the first vertex, so the box always
                // contains the local origin.
                Vector2 maxPos = Vector2.zero, minPos = Vector2.zero;
                foreach (var uiVertex in uiVertexList)
                {
                    maxPos.x = Mathf.Max(maxPos.x, uiVertex.position.x);
                    maxPos.y = Mathf.Max(maxPos.y, uiVertex.position.y);

                    minPos.x = Mathf.Min(minPos.x, uiVertex.position.x);
                    minPos.y = Mathf.Min(minPos.y, uiVertex.position.y);
                }
                for (int i = 0; i < uiVertexList.Count; i++)
                {
                    var uiVertex = uiVertexList[i];
                    if (mirrorVerticaly)
                    {
                        // Reflects across the box's midpoint: with min 0 and max 100, x 30 becomes
                        // 70.
                        uiVertex.position.x = minPos.x + (maxPos.x - uiVertex.position.x);
                    }
                    if (mirrorHorizontally)
                    {
                        uiVertex.position.y = minPos.y + (maxPos.y - uiVertex.position.y);
                    }
                    // UIVertex is a struct, so the edited copy must be written back into the list.
                    uiVertexList[i] = uiVertex;
                }
                toFill.AddUIVertexTriangleStream(uiVertexList);

            }
        }
    }
}
