/*
 * Alternates execution between output A and output B on successive runs, starting with A after
 * Setup. The state flag picks the output and is then inverted, so runs 1, 2 and 3 go to A, B and
 * A.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Flow/Flip Flop")]
    public class GraphNodeFlowFlipFlop : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlowA;
        protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlowB;

        protected bool state;

        public GraphNodeFlowFlipFlop()
        {
            outputConnectorExecutionFlowA = AddOutputConnector<ExecutionFlow>("EXA", "A ▶", "Execution Path A", true);
            outputConnectorExecutionFlowB = AddOutputConnector<ExecutionFlow>("EXB", "B ▶", "Execution Path B", true);
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            bool inv = true;
            if (!state)
                nextNode = outputConnectorExecutionFlowA.GetExecutionTarget();
            else
                nextNode = outputConnectorExecutionFlowB.GetExecutionTarget();
            // XOR with true inverts state. An unconnected chosen output still flips it, so the
            // next run goes to the other side.
            state ^= inv;

            return true;
        }

        public override void Setup()
        {
            base.Setup();
            state = false;
        }
    }
}
