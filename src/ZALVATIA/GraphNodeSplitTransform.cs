/*
 * Exposes a Transform's hierarchy links, local pose and world pose as outputs, each read by a
 * selector lambda registered with the GraphNodeSplitComplex base. Only the Children output does
 * work beyond reading one property.
 */
using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to Split a Transform
   // See -> https://docs.unity3d.com/ScriptReference/Transform.html
   [GraphNode("Split/Transform")]
   public class GraphNodeSplitTransform : GraphNodeSplitComplex<Transform>
   {
      public GraphNodeSplitTransform()
      {
         // For a root Transform, parent is null.
         AddOutput<Transform>("PAR", "Parent", "Parent Transform",
            x => x.parent);

         AddOutput<int>("CC", "Child Count", "Child Count",
            x => x.childCount);

         // Builds a new array on each evaluation in sibling order by walking GetChild up to
         // childCount. A Transform with no children yields an empty array, not null.
         AddOutput<Transform[]>("CL", "Children", "Children",
            x =>
            {
               Transform[] children = new Transform[x.childCount];
               for (int i = 0; i < x.childCount; i++)
               {
                  children[i] = x.GetChild(i);
               }
               return children;
            });

         AddOutput<Vector3>("LP", "Local Position", "Local Position",
            x => x.localPosition);

         AddOutput<Quaternion>("LR", "Local Rotation", "Local Rotation",
            x => x.localRotation);

         // Euler outputs are in degrees and may differ from the values entered in the editor for
         // the same rotation.
         AddOutput<Vector3>("LE", "Local Euler", "Local Euler",
            x => x.localEulerAngles);

         AddOutput<Vector3>("LS", "Local Scale", "Local Scale",
            x => x.localScale);

         AddOutput<Vector3>("WP", "World Position", "World Position",
            x => x.position);

         AddOutput<Quaternion>("WR", "World Rotation", "World Rotation",
            x => x.rotation);

         AddOutput<Vector3>("WE", "World Euler", "World Euler",
            x => x.eulerAngles);

         // lossyScale is an approximate world scale and can't express skew from rotated,
         // non-uniformly scaled parents.
         AddOutput<Vector3>("WS", "World Scale", "World Scale",
            x => x.lossyScale);
      }
   }
}
