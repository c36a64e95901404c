/*
 * Subtraction nodes for Vector2, Vector3 and Vector4 that take the second input from the first,
 * component by component, with both inputs and the result of the same vector type.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorSubtract<T, U> : GraphNodeMathVectorDualInput<T, T, T> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/Sub")]
  public class GraphNodeVector2Subtract : GraphNodeVectorSubtract<Vector2, Vector2> {
    public override void Process() {
      // Order matters: (5,3) - (2,1) gives (3,2), while swapping the inputs gives (-3,-2).
      outputConnectorResult.Value = (inputConnectorValue1.Value - inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/Sub")]
  public class GraphNodeVector3Subtract : GraphNodeVectorSubtract<Vector3, Vector3> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value - inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/Sub")]
  public class GraphNodeVector4Subtract : GraphNodeVectorSubtract<Vector4, Vector4> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value - inputConnectorValue2.Value);
    }
  }
}
