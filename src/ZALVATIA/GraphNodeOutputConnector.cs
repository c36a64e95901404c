using UnityEngine;

namespace ZALVATIA
{
  using System;

  /// <summary>
  /// Used as node output connection
  /// </summary>
  public class GraphNodeOutputConnector<T> : GraphNodeOutputConnectorBase
  {
    #region Protected Members

    /// <summary>
    /// Current (processed) value.
    /// </summary>
    protected T value = default(T);

    #endregion //Protected Members

    #region Constructors

    /// <summary>
    /// Create Output.
    /// </summary>
    public GraphNodeOutputConnector(bool createInstance = true)
      : base()
    {
      this.value  = default(T);

      // For value types this null test is always false, so only reference types get a template
      // instance. Strings and arrays are handled separately because neither has a public
      // parameterless constructor.
      if(this.value == null && createInstance)
      {
        Type tType = typeof(T);

        // creates a default object template.
        if (tType.IsArray)
        {
          // Creates an empty array of the element type, e.g. int[] gives new int[0].
          this.value = (T)((object)Array.CreateInstance(tType.GetElementType(), 0));
        }
        else if(tType == typeof(string))
        {
          this.value = (T)((object)string.Empty);
        }
        else
        {
          // Only public parameterless constructors are found. Any other type keeps null.
          System.Reflection.ConstructorInfo instanceConstructor = tType.GetConstructor(Type.EmptyTypes);
          if (instanceConstructor != null)
          {
            this.value = (T)Activator.CreateInstance(tType);
          }
        }
      }

      // flags
      if (this.IsExecutionFlow())
      {
        this.WriteFlag(ConnectorFlags.DoNotProcess, true);
      }
      else if (this.IsEventFlow())
      {
        this.WriteFlag(ConnectorFlags.DoNotProcess | ConnectorFlags.AllowMultipleConnections, true);
      }
      else if (this.IsActionButton())
      {
        this.WriteFlag(ConnectorFlags.DoNotProcess, true);
      }
      else
      {
        this.WriteFlag(ConnectorFlags.AllowMultipleConnections, true);
      }
    }

    #endregion // Constructors
    #region Properties

    /// <summary>
    /// Returns the current value used by node.
    /// </summary>
    public T Value
    {
      get
      {
        // Reading Value pulls: it runs the owner's Process first, holding Processing true for the
        // duration of the call.
        if (!this.ReadFlag(ConnectorFlags.DoNotProcess) && this.ownerNode != null && this.ownerNode.CanProcess())
        {
          this.ownerNode.Processing = true;
          this.ownerNode.Process();
          // Nodes with AlwaysProcess are never marked Processed, so they run again on every read.
          if(!this.ownerNode.AlwaysProcess)
          {
            this.ownerNode.Processed = true;
          }
          this.ownerNode.Processing = false;
        }

        return this.value;
      }

      // Setting the value does not trigger processing.
      set
      {
        this.value = value;
      }
    }

    /// <summary>
    /// Force processed value (ignores update)
    /// </summary>
    public T RawValue
    {
      // Unlike Value, this never runs the owner's Process.
      get
      {
        return this.value;
      }

      set
      {
        this.value = value;
      }
    }

    #endregion // Properties

    public override object GetValue()
    {
      return this.Value;
    }

    /// <summary>
    /// Returns type for output once cast from generic base.
    /// Used for type validation when creating connections.
    /// </summary>
    public override Type GenericType
    {
      get { return typeof(T); }
    }

    /// <summary>
    /// Returns true if the output is of concrete type ExecutionFlow
    /// </summary>
    /// <returns></returns>
    public override bool IsExecutionFlow()
    {
      return typeof(T) == typeof(ExecutionFlow);
    }

    /// <summary>
    /// Returns true if the output is of concrete type ActionButton
    /// </summary>
    /// <returns></returns>
    public override bool IsActionButton()
    {
      return typeof(T) == typeof(ActionButton);
    }

    /// <summary>
    /// Returns true if the output is of concrete type EventFlow
    /// </summary>
    /// <returns></returns>
    public override bool IsEventFlow()
    {
      return typeof(T) == typeof(EventFlow);
    }
  }
}
