/*
 * Passes execution to its output the first time it runs, then ends every later run at this node.
 * This continues until an active path arrives on the Reset input, or until Setup clears the done
 * flag. Execute returns true on every call.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNodeAttribute("Flow/Do Once")]
    public class GraphNodeFlowDoOnce : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<ExecutionFlow> inputConnectorExecutionFlowReset;
        protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlow;

        protected bool done;

        public GraphNodeFlowDoOnce()
        {
            inputConnectorExecutionFlowReset = AddInputConnector<ExecutionFlow>("R", "Reset", "Reset");
            outputConnectorExecutionFlow = AddOutputConnector<ExecutionFlow>("EX", "▶", "Execution Flow", true);
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            // Reset is checked before the done test, so a run that carries an active reset path
            // clears the flag and also passes through in that same call.
            if (inputConnectorExecutionFlowReset.IsBound() && inputConnectorExecutionFlowReset.Value.ActivePath)
                done = false;

            if (!done)
            {
                nextNode = outputConnectorExecutionFlow.GetExecutionTarget();
                done = true;
            }
            else
                nextNode = null;

            return true;
        }

        public override void Setup()
        {
            base.Setup();
            done = false;
        }
    }
}
