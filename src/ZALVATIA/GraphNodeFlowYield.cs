/*
 * Holds execution for the seconds read from the Time input at Initialise. Execute returns false to
 * stay on this node until the countdown passes below zero, then continues to its output.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Flow/Yield")]
    public class GraphNodeFlowYield : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<float> inputConnectorTime;
        protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlow;

        protected float time;

        public GraphNodeFlowYield()
        {
            inputConnectorTime = AddInputConnector<float>("TM", "Time", "Time to Yield");
            outputConnectorExecutionFlow = AddOutputConnector<ExecutionFlow>("EX", "▶", string.Empty, true);
        }

        public override void Initialise()
        {
            base.Initialise();

            time = inputConnectorTime.Value;
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            // The test is >= 0, so Time 0 still waits one run. Time 0.5 with steps of 0.25 waits
            // three runs (0.5, 0.25, 0) and continues on the fourth.
            if (time >= 0.0f)
            {
                time -= timeStep;
                nextNode = null;
                return false;
            }
            nextNode = outputConnectorExecutionFlow.GetExecutionTarget();
            return true;
        }
    }
}
