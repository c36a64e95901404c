/*
 * Nodes that break a value into its parts. GraphNodeSplitComplex prepares a wrapper node by
 * defaulting its mode and rewriting connector flags in Setup. Each typed split node reads its
 * single input in Process, after running the base Process, and copies the fields of that input to
 * output connectors, one per component. The quaternion node also outputs its Euler angles. Each
 * constructor adds its outputs in component order.
 */
using UnityEngine;

namespace ZALVATIA {

  /// <summary>
  /// The class constraint restricts T to reference types. All configuration happens through
  /// connectors inherited from the wrapper base.
  /// </summary>
  public class GraphNodeSplitComplex<T> : GraphNodeWrapper<T> where T : class {
    public GraphNodeSplitComplex() : base() {
      // The mode connector starts at Get. Because Setup hides this connector from the inspector,
      // this default is the value the node keeps unless the mode is changed through other code.
      inputConnectorMode.SetDefaultValue(GraphNodeWrapper<Transform>.Mode.Get);
    }

    public override void Setup() {
      // The base setup runs first, so the flag writes below come after anything it does during
      // this call.
      base.Setup();
      // The mode connector is written as hidden from the inspector.
      inputConnectorMode.WriteFlag(GraphNodeConnector.ConnectorFlags.HideInInspector, true);
      // Both CollapseConnector and HideInInspector are written false on the input instance, while
      // the next line writes the same pair true on the output instance.
      inputConnectorInstance.WriteFlag(GraphNodeConnector.ConnectorFlags.CollapseConnector | GraphNodeConnector.ConnectorFlags.HideInInspector, false);
      outputConnectorInstance.WriteFlag(GraphNodeConnector.ConnectorFlags.CollapseConnector | GraphNodeConnector.ConnectorFlags.HideInInspector, true);
    }
  }

  [GraphNodeAttribute("Split/Vector2")]
  public class GraphNodeSplitVector2 : GraphNodeSplit<Vector2> {
    protected readonly GraphNodeOutputConnector<float> outputConnectorX;
    protected readonly GraphNodeOutputConnector<float> outputConnectorY;

    /// <summary>
    /// Adds two float outputs, X and then Y, each labelled with the Vector2 field it carries.
    /// </summary>
    public GraphNodeSplitVector2() : base() {
      outputConnectorX = this.AddOutputConnector<float>("X", "X", "Vector2.x", true);
      outputConnectorY = this.AddOutputConnector<float>("Y", "Y", "Vector2.y", true);
    }

    public override void Process() {
      // The base Process runs before the input is read, and all components are copied from one
      // local copy of that input.
      base.Process();
      Vector2 inputValue = inputConnector.Value;
      outputConnectorX.Value = inputValue.x;
      outputConnectorY.Value = inputValue.y;
    }
  }

  [GraphNodeAttribute("Split/Vector3")]
  public class GraphNodeSplitVector3 : GraphNodeSplit<Vector3> {
    protected readonly GraphNodeOutputConnector<float> outputConnectorX;
    protected readonly GraphNodeOutputConnector<float> outputConnectorY;
    protected readonly GraphNodeOutputConnector<float> outputConnectorZ;

    public GraphNodeSplitVector3() : base() {
      outputConnectorX = this.AddOutputConnector<float>("X", "X", "Vector3.x", true);
      outputConnectorY = this.AddOutputConnector<float>("Y", "Y", "Vector3.y", true);
      outputConnectorZ = this.AddOutputConnector<float>("Z", "Z", "Vector3.z", true);
    }

    /// <summary>
    /// Follows the same pattern with a third output for z: (1,2,3) gives X=1, Y=2 and Z=3.
    /// </summary>
    public override void Process() {
      base.Process();
      Vector3 inputValue = inputConnector.Value;
      outputConnectorX.Value = inputValue.x;
      outputConnectorY.Value = inputValue.y;
      outputConnectorZ.Value = inputValue.z;
    }
  }

  [GraphNodeAttribute("Split/Vector4")]
  public class GraphNodeSplitVector4 : GraphNodeSplit<Vector4> {
    protected readonly GraphNodeOutputConnector<float> outputConnectorX;
    protected readonly GraphNodeOutputConnector<float> outputConnectorY;
    protected readonly GraphNodeOutputConnector<float> outputConnectorZ;
    protected readonly GraphNodeOutputConnector<float> outputConnectorW;

    public GraphNodeSplitVector4() : base() {
      outputConnectorX = this.AddOutputConnector<float>("X", "X", "Vector4.x", true);
      outputConnectorY = this.AddOutputConnector<float>("Y", "Y", "Vector4.y", true);
      outputConnectorZ = this.AddOutputConnector<float>("Z", "Z", "Vector4.z", true);
      outputConnectorW = this.AddOutputConnector<float>("W", "W", "Vector4.w", true);
    }

    /// <summary>
    /// Copies the four components to the outputs in x, y, z, w order.
    /// </summary>
    public override void Process() {
      base.Process();
      Vector4 inputValue = inputConnector.Value;
      outputConnectorX.Value = inputValue.x;
      outputConnectorY.Value = inputValue.y;
      outputConnectorZ.Value = inputValue.z;
      outputConnectorW.Value = inputValue.w;
    }
  }

  [GraphNodeAttribute("Split/Quaternion")]
  public class GraphNodeSplitQuaternion : GraphNodeSplit<Quaternion> {
    protected readonly GraphNodeOutputConnector<float> outputConnectorX;
    protected readonly GraphNodeOutputConnector<float> outputConnectorY;
    protected readonly GraphNodeOutputConnector<float> outputConnectorZ;
    protected readonly GraphNodeOutputConnector<float> outputConnectorW;
    protected readonly GraphNodeOutputConnector<Vector3> outputConnectorEulerAngles;

    public GraphNodeSplitQuaternion() : base() {
      outputConnectorX = this.AddOutputConnector<float>("X", "X", "Quaternion.x", true);
      outputConnectorY = this.AddOutputConnector<float>("Y", "Y", "Quaternion.y", true);
      outputConnectorZ = this.AddOutputConnector<float>("Z", "Z", "Quaternion.z", true);
      outputConnectorW = this.AddOutputConnector<float>("W", "W", "Quaternion.w", true);
      // The Euler angles output is a Vector3 rather than a float, so it carries all three angles
      // on a single connector.
      outputConnectorEulerAngles = this.AddOutputConnector<Vector3>("EU", "Euler Angles", "Euler Angles", true);
    }

    public override void Process() {
      base.Process();
      // x, y, z and w are the raw quaternion components, not angles, so the identity rotation
      // gives 0, 0, 0 and 1.
      Quaternion inputValue = inputConnector.Value;
      outputConnectorX.Value = inputValue.x;
      outputConnectorY.Value = inputValue.y;
      outputConnectorZ.Value = inputValue.z;
      outputConnectorW.Value = inputValue.w;
      // Unity's eulerAngles gives degrees per axis in the 0 to 360 range, so a rotation of -90
      // degrees about Y reads as 270.
      outputConnectorEulerAngles.Value = inputValue.eulerAngles;
    }
  }

  [GraphNodeAttribute("Split/Color")]
  public class GraphNodeSplitColor : GraphNodeSplit<Color> {
    protected readonly GraphNodeOutputConnector<float> outputConnectorR;
    protected readonly GraphNodeOutputConnector<float> outputConnectorG;
    protected readonly GraphNodeOutputConnector<float> outputConnectorB;
    protected readonly GraphNodeOutputConnector<float> outputConnectorA;

    public GraphNodeSplitColor() : base() {
      outputConnectorR = this.AddOutputConnector<float>("R", "R", "Color.r", true);
      outputConnectorG = this.AddOutputConnector<float>("G", "G", "Color.g", true);
      outputConnectorB = this.AddOutputConnector<float>("B", "B", "Color.b", true);
      outputConnectorA = this.AddOutputConnector<float>("A", "A", "Color.a", true);
    }

    /// <summary>
    /// Channels are copied without clamping or conversion, so Color(1,0.5,0,1) gives R=1, G=0.5,
    /// B=0 and A=1.
    /// </summary>
    public override void Process() {
      base.Process();
      Color inputValue = inputConnector.Value;
      outputConnectorR.Value = inputValue.r;
      outputConnectorG.Value = inputValue.g;
      outputConnectorB.Value = inputValue.b;
      outputConnectorA.Value = inputValue.a;
    }
  }
}
