/*
 * Execution node that broadcasts the selected UITransitionEvent on its event output and then
 * passes control straight to the next execution node in the same step.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNode("UI/Transition/Event/Send")]
    public class GraphNodeUITransitionEventSend : GraphNode, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<GraphNodeConnector.ExecutionFlow> inputConnectorExecutionFlow;
        protected GraphNodeInputConnector<UITransitionEvent> inputConnectorOutputEvent;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlow;
        protected GraphNodeOutputConnector<GraphNodeConnector.EventFlow> outputConnectorEventFlow;

        public GraphNodeUITransitionEventSend() : base()
        {
            inputConnectorExecutionFlow = AddInputConnector<GraphNodeConnector.ExecutionFlow>("EXI", "▶", string.Empty);
            inputConnectorOutputEvent = AddInputConnector<UITransitionEvent>("OEV", "Output Event", "Output Event");

            outputConnectorExecutionFlow = AddOutputConnector<GraphNodeConnector.ExecutionFlow>("EXC", "▶", string.Empty, true);
            outputConnectorEventFlow = AddOutputConnector<GraphNodeConnector.EventFlow>("EVO", "Event ▶", string.Empty, true);
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            // The broadcast finishes before the next node is chosen, so listeners react before
            // execution continues.
            outputConnectorEventFlow.RawValue.BroadcastEvent(inputConnectorOutputEvent.Value);

            // Always returns true, so the node never waits.
            nextNode = outputConnectorExecutionFlow.GetExecutionTarget();
            return true;
        }
    }
}
