/*
 * Exposes a Collider's attached Rigidbody, world bounds, contact offset and enabled and trigger
 * flags as separate outputs. It does this by giving the GraphNodeSplitComplex base one selector
 * lambda per output, and it keeps no state of its own.
 */
using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to Split a Collider
   // See -> https://docs.unity3d.com/ScriptReference/Collider.html
   [GraphNode("Split/Collider")]
   public class GraphNodeSplitCollider : GraphNodeSplitComplex<Collider>
   {
      public GraphNodeSplitCollider()
      {
         // In Unity, attachedRigidbody is null when no Rigidbody owns the collider, so this output
         // can carry null.
         AddOutput<Rigidbody>("ARB", "Rigidbody", "Attached Rigidbody",
            x => x.attachedRigidbody);
         
         AddOutput<Bounds>("BOU", "Bounds", "Bounding Volume Of Collider (World Space)",
            x => x.bounds);
         
         AddOutput<float>("COF", "Contact Offset", "Contact Offset",
            x => x.contactOffset);
         
         AddOutput<bool>("ENA", "Enabled", "Enabled Colliders Will Collide With Other Colliders",
            x => x.enabled);
         
         AddOutput<bool>("ITR", "Is Trigger", "Is This Collider a Trigger",
            x => x.isTrigger);
      }
   }
}
