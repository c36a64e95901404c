/*
 * Divides a Vector2, Vector3 or Vector4 by a float. The generic base receives the vector type as
 * the first input and as the result, and the float type as the second input.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorDivide<T, U> : GraphNodeMathVectorDualInput<T, U, T> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/Div")]
  public class GraphNodeVector2Divide : GraphNodeVectorDivide<Vector2, float> {
    public override void Process() {
      // Each component is divided by the float, so (4,6) / 2 gives (2,3). A zero divisor yields
      // infinite or NaN components under float rules rather than throwing an exception.
      outputConnectorResult.Value = (inputConnectorValue1.Value / inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/Div")]
  public class GraphNodeVector3Divide : GraphNodeVectorDivide<Vector3, float> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value / inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/Div")]
  public class GraphNodeVector4Divide : GraphNodeVectorDivide<Vector4, float> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value / inputConnectorValue2.Value);
    }
  }
}
