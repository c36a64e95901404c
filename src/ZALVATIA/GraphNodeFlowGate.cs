/*
 * Forwards execution to its output only while the gate is open. The Open, Close and Toggle
 * execution inputs change the gate state instead of passing through. Setup takes the starting
 * state from the Start Closed input, and gateOpen persists between runs.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Flow/Gate")]
    public class GraphNodeFlowGate : GraphNodeFlow, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<ExecutionFlow> inputConnectorExecutionFlowOpen;
        protected GraphNodeInputConnector<ExecutionFlow> inputConnectorExecutionFlowClose;
        protected GraphNodeInputConnector<ExecutionFlow> inputConnectorExecutionFlowToggle;
        protected GraphNodeInputConnector<bool> inputConnectorStartClosed;
        protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlow;

        protected bool gateOpen;

        public GraphNodeFlowGate()
        {
            inputConnectorExecutionFlowOpen = AddInputConnector<ExecutionFlow>("EXO", "▶ Open", "Open execution flow");
            inputConnectorExecutionFlowClose = AddInputConnector<ExecutionFlow>("EXC", "▶ Close", "Close execution flow");
            inputConnectorExecutionFlowToggle = AddInputConnector<ExecutionFlow>("EXT", "▶ Toggle", "Toggle Open/Close");
            inputConnectorStartClosed = AddInputConnector<bool>("SC", "Start Closed", "Start with execution flow closed");
            outputConnectorExecutionFlow = AddOutputConnector<ExecutionFlow>("EX", "▶", "Execution Flow (if gate is open)", true);
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            bool inv = true;
            bool switched = false;
            // Only one control input is honoured per run, checked in the order Open, Close,
            // Toggle, so if Open and Close are both active the gate opens.
            if (inputConnectorExecutionFlowOpen.IsBound() && inputConnectorExecutionFlowOpen.Value.ActivePath)
            {
                switched = true;
                gateOpen = true;
            }
            else if (inputConnectorExecutionFlowClose.IsBound() && inputConnectorExecutionFlowClose.Value.ActivePath)
            {
                switched = true;
                gateOpen = false;
            }
            else if (inputConnectorExecutionFlowToggle.IsBound() && inputConnectorExecutionFlowToggle.Value.ActivePath)
            {
                switched = true;
                gateOpen ^= inv;
            }

            // A run that changed the gate stops here even when the gate is now open. For example,
            // a Toggle from closed to open lets only the next ordinary run through.
            if (switched || !gateOpen)
                nextNode = null;
            else
                nextNode = outputConnectorExecutionFlow.GetExecutionTarget();

            return true;
        }

        public override void Setup()
        {
            base.Setup();
            // Start Closed set to false leaves the gate open, and true starts it closed.
            gateOpen = !inputConnectorStartClosed.Value;
        }
    }
}
