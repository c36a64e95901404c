using UnityEngine;

namespace ZALVATIA
{
   // A Graph Node used to implement a delta time node.
   [GraphNode("Time/Delta Time")]
   public class GraphNodeTimeDelta : GraphNode
   {
      // --------------------------------------------------------------------------------------------------------------
      // private data
       
      // Holds the Output Connector for the Delta Time 
      protected GraphNodeOutputConnector<float> outputConnectorDeltaTime;
    
      // --------------------------------------------------------------------------------------------------------------
      // constructors_destructors

      // constructor
      public GraphNodeTimeDelta()
      {
         // This is the only output. It holds the last step's delta until the next Process.
         outputConnectorDeltaTime = AddOutputConnector<float>("DT", "Delta", "Delta Time");
      }

      // --------------------------------------------------------------------------------------------------------------
      // inherited_from_GraphNode
      
      // Setup function. We are required to call the base class setup function. 
      public override void Initialise()
      {
         // Nothing is cached here, so there is no state to restore between runs.
         base.Initialise();
      }

      // Process this Node. We are required to call the base class process function. 
      public override void Process()
      {
         base.Process();
         // The value is rewritten on every Process, so nodes downstream see the current graph
         // step.
         outputConnectorDeltaTime.Value = graph.DeltaTime;
      }
   }
}
