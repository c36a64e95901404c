/*
 * Generic node that wraps an instance of a reference type T. The instance passes from an instance
 * input to an instance output, alongside an execution-flow pair. Per-member connectors are built
 * from delegates. AddInput registers setter wrappers, and in Set mode Process pushes each bound
 * value into the instance. AddOutput registers getter wrappers, whose Value reads the instance
 * input on demand and returns the delegate's result. Each wrapper goes into both its own wrapper
 * list and the node's general connector list, so it behaves as an ordinary connector. Both wrapper
 * kinds read the node's instance input, not its output.
 */
namespace ZALVATIA
{
  using System.Collections.Generic;

  public class GraphNodeWrapper<T> : GraphNode where T : class
  {
    #region Constructors

    /// <summary>
    /// Create node.
    /// </summary>
    public GraphNodeWrapper()
      : base()
    {
      // execution flow (one-in, one-out - in = out)
      this.inputConnectorFlow = this.AddInputConnector<ExecutionFlow>("EXI", "▶", string.Empty);
      this.outputConnectorFlow = this.AddOutputConnector<ExecutionFlow>("EXO", "▶", string.Empty, true);

      // Mode selects between Set and Get. Its connector is collapsed so it acts as a setting
      // rather than a regular wired input.
      this.inputConnectorMode = this.AddInputConnector<Mode>("MOD","Mode","Set/Get");
      this.inputConnectorInstance = this.AddInputConnector<T>("IN", GraphHelper.FriendlyName(typeof(T)), string.Empty);
      this.outputConnectorInstance = this.AddOutputConnector<T>("OUT", GraphHelper.FriendlyName(typeof(T)), string.Empty,false);

      // set forcing only
      this.inputConnectorMode.WriteFlag(ConnectorFlags.CollapseConnector, true);
    }

    #endregion

    public enum Mode
    {
      Set,
      Get
    }

    #region Member Variables
    //-- Member --
    protected GraphNodeInputConnector<ExecutionFlow> inputConnectorFlow;
    protected GraphNodeOutputConnector<ExecutionFlow> outputConnectorFlow;
    protected GraphNodeInputConnector<Mode> inputConnectorMode;
    protected GraphNodeInputConnector<T> inputConnectorInstance;
    protected GraphNodeOutputConnector<T> outputConnectorInstance;
    /// <summary>
    /// Both wrapper lists stay null until the first AddInput or AddOutput call, and later code
    /// checks for null before use.
    /// </summary>
    protected List<IGraphNodeInputConnectorWrapper> inputConnectorWrappers;
    protected List<IGraphNodeOutputConnectorWrapper> outputConnectorWrappers;
    protected bool inOnModeChanged;
    #endregion // Member Variables

    #region Add Functions
    /// <summary>
    /// (Helper) add input wrapping.
    /// </summary>
    /// <param name="referenceName"></param>
    /// <param name="displayName"></param>
    /// <param name="toolTip"></param>
    /// <param name="setter"></param>
    public void AddInput<U>(string referenceName, string displayName, string toolTip, GraphNodeInputConnectorWrapper<T,U>.WrapperSet setter)
    {
      // The wrapper captures inputConnectorInstance, so the constructor must create that connector
      // before any AddInput call.
      GraphNodeInputConnectorWrapper<T, U> wrapper = new GraphNodeInputConnectorWrapper<T, U>(inputConnectorInstance, setter);
      if(wrapper != null)
      {
        if (this.inputConnectorWrappers == null)
        {
          this.inputConnectorWrappers = new List<IGraphNodeInputConnectorWrapper>();
        }
        
        if(this.inputConnectorWrappers != null)
        {
          this.inputConnectorWrappers.Add(wrapper);
          // Setter inputs are hidden in the inspector unless something is bound to them, which
          // keeps nodes with many members readable.
          wrapper.WriteFlag(ConnectorFlags.HideInInspectorIfNotBound,true);
          wrapper.Initialise(referenceName,displayName,toolTip);
          // Adding the wrapper to inputConnectors is what makes it connectable like any other
          // input.
          this.inputConnectors.Add(wrapper);
        }
      }
    }

    /// <summary>
    /// (Helper) add output wrapping.
    /// </summary>
    /// <param name="referenceName"></param>
    /// <param name="displayName"></param>
    /// <param name="toolTip"></param>
    /// <param name="getter"></param>
    public void AddOutput<U>(string referenceName, string displayName, string toolTip, GraphNodeOutputConnectorWrapper<T, U>.WrapperGet getter)
    {
      // The getter wrapper is constructed with createInstance false, so its stored value starts as
      // default(U) rather than a newly constructed object.
      GraphNodeOutputConnectorWrapper<T, U> wrapper = new GraphNodeOutputConnectorWrapper<T, U>(inputConnectorInstance, getter);
      if (wrapper != null)
      {
        if (this.outputConnectorWrappers == null)
        {
          this.outputConnectorWrappers = new System.Collections.Generic.List<IGraphNodeOutputConnectorWrapper>();
        }

        if (this.outputConnectorWrappers != null)
        {
          this.outputConnectorWrappers.Add(wrapper);
          wrapper.Initialise(referenceName, displayName, toolTip);
          // OwnerNode is needed because the wrapper's Value only evaluates when an owner node is
          // set and can process. Without it, every read returns default(U).
          wrapper.OwnerNode = this;
          this.outputConnectors.Add(wrapper);
        }
      }
    }
    #endregion // Add Functions

    public override void Setup()
    {
      base.Setup();
    }    
    #region Runtime Update

    /// <summary>
    /// Passes the instance through and, in set mode, applies the bound setters.
    /// </summary>
    public override void Process()
    {
      base.Process();

      // set instance and call setters -- otherwise, get the program started and allow getters to pull value.
      this.outputConnectorInstance.Value = this.inputConnectorInstance.Value;
      if (this.inputConnectorMode.Value == Mode.Set)
      {
        if (this.inputConnectorWrappers != null)
        {
          for (int i = 0; i < this.inputConnectorWrappers.Count; ++i)
          {
            // Setters run in the order they were added. If two setters touch the same member, the
            // later one wins.
            this.inputConnectorWrappers[i].Process();
          }
        }
      }
    }
    #endregion // Runtime Update

  }

  public class GraphNodeInputConnectorWrapper<T,U> : GraphNodeInputConnector<U>, IGraphNodeInputConnectorWrapper where T : class
  {
    private GraphNodeInputConnector<T> inputConnectorInstance;
    private WrapperSet wrapperSetFunc;

    public GraphNodeInputConnectorWrapper(GraphNodeInputConnector<T> inputConnectorInstance, WrapperSet wrapperSetFunc)
      : base()
    {
      this.inputConnectorInstance = inputConnectorInstance;
      this.wrapperSetFunc = wrapperSetFunc;
    }

    public void Process()
    {
      // Unbound setter inputs are skipped, so unconnected members keep their current values
      // instead of being overwritten with defaults.
      if(this.IsBound())
      {
        T instance = this.inputConnectorInstance.Value;
        if (instance != null)
        {
          // Reading Value may trigger processing of the node connected upstream of this input.
          U value = this.Value;
          if (wrapperSetFunc != null)
          {
            this.wrapperSetFunc(instance, value);
          }
        }
      }
    }

    public delegate void WrapperSet(T instance, U value);
  }

  public class GraphNodeOutputConnectorWrapper<T, U> : GraphNodeOutputConnector<U>, IGraphNodeOutputConnectorWrapper where T : class
  {
    private GraphNodeInputConnector<T> inputConnectorInstance;
    private WrapperGet wrapperGetFunc;

    public GraphNodeOutputConnectorWrapper(GraphNodeInputConnector<T> inputConnectorInstance, WrapperGet wrapperGetFunc)
      : base(false)
    {
      this.inputConnectorInstance = inputConnectorInstance;
      this.wrapperGetFunc = wrapperGetFunc;
    }

    /// <summary>
    /// The new modifier hides the base Value rather than overriding it. Code holding a
    /// GraphNodeOutputConnector&lt;U&gt; reference gets the base getter, so GetValue below routes
    /// object access here.
    /// </summary>
    new public U Value
    {
      get
      {
        // This getter neither checks DoNotProcess nor sets Processed, so the delegate is
        // re-evaluated on every read.
        if (this.ownerNode != null && this.ownerNode.CanProcess() && this.inputConnectorInstance != null)
        {
          this.ownerNode.Processing = true;

          // get value
          T instance = this.inputConnectorInstance.Value;
          // When there is no instance, Processing is reset below and default(U) is returned. For
          // example, a missing Transform yields a zero vector for a Vector3 getter.
          if (instance != null)
          {
            U value = this.wrapperGetFunc(instance);
            this.ownerNode.Processing = false;
            return value;
          }

          this.ownerNode.Processing = false;
        }

        return default(U);
      }
    }

    public override object GetValue()
    {
      return this.Value;
    }

    public delegate U WrapperGet(T instance);
  }
}
