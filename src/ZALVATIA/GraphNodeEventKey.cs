/*
 * Polls the keyboard each time the graph executes it. The key chosen on its input is routed to one
 * of three execution outputs, Down, Held or Up, and no state is kept between calls.
 */
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Graph Node Event Key
    /// </summary>
    [GraphNode ("Event/Key")]
    public class GraphNodeEventKey : GraphNode, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<KeyCode> inputConnectorKeyCode;

        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowDown;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowHeld;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowUp;

        public GraphNodeEventKey() : base ()
        {
            inputConnectorKeyCode = AddInputConnector<KeyCode> ("KC", "Key Code", "Key Code");

            outputConnectorExecutionFlowDown = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXD", "Down ▶",
                string.Empty, true);
            outputConnectorExecutionFlowHeld = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXH", "Held ▶",
                string.Empty, true);
            outputConnectorExecutionFlowUp = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXU", "Up ▶",
                string.Empty, true);

            inputConnectorKeyCode.WriteFlag (GraphNodeConnector.ConnectorFlags.ShowValueInsteadOfName, true);
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            KeyCode code = inputConnectorKeyCode.Value;

            // The order of the checks matters. In the frame a key is pressed, GetKey is also true,
            // so testing GetKeyDown first sends that frame to Down rather than Held.
            if (Input.GetKeyDown (code))
            {
                nextNode = outputConnectorExecutionFlowDown.GetExecutionTarget();
                return true;
            }
            else if (Input.GetKey (code))
            {
                nextNode = outputConnectorExecutionFlowHeld.GetExecutionTarget();
                return true;
            }
            else if (Input.GetKeyUp (code))
            {
                // Up is only reached when the key is not currently held, which is the frame it was
                // released.
                nextNode = outputConnectorExecutionFlowUp.GetExecutionTarget();
                return true;
            }
            else
            {
                // With no activity on the key, the method returns false and there is no next node.
                nextNode = null;
                return false;
            }
        }
    }
}
