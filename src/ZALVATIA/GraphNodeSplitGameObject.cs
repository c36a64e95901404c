/*
 * Exposes a GameObject's Transform and its two active flags as outputs by handing the
 * GraphNodeSplitComplex base one selector lambda for each.
 */
using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to Split a GameObject
   // See -> https://docs.unity3d.com/ScriptReference/GameObject.html
   [GraphNode("Split/GameObject")]
   public class GraphNodeSplitGameObject : GraphNodeSplitComplex<GameObject>
   {
      public GraphNodeSplitGameObject()
      {
         AddOutput<Transform>("TRN", "Transform", "Transform",
            x => x.transform);

         // activeInHierarchy is false whenever any parent is inactive, even when activeSelf is
         // true.
         AddOutput<bool>("ACH", "Active In Hierarchy", "Active In Hierarchy",
            x => x.activeInHierarchy);
         
         AddOutput<bool>("ACS", "Active Self", "Local Active State",
            x => x.activeSelf);
      }
   }
}
