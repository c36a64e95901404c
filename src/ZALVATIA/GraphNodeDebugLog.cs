/*
 * Execution-flow node that writes its Message input to the log through DebugLog.Info when reached
 * in the flow, then passes control on. The next node is whatever is wired to its execution output,
 * and only the first connection is followed.
 */
namespace ZALVATIA
{
  /// <summary>
  /// Debug Node: print to console.
  /// </summary>
  [GraphNodeAttribute("Debug/Log")]
  public class GraphNodeDebugLog : GraphNode, IGraphNodeExecution , IGraphNodeTrackDependencies
  {
    #region Member Variables
    protected GraphNodeInputConnector<ExecutionFlow> inputConnectorExecutionFlow;
    protected GraphNodeInputConnector<string> inputConnectorMessage;
    protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorExecutionFlow;
    #endregion // Member Variables

    #region Constructors
    /// <summary>
    /// Create.
    /// </summary>
    public GraphNodeDebugLog()
      : base()
    {
      this.inputConnectorExecutionFlow = this.AddInputConnector<ExecutionFlow>("EX", "▶", string.Empty);
      // The message is a plain string input, so any string-producing node can be wired into it.
      this.inputConnectorMessage  = this.AddInputConnector<string>("MSG", "Message", "Message");
      this.outputConnectorExecutionFlow = this.AddOutputConnector<ExecutionFlow>("EX","▶", "Execution Path",true);
  }

    #endregion // Constructors

    #region IGraphNodeExecution
    /// <summary>
    /// The method always reports true. nextNode is null when nothing is connected to the execution
    /// output.
    /// </summary>
    public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
    {
      // Reading Value here may pull and process upstream nodes, so the message reflects state at
      // execution time.
      DebugLog.Info(this.inputConnectorMessage.Value);
      nextNode = this.outputConnectorExecutionFlow.GetExecutionTarget();
      return true;
    }
    #endregion // IGraphNodeExecution
  }
}
