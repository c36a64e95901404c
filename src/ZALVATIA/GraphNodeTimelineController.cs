using UnityEngine;

namespace ZALVATIA
{
   // A base class Graph Node for all Timeline Controller related nodes
   public class GraphNodeTimelineController : GraphNode
   {
      // --------------------------------------------------------------------------------------------------------------
      // private data
      
      // Holds the input Execution Flow 
      protected GraphNodeInputConnector<GraphNodeConnector.ExecutionFlow> inputConnectorExecutionFlow;
      
      // The Input Timeline Controller
      protected GraphNodeInputConnector<TimelineController> inputConnectorTimelineController;
      
      // Holds the output Execution Flow 
      protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlow;
    
      // --------------------------------------------------------------------------------------------------------------
      // constructors_destructors
      public GraphNodeTimelineController()
      {
         // The paired input and output flow connectors let subclasses hold the flow until their
         // timeline work ends, then pass it on through the output.
         inputConnectorExecutionFlow = AddInputConnector<GraphNodeConnector.ExecutionFlow>("EXI", "▶", "Execution Flow");
         inputConnectorTimelineController = AddInputConnector<TimelineController>("TL", "Timeline", "Timeline Controller");
         outputConnectorExecutionFlow = AddOutputConnector<GraphNodeConnector.ExecutionFlow>("EXO", "▶", "Execution Flow");
      }
   }
}
