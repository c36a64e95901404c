/*
 * Multiplies a Vector2, Vector3 or Vector4 by a float. The vector type is the first input and the
 * result, and the float is the second input.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorMultiply<T, U> : GraphNodeMathVectorDualInput<T, U, T> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/Mul")]
  public class GraphNodeVector2Multiply : GraphNodeVectorMultiply<Vector2, float> {
    public override void Process() {
      // Every component is scaled by the same factor, so (1,-2) * 3 gives (3,-6). A factor of 0
      // gives the zero vector, and a negative factor reverses the direction.
      outputConnectorResult.Value = (inputConnectorValue1.Value * inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/Mul")]
  public class GraphNodeVector3Multiply : GraphNodeVectorMultiply<Vector3, float> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value * inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/Mul")]
  public class GraphNodeVector4Multiply : GraphNodeVectorMultiply<Vector4, float> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value * inputConnectorValue2.Value);
    }
  }
}
