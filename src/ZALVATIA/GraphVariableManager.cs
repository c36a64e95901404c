/*
 * A named store of typed variables, with reference counts, held per graph. Register creates a
 * variable of type T with count 1 the first time a name is seen. Later registrations with the same
 * T increment the count, and registrations with a different T are ignored. DeRegister decrements
 * the count and removes the variable once it reaches zero. Get and Set act only when the stored
 * variable is exactly GraphVariable<T>. Otherwise Get returns false with default(T), and Set does
 * nothing. A null name is ignored by every operation.
 */
namespace ZALVATIA
{
  using System.Collections.Generic;
  using UnityEngine;

  public abstract class GraphVariable
  {
    /// <summary>
    /// The count tracks how many Register calls are still outstanding for this name.
    /// </summary>
    protected int refCount = 0;
    protected System.Type type;
    public System.Type VariableType { get { return this.type; } }
    public int ReferenceCount { get { return this.refCount; } set { this.refCount = value; } }

    public abstract object GetValue();
    public abstract void SetValue(object o);
  }

  public class GraphVariable<T> : GraphVariable
  {
    protected T value;

    public GraphVariable()
    {
      this.value = default(T);
      this.type = typeof(T);
    }

    public T Value { get { return this.value; } set { this.value = value; } }
    public override object GetValue()
    {
      return this.value;
    }

    public override void SetValue(object o)
    {
      // The cast throws if o is of another type, or if o is null while T is a value type.
      this.value = (T)o;
    }
  }

  public class GraphVariableManager
  {
    private Dictionary<string, GraphVariable> variables;
    private Graph graph;

    private GraphVariableManager()
    {

    }

    public GraphVariableManager(Graph graph)
    {
      // Keys use ordinal comparison, so "Score" and "score" are two separate variables.
      this.variables = new Dictionary<string, GraphVariable>(System.StringComparer.Ordinal);
      this.graph = graph;
    }

    public Dictionary<string, GraphVariable> Variables { get { return this.variables; } }
    public void Register<T>(string variableName)
    {
      if (variableName == null)
        return;

      GraphVariable gv;
      // Example: Register<int>("hp") twice gives a count of 2. A following Register<float>("hp")
      // leaves the int variable with a count of 2.
      if (!this.variables.TryGetValue(variableName, out gv))
      {
        // new var
        gv = new GraphVariable<T>();
        ++gv.ReferenceCount;
        this.variables.Add(variableName, gv);
      }
      else
      {
        // object ref count increase
        GraphVariable<T> typedVar = gv as GraphVariable<T>;
        if(typedVar != null)
        {
          ++typedVar.ReferenceCount;
        }
      }
    }

    /// <summary>
    /// De-register (global) variable.
    /// </summary>
    /// <param name="variableName"></param>
    /// <returns></returns>
    public void DeRegister<T>(string variableName)
    {
      if (variableName == null)
        return;

      GraphVariable gv;
      if (this.variables.TryGetValue(variableName, out gv))
      {
        GraphVariable<T> typedVar = gv as GraphVariable<T>;
        if(typedVar != null)
        {
          // ref count down (no references)
          --typedVar.ReferenceCount;
          // Continuing the example, two DeRegister<int>("hp") calls bring the count to 0 and
          // remove the entry. DeRegister<float>("hp") has no effect.
          if(typedVar.ReferenceCount <= 0)
          {
            this.variables.Remove(variableName);
          }
        }
      }
    }


    /// <summary>
    /// Gets variable.
    /// </summary>
    /// <param name="variableName"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool Get<T>(string variableName, out T value)
    {
      value = default(T);

      // no variable given (ok if just whacked int in there for evaluation)
      if (variableName == null)
        return false;

      GraphVariable gv;
      if(this.variables.TryGetValue(variableName, out gv))
      {
        // The as cast needs the exact type, so asking for a GraphVariable<int> as long returns
        // false.
        GraphVariable<T> typedVar = gv as GraphVariable<T>;
        if(typedVar != null)
        {
          value = typedVar.Value;
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Sets a variable's value.
    /// </summary>
    /// <param name="variableName"></param>
    /// <param name="value"></param>
    public void Set<T>(string variableName, T value)
    {
      // no variable given (ok if just whacked int in there for evaluation)
      if (variableName == null)
      {
        return;
      }

      GraphVariable gv;
      if (this.variables.TryGetValue(variableName, out gv))
      {
        GraphVariable<T> typedVar = gv as GraphVariable<T>;
        if(typedVar != null)
        {
          // Set never creates a variable. A name that has not been registered is silently ignored.
          typedVar.Value = value;
        }
      }
    }

  }
}
