namespace ZALVATIA
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Functionality used by all output connectors.
  /// </summary>
  public abstract class GraphNodeOutputConnectorBase : GraphNodeConnector
  {
    #region Protected Members

    /// <summary>
    /// List of connections (where this output is used by another node's input)
    /// </summary>
    protected List<GraphNodeConnection> connections = new List<GraphNodeConnection>();

    #endregion // Protected Members

    #region Private Members

    /// <summary>
    /// Provides data context target for this output (used by bindings).
    /// </summary>
    private BindingDelegate bindingTargetFunc;

    #endregion // Private Members

    #region Delegates

    /// <summary>
    /// Delegate to provide data context binding for this output.
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public delegate GraphNodeOutputConnectorBase BindingDelegate(GraphNodeOutputConnectorBase c);

    #endregion // Delegates

    #region Constructors

    /// <summary>
    /// Creates output connector.
    /// </summary>
    protected GraphNodeOutputConnectorBase()
    {
    }

    #endregion // Constructors

    #region Properties

    /// <summary>
    /// Returns the list of connections made with this output.
    /// </summary>
    public List<GraphNodeConnection> Connections
    {
      get
      {
        return this.connections;
      }
    }

    /// <summary>
    /// Gets current processed value.
    /// </summary>
    public object Value
    {
      get
      {
        return this.GetValue();
      }
    }

    #endregion // Properties

    #region Public Functionality

    /// <summary>
    /// Returns the current (processed) value as an object.
    /// </summary>
    /// <returns></returns>
    public abstract object GetValue();

    /// <summary>
    /// Adds a connection to the output.
    /// </summary>
    /// <param name="targetGraphNode"></param>
    /// <param name="targetInput"></param>
    /// <returns></returns>
    public GraphNodeConnection AddConnection(GraphNode targetGraphNode, GraphNodeInputConnectorBase targetInput, bool bind=true)
    {
      // no null values
      if (targetGraphNode == null || targetInput == null)
      {
        // A null node or input adds nothing and returns null.
        return null;
      }

      // There is no duplicate check; adding the same target twice gives two entries.
      GraphNodeConnection connection = new GraphNodeConnection(targetGraphNode, targetInput, this, bind);
      if (connection != null)
      {
        this.connections.Add(connection);
      }

      return connection;
    }

    /// <summary>
    /// Removes a connection from output.
    /// </summary>
    /// <param name="connection"></param>
    public void RemoveConnection(GraphNodeConnection connection)
    {
      // Matches on the target node ID and the ordinal input reference name rather than object
      // identity. Only the first match is removed.
      int indexOfConnection = this.connections.FindIndex(delegate(GraphNodeConnection x)
      {
        return x.TargetNode.ID == connection.TargetNode.ID && String.CompareOrdinal(x.TargetInput.ReferenceName, connection.TargetInput.ReferenceName) == 0;
      });

      if (indexOfConnection != -1)
      {
        this.connections.RemoveAt(indexOfConnection);
      }
    }

    /// <summary>
    /// Output connection data context.
    /// </summary>
    public GraphNodeOutputConnectorBase BoundTarget
    {
      get
      {
        if (this.bindingTargetFunc != null)
        {
          // The binding function may return another connector to stand in for this one. Without
          // it, the connector is its own target.
          return this.bindingTargetFunc(this);
        }
        return this;
      }
    }

    /// <summary>
    /// (Owner) Sets data context binding function. Allows connectors to fake being owned by other nodes.
    /// Used internally to form data contexts.
    /// </summary>
    public BindingDelegate BindingTarget
    {
      set
      {
        this.bindingTargetFunc = value;
      }
    }

    /// <summary>
    /// Retrieves link from execution connector output to node it is connected to.
    /// </summary>
    /// <returns></returns>
    public IGraphNodeExecution GetExecutionTarget()
    {
      // Only the first connection of an execution output is followed. Non-execution or unconnected
      // outputs give null.
      if (this.GenericType == typeof(ExecutionFlow) && this.connections.Count > 0)
      {
        GraphNodeOutputConnector<ExecutionFlow> sourceFlow = this as GraphNodeOutputConnector<ExecutionFlow>;
        GraphNodeInputConnector<ExecutionFlow> targetFlow = this.connections[0].TargetInput as GraphNodeInputConnector<ExecutionFlow>;

        // do it here rather than in the graph. so that debugging visuals can be better
        if (targetFlow != null)
        {
          // Reading Value does not run the owner's Process, because execution outputs carry
          // DoNotProcess.
          sourceFlow.Value.ActivePath = true;
          targetFlow.Value.ActivePath = true;
        }

        // Null if the target node does not implement IGraphNodeExecution.
        return this.connections[0].TargetNode as IGraphNodeExecution;
      }

      return null;
    }

    #endregion // Public Functionality
  }
}
