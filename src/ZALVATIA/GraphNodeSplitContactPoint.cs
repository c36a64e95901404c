using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to Split a Contact Point (e.g. when a Collider Collides)
   // See -> https://docs.unity3d.com/ScriptReference/ContactPoint.html
   [GraphNode("Split/ContactPoint")]
   public class GraphNodeSplitContactPoint : GraphNodeSplit<ContactPoint>
   {
      // --------------------------------------------------------------------------------------------------------------
      // private data
      
      // The normal of the contact point. 
      protected GraphNodeOutputConnector<Vector3> outputConnectorNormal;

      // The other collider that is involved in the collision. 
      protected GraphNodeOutputConnector<Collider> outputConnectorOtherCollider;

      // The point of contact. 
      protected GraphNodeOutputConnector<Vector3> outputConnectorPointOfContact;

      // The distance between the colliders at the contact point. 
      protected GraphNodeOutputConnector<float> outputConnectorSeparation;

      // The first collider in the contact pair. 
      protected GraphNodeOutputConnector<Collider> outputConnectorThisCollider;
      
      // --------------------------------------------------------------------------------------------------------------
      // constructors_destructors

      public GraphNodeSplitContactPoint()
      {
         outputConnectorNormal = AddOutputConnector<Vector3>("NOR", "Normal", "Normal of the Contact Point");
         outputConnectorOtherCollider = AddOutputConnector<Collider>("OCO", "Other Collider", "Other Collider", false);
         outputConnectorPointOfContact = AddOutputConnector<Vector3>("POC", "Point Of Contact", "Point Of Contact");
         outputConnectorSeparation = AddOutputConnector<float>("SEP", "Separation", "The Distance Between The colliders at the Contact Point");
         outputConnectorThisCollider = AddOutputConnector<Collider>("TCO", "This Collider", "This Collider");
      }

      // --------------------------------------------------------------------------------------------------------------
      // inherited_from_GraphNode
      
      public override void Process()
      {
         // Base processing runs before the input is read, as in every Process override here.
         base.Process();

         // ContactPoint is a struct, so all five outputs are filled from one copy of the current
         // input.
         ContactPoint contactPoint = inputConnector.Value;
         outputConnectorNormal.Value = contactPoint.normal;
         // otherCollider and thisCollider are the two sides of the same contact, so they are set
         // together from the same value.
         outputConnectorOtherCollider.Value = contactPoint.otherCollider;
         outputConnectorPointOfContact.Value = contactPoint.point;
         // A negative separation means the colliders overlap at this point.
         outputConnectorSeparation.Value = contactPoint.separation;
         outputConnectorThisCollider.Value = contactPoint.thisCollider;
      }
   }
}
