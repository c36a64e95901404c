using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to Split a Touch
   [GraphNode("Split/Touch")]
   public class GraphNodeSplitTouch : GraphNodeSplit<Touch>
   {
      // --------------------------------------------------------------------------------------------------------------
      // private data
      
      // the finger id (given and used by the OS). You can track a particular touch by its fingerId. 
      // Because a touch disappears once it ends, the fingerId is a way to get a touch that is not stored from the last frame.
      protected GraphNodeOutputConnector<int> outputConnectorFingerID;
      
      // describes the phase of the touch and its lifecycle, eg: began, moved, ended
      protected GraphNodeOutputConnector<TouchPhase> outputConnectorPhase;
      
      // the position of the touch in screen pixel coordinates.
      protected GraphNodeOutputConnector<Vector3> outputConnectorPosition;
      
      // the amount that this touch's position has changed in screen pixels per frame.
      // to get the delta position in world space divided by the approximate distance per second the delta has travelled
      protected GraphNodeOutputConnector<Vector3> outputConnectorDeltaPosition;
      
      // the time in seconds since the last change in touch position or pressure.
      protected GraphNodeOutputConnector<float> outputConnectorDeltaTime;

      // --------------------------------------------------------------------------------------------------------------
      // constructors_destructors

      public GraphNodeSplitTouch()
      {
         // A finger keeps the same id for its whole touch, so this output is the key for matching
         // touches across frames.
         outputConnectorFingerID = AddOutputConnector<int>("TFI", "Finger ID", "Finger ID");
         outputConnectorPhase = AddOutputConnector<TouchPhase>("TPH", "Phase", "Phase");
         // touch.position is a Vector2; the implicit conversion to Vector3 sets z to 0, so this
         // output is never a world-space point.
         outputConnectorPosition = AddOutputConnector<Vector3>("TPO", "Position", "Position"); 
         // deltaPosition is also a Vector2 widened with z = 0, in screen pixels.
         outputConnectorDeltaPosition = AddOutputConnector<Vector3>("TDP", "Delta Position", "Delta Position");
         outputConnectorDeltaTime = AddOutputConnector<float>("TDT", "Delta Time", "Delta Time");
      }
      
      // --------------------------------------------------------------------------------------------------------------
      // inherited_from_GraphNode
      
      public override void Process()
      {
         base.Process();
         
         // Touch is a struct, so every output below comes from one copy of the input.
         Touch touch = inputConnector.Value;
         outputConnectorFingerID.Value = touch.fingerId;
         outputConnectorPhase.Value = touch.phase;
         outputConnectorPosition.Value = touch.position;
         outputConnectorDeltaPosition.Value = touch.deltaPosition;
         outputConnectorDeltaTime.Value = touch.deltaTime;
      }
   }
}
