/*
 * Broadcasts a named event through EventManager as one step of an execution flow, with the graph's
 * controller as the sender, and then continues down its single execution output.
 */
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Graph Node Event Broadcast
    /// </summary>
    [GraphNode ("Event/Broadcast")]
    public class GraphNodeEventBroadcast : GraphNode, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<GraphNodeConnector.ExecutionFlow> inputConnectorExecutionFlow;
        protected GraphNodeInputConnector<string> inputConnectorEvent;

        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlow;

        protected bool eventReceived;

        public GraphNodeEventBroadcast() : base ()
        {
            inputConnectorExecutionFlow = AddInputConnector<GraphNodeConnector.ExecutionFlow> ("EX", "▶", string.Empty);
            inputConnectorEvent = AddInputConnector<string> ("EV", "Event", "Event to Broadcast");

            outputConnectorExecutionFlow = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EX", "▶", string.Empty, true);

            inputConnectorEvent.WriteFlag (GraphNodeConnector.ConnectorFlags.ShowValueInsteadOfName, true);
        }

        public bool Execute (float timeStep, out IGraphNodeExecution nextNode)
        {
            string evt = inputConnectorEvent.Value;

            // A null or empty name skips the broadcast, but the flow still continues and the
            // method returns true.
            if (evt != null && evt.Length > 0)
            {
                // Passing the controller as the sender lets local listeners compare it by
                // reference to their own controller.
                EventManager.BroadcastEvent (evt, graph.Controller, null);
            }

            nextNode = outputConnectorExecutionFlow.GetExecutionTarget();
            return true;
        }
    }
}
