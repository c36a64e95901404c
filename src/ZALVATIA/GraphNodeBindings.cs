/*
 * Pass-through nodes that copy a value of one type from an input connector to an output connector
 * unchanged, listed under the Bind menu for primitives, Unity vectors, colour, quaternion and
 * scene objects. The shared base turns on AlwaysProcess. When a reader asks for the output's
 * Value, the owner node is processed again on every read instead of being marked Processed after
 * the first one. Each concrete class only fixes the generic argument, and all behaviour lives in
 * the generic Process.
 */
namespace ZALVATIA
{
  public abstract class GraphNodeGeneralBindBase : GraphNode
  {
    /// <summary>
    /// Every bind node inherits this setting, so a bind always reflects the current upstream value
    /// rather than a value cached from an earlier read.
    /// </summary>
    public GraphNodeGeneralBindBase() : base()
    {
      // always process.
      this.AlwaysProcess = true;
    }
  }

  public class GraphNodeGeneralBind<T> : GraphNodeGeneralBindBase 
  {
    #region Member Variables
    //-- Member --
    protected GraphNodeInputConnector<T> inputConnector;
    protected GraphNodeOutputConnector<T> outputConnector;
    #endregion // Member Variables

    public GraphNodeGeneralBind()
      : base()
    {
      // Both connectors take their display name from the friendly name of T, so a Vector3 bind
      // shows the same label on its input and its output.
      this.inputConnector = this.AddInputConnector<T>("IN", GraphHelper.FriendlyName(typeof(T)), string.Empty);
      this.outputConnector = this.AddOutputConnector<T>("OUT", GraphHelper.FriendlyName(typeof(T)), string.Empty,false);
    }

    #region Runtime Update
    /// <summary>
    /// Passes the input value through to the output.
    /// </summary>
    public override void Process()
    {
      // Base processing runs before the copy, so the base class's own work happens before the
      // output changes.
      base.Process();

      // For reference types such as Transform or GameObject, the output holds the same object
      // reference as the input, not a copy.
      this.outputConnector.Value = this.inputConnector.Value;
    }
    #endregion // Runtime Update

  }

  /// <summary>
  /// The attribute path places the node in the Bind menu. Each closed generic type needs its own
  /// named subclass to get an entry there.
  /// </summary>
  [GraphNodeAttribute("Bind/Bool")]
  public class GraphNodeGeneralBindBool : GraphNodeGeneralBind<bool> { }
  [GraphNodeAttribute("Bind/Int")]
  public class GraphNodeGeneralBindInt : GraphNodeGeneralBind<int> { }
  [GraphNodeAttribute("Bind/Float")]
  public class GraphNodeGeneralBindFloat : GraphNodeGeneralBind<float> { }
  [GraphNodeAttribute("Bind/String")]
  public class GraphNodeGeneralBindString : GraphNodeGeneralBind<string> { }
  [GraphNodeAttribute("Bind/Vector2")]
  public class GraphNodeGeneralBindVector2 : GraphNodeGeneralBind<UnityEngine.Vector2> { }
  [GraphNodeAttribute("Bind/Vector3")]
  public class GraphNodeGeneralBindVector3 : GraphNodeGeneralBind<UnityEngine.Vector3> { }
  [GraphNodeAttribute("Bind/Vector4")]
  public class GraphNodeGeneralBindVector4 : GraphNodeGeneralBind<UnityEngine.Vector4> { }
  [GraphNodeAttribute("Bind/Colour")]
  public class GraphNodeGeneralBindColour : GraphNodeGeneralBind<UnityEngine.Color> { }
  [GraphNodeAttribute("Bind/Quaternion")]
  public class GraphNodeGeneralBindQuaternion : GraphNodeGeneralBind<UnityEngine.Quaternion> { }
  [GraphNodeAttribute("Bind/Transform")]
  public class GraphNodeGeneralBindTransform : GraphNodeGeneralBind<UnityEngine.Transform> { }

  [GraphNodeAttribute("Bind/GameObject")]
  public class GraphNodeGeneralBindGameObject : GraphNodeGeneralBind<UnityEngine.GameObject> { }

  [GraphNodeAttribute("Bind/Component")]
  public class GraphNodeGeneralBindComponent : GraphNodeGeneralBind<UnityEngine.Component> { }

  [GraphNodeAttribute("Bind/Rigidbody")]
  public class GraphNodeGeneralBindRigidbody : GraphNodeGeneralBind<UnityEngine.Rigidbody> { }
}
