using UnityEngine;

namespace ZALVATIA {

  /// <summary>
  /// Sets properties on a T instance from whichever property inputs are bound. Unbound inputs leave
  /// the instance's current values untouched.
  /// </summary>
  public class GraphNodeSetComplex<T> : GraphNodeWrapper<T>, IGraphNodeExecution, IGraphNodeTrackDependencies where T : class {
    public GraphNodeSetComplex() : base() {
      // Set is only the default. If the mode input carries any other mode, Execute skips every
      // write.
      inputConnectorMode.SetDefaultValue(GraphNodeWrapper<T>.Mode.Set);
    }

    public override void Setup() {
      base.Setup();
      // The mode connector is hidden. The instance input stays visible and expanded, while the
      // instance output is collapsed and hidden.
      inputConnectorMode.WriteFlag(GraphNodeConnector.ConnectorFlags.HideInInspector, true);
      inputConnectorInstance.WriteFlag(GraphNodeConnector.ConnectorFlags.CollapseConnector | GraphNodeConnector.ConnectorFlags.HideInInspector, false);
      outputConnectorInstance.WriteFlag(GraphNodeConnector.ConnectorFlags.CollapseConnector | GraphNodeConnector.ConnectorFlags.HideInInspector, true);
    }

    public bool Execute(float timeStep, out IGraphNodeExecution nextNode) {
      if (inputConnectorMode.Value == GraphNodeWrapper<T>.Mode.Set) {
        int count = InputConnectors.Count;
        // Inputs are applied one at a time in InputConnectors order. When two inputs drive the
        // same property (Local Position and World Position, or a rotation and its Euler form), the
        // later write wins.
        for (int i = 0; i < count; i++) {
          GraphNodeInputConnectorBase inputConnector = InputConnectors[i];
          if (inputConnector.IsBound()) {
            // Connectors that are not wrappers are skipped, so only property inputs cause writes.
            IGraphNodeInputConnectorWrapper wrapper = inputConnector as IGraphNodeInputConnectorWrapper;
            if (wrapper != null) {
              wrapper.Process();
            }
          }
        }
      }
      // Execution continues along the output flow whatever the mode.
      nextNode = outputConnectorFlow.GetExecutionTarget();
      return true;
    }
  }

  [GraphNodeAttribute("Set/Bool")]
  public class GraphNodeSetBool : GraphNodeSet<bool> {
  }

  [GraphNodeAttribute("Set/Float")]
  public class GraphNodeSetFloat : GraphNodeSet<float> {
  }

  [GraphNodeAttribute("Set/Int")]
  public class GraphNodeSetInt : GraphNodeSet<int> {
  }

  [GraphNodeAttribute("Set/Vector2")]
  public class GraphNodeSetVector2 : GraphNodeSet<Vector2> {
  }

  [GraphNodeAttribute("Set/Vector3")]
  public class GraphNodeSetVector3 : GraphNodeSet<Vector3> {
  }

  [GraphNodeAttribute("Set/Vector4")]
  public class GraphNodeSetVector4 : GraphNodeSet<Vector4> {
  }

  [GraphNodeAttribute("Set/Colour")]
  public class GraphNodeSetColour : GraphNodeSet<Color> {
  }

  [GraphNodeAttribute("Set/Transform")]
  public class GraphNodeSetTransform : GraphNodeSetComplex<Transform> {
    /// <summary>
    /// The setters are static, so all node instances share one delegate per property instead of
    /// allocating their own.
    /// </summary>
    private static GraphNodeInputConnectorWrapper<Transform, Transform>.WrapperSet inputConnectorWrapperSetParent = (Transform instance, Transform value) => {
      instance.parent = value;
    };

    private static GraphNodeInputConnectorWrapper<Transform, Vector3>.WrapperSet inputConnectorWrapperSetLocalPosition = (Transform instance, Vector3 value) => {
      instance.localPosition = value;
    };

    private static GraphNodeInputConnectorWrapper<Transform, Quaternion>.WrapperSet inputConnectorWrapperSetLocalRotation = (Transform instance, Quaternion value) => {
      instance.localRotation = value;
    };

    private static GraphNodeInputConnectorWrapper<Transform, Vector3>.WrapperSet inputConnectorWrapperSetLocalEulerAngles = (Transform instance, Vector3 value) => {
      instance.localEulerAngles = value;
    };

    private static GraphNodeInputConnectorWrapper<Transform, Vector3>.WrapperSet inputConnectorWrapperSetLocalScale = (Transform instance, Vector3 value) => {
      instance.localScale = value;
    };

    private static GraphNodeInputConnectorWrapper<Transform, Vector3>.WrapperSet inputConnectorWrapperSetPosition = (Transform instance, Vector3 value) => {
      instance.position = value;
    };

    private static GraphNodeInputConnectorWrapper<Transform, Quaternion>.WrapperSet inputConnectorWrapperSetRotation = (Transform instance, Quaternion value) => {
      instance.rotation = value;
    };

    private static GraphNodeInputConnectorWrapper<Transform, Vector3>.WrapperSet inputConnectorWrapperSetEulerAngles = (Transform instance, Vector3 value) => {
      instance.eulerAngles = value;
    };

    public GraphNodeSetTransform() : base() {
      // Each AddInput pairs a connector with the setter that writes its value into the Transform,
      // but only when that connector is bound.
      AddInput<Transform>("PAR", "Parent", "Parent Transform", inputConnectorWrapperSetParent);
      AddInput<Vector3>("LP", "Local Position", "Local Position", inputConnectorWrapperSetLocalPosition);
      AddInput<Quaternion>("LR", "Local Rotation", "Local Rotation", inputConnectorWrapperSetLocalRotation);
      // The Euler inputs are in degrees, as Unity's eulerAngles are.
      AddInput<Vector3>("LE", "Local Euler", "Local Euler", inputConnectorWrapperSetLocalEulerAngles);
      AddInput<Vector3>("LS", "Local Scale", "Local Scale", inputConnectorWrapperSetLocalScale);
      AddInput<Vector3>("WP", "World Position", "World Position", inputConnectorWrapperSetPosition);
      AddInput<Quaternion>("WR", "World Rotation", "World Rotation", inputConnectorWrapperSetRotation);
      AddInput<Vector3>("WE", "World Euler", "World Euler", inputConnectorWrapperSetEulerAngles);
    }
  }

  [GraphNodeAttribute("Set/RigidBody")]
  public class GraphNodeSetRigidBody : GraphNodeSetComplex<Rigidbody> {
    private static GraphNodeInputConnectorWrapper<Rigidbody, bool>.WrapperSet inputConnectorWrapperSetDetectCollisions = (Rigidbody instance, bool value) => {
      instance.detectCollisions = value;
    };

    private static GraphNodeInputConnectorWrapper<Rigidbody, bool>.WrapperSet inputConnectorWrapperSetFreezeRotation = (Rigidbody instance, bool value) => {
      instance.freezeRotation = value;
    };

    private static GraphNodeInputConnectorWrapper<Rigidbody, bool>.WrapperSet inputConnectorWrapperSetIsKinematic = (Rigidbody instance, bool value) => {
      instance.isKinematic = value;
    };

    private static GraphNodeInputConnectorWrapper<Rigidbody, float>.WrapperSet inputConnectorWrapperSetMass = (Rigidbody instance, float value) => {
      instance.mass = value;
    };

    private static GraphNodeInputConnectorWrapper<Rigidbody, bool>.WrapperSet inputConnectorWrapperSetUseGravity = (Rigidbody instance, bool value) => {
      instance.useGravity = value;
    };

    /// <summary>
    /// Each bound input writes straight to the matching Rigidbody property. An unbound input leaves
    /// that property as it was.
    /// </summary>
    public GraphNodeSetRigidBody() : base() {
      AddInput<bool>("DTC", "Detect Collisions", "Detect Collisions", inputConnectorWrapperSetDetectCollisions);
      AddInput<bool>("FZR", "Freeze Rotation", "Freeze Rotation", inputConnectorWrapperSetFreezeRotation);
      AddInput<bool>("KIN", "Is Kinematic", "Is Kinematic", inputConnectorWrapperSetIsKinematic);
      AddInput<float>("MAS", "Mass", "Mass", inputConnectorWrapperSetMass);
      AddInput<bool>("GRV", "Use Gravity", "Use Gravity", inputConnectorWrapperSetUseGravity);
    }
  }
}
