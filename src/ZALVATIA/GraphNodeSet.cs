/*
 * Execution node that assigns a value to a variable when the flow reaches it. It then hands
 * control to whichever node its output flow connector leads to.
 */
using UnityEngine;

namespace ZALVATIA {

  public abstract class GraphNodeSet<T> : GraphNode, IGraphNodeExecution, IGraphNodeTrackDependencies {
    protected readonly GraphNodeInputConnector<GraphNodeConnector.ExecutionFlow> inputConnectorExecutionFlow;
    protected readonly GraphNodeInputConnector<GraphNodeConnector.Variable<T>> inputConnectorVariable;
    protected readonly GraphNodeInputConnector<T> inputConnectorValue;
    protected readonly GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlow;

    /// <summary>
    /// Connectors are created in this order: flow in, variable, value, flow out. The input and
    /// output flow connectors share the id EX.
    /// </summary>
    public GraphNodeSet() : base() {
      inputConnectorExecutionFlow = this.AddInputConnector<GraphNodeConnector.ExecutionFlow>("EX", "▶", "Execution Path");
      inputConnectorVariable = this.AddInputConnector<GraphNodeConnector.Variable<T>>("VAR", "Variable", "Variable To Set");
      inputConnectorValue = this.AddInputConnector<T>("VAL", "Value", "Value To Use");
      outputConnectorExecutionFlow = this.AddOutputConnector<GraphNodeConnector.ExecutionFlow>("EX", "▶", "Execution Path", true);
    }

    public bool Execute(float timeStep, out IGraphNodeExecution nextNode) {
      GraphNodeConnector.Variable<T> variable = inputConnectorVariable.Value;
      // A null variable skips the assignment, but the flow still continues to the next node.
      if (variable != null) {
        variable.Value = inputConnectorValue.Value;
      }
      // The next node is reported through the out parameter, and the method returns true whether
      // or not a variable was set.
      nextNode = outputConnectorExecutionFlow.GetExecutionTarget();
      return true;
    }
  }
}
