/*
 * Polls Unity's touch input each time the graph executes it. It looks for the touch whose fingerId
 * equals the Finger ID input. The execution output for that touch's phase is chosen, and the touch
 * is published on the Touch output. No state is kept between calls. When no touch matches, the
 * node reports that there is no next node.
 */
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Graph Node Event Touch
    /// </summary>
    [GraphNode ("Event/Touch")]
    public class GraphNodeEventTouch : GraphNode, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        /// <summary>
        /// The fingerId to track, compared directly against Touch.fingerId; its default is 1.
        /// </summary>
        protected GraphNodeInputConnector<int> inputConnectorFinger;

        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowBegan;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowMoved;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowStationary;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowEnded;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowCancelled;

        /// <summary>
        /// Holds the matched touch after a successful Execute, so nodes downstream of the chosen
        /// phase output can read its data.
        /// </summary>
        protected GraphNodeOutputConnector<Touch> outputConnectorTouch;

        public GraphNodeEventTouch() : base ()
        {
            inputConnectorFinger = AddInputConnector<int> ("FIN", "Finger ID", "Finger ID");

            outputConnectorExecutionFlowBegan = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXB", "Began ▶",
                string.Empty, true);
            outputConnectorExecutionFlowMoved = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXM", "Moved ▶",
                string.Empty, true);
            outputConnectorExecutionFlowStationary = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXS", "Stationary ▶",
                string.Empty, true);
            outputConnectorExecutionFlowEnded = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXE", "Ended ▶",
                string.Empty, true);
            outputConnectorExecutionFlowCancelled = AddOutputConnector<GraphNodeConnector.ExecutionFlow> ("EXC", "Cancelled ▶",
                string.Empty, true);

            outputConnectorTouch = AddOutputConnector<Touch> ("TOU", "Touch", "Touch", true);

            inputConnectorFinger.SetDefaultValue (1);
            inputConnectorFinger.WriteFlag (GraphNodeConnector.ConnectorFlags.ShowValueInsteadOfName, true);
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            // Returns early when no touches are active, which avoids fetching the touches array.
            if (Input.touchCount == 0)
            {
                nextNode = null;
                return false;
            }

            int finger = inputConnectorFinger.Value;

            Touch[] touches = Input.touches;

            // A linear scan that stops at the first touch with the requested fingerId. For
            // example, with Finger ID 1 and a touch {fingerId 1, phase Moved}, the Moved output is
            // chosen.
            for (int i = 0; i < touches.Length; ++i)
            {
                if (touches[i].fingerId == finger)
                {
                    switch (touches[i].phase)
                    {
                        case TouchPhase.Began:
                            nextNode = outputConnectorExecutionFlowBegan.GetExecutionTarget();
                        break;
                        case TouchPhase.Moved:
                            nextNode = outputConnectorExecutionFlowMoved.GetExecutionTarget();
                        break;
                        case TouchPhase.Stationary:
                            nextNode = outputConnectorExecutionFlowStationary.GetExecutionTarget();
                        break;
                        case TouchPhase.Ended:
                            nextNode = outputConnectorExecutionFlowEnded.GetExecutionTarget();
                        break;
                        case TouchPhase.Canceled:
                            nextNode = outputConnectorExecutionFlowCancelled.GetExecutionTarget();
                        break;
                        // A phase outside the five handled ones returns false without updating the
                        // Touch output.
                        default:
                            nextNode = null;
                        return false;
                    }

                    // The touch is written only after a phase matched, and before control passes
                    // to the chosen output, so its downstream nodes see the current touch.
                    outputConnectorTouch.Value = touches[i];
                    return true;
                }
            }

            // No active touch had the requested fingerId.
            nextNode = null;
            return false;
        }
    }
}
