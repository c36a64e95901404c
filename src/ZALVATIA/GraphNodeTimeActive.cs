using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to implement an active time node.
   [GraphNode("Time/Active Time")]
   public class GraphNodeTimeActive : GraphNode
   {
      // --------------------------------------------------------------------------------------------------------------
      // private data
       
      // Holds the Input Connector for the Reset 
      protected GraphNodeInputConnector<bool> inputConnectorReset;
    
      // Holds the Output Connector for the Active Time 
      protected GraphNodeOutputConnector<float> outputConnectorActiveTime;

      // The current Active Time 
      protected float activeTime;
      
      // --------------------------------------------------------------------------------------------------------------
      // constructors_destructors

      // constructor
      public GraphNodeTimeActive()
      {
         inputConnectorReset = AddInputConnector<bool>("R", "Reset", "Resets active time when pulsed");
         outputConnectorActiveTime = AddOutputConnector<float>("AT", "Time", "Active Time");
      }

      // --------------------------------------------------------------------------------------------------------------
      // private_methods
      
      // reset function 
      private void Reset()
      {
         // Zero is the only start value, so the output counts time since the last reset.
         activeTime = 0.0f;
      }
      
      // --------------------------------------------------------------------------------------------------------------
      // inherited_from_GraphNode
      
      // Setup function. We are required to call the base class setup function. 
      public override void Setup()
      {
         base.Setup();
         // Setup resets so that every run of the graph starts counting from zero.
         Reset();
      }

      // Process this Node. We are required to call the base class process function. 
      public override void Process()
      {
         base.Process();
         // The reset happens before this frame's delta is added. With a delta of 0.016, a pulsed
         // frame outputs 0.016, not 0.
         if (inputConnectorReset.Value)
         {
            Reset();
         }
         // Time accumulates from the graph's delta, so it follows that clock rather than wall
         // time.
         activeTime += graph.DeltaTime;
         outputConnectorActiveTime.Value = activeTime;
      }
   }
}
