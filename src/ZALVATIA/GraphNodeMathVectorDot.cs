/*
 * Dot-product nodes for Vector2, Vector3 and Vector4, in which two inputs of the vector type feed
 * a float result, following the type arguments passed to the dual-input base.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorDot<T, U> : GraphNodeMathVectorDualInput<T, T, U> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/Dot")]
  public class GraphNodeVector2Dot : GraphNodeVectorDot<Vector2, float> {
    public override void Process() {
      // The result is the sum of the component products: (1,2)·(3,4) = 3 + 8 = 11, and
      // perpendicular inputs give 0.
      outputConnectorResult.Value = Vector2.Dot(inputConnectorValue1.Value, inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/Dot")]
  public class GraphNodeVector3Dot : GraphNodeVectorDot<Vector3, float> {
    public override void Process() {
      // Example: (1,2,3)·(4,5,6) = 4 + 10 + 18 = 32.
      outputConnectorResult.Value = Vector3.Dot(inputConnectorValue1.Value, inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/Dot")]
  public class GraphNodeVector4Dot : GraphNodeVectorDot<Vector4, float> {
    public override void Process() {
      outputConnectorResult.Value = Vector4.Dot(inputConnectorValue1.Value, inputConnectorValue2.Value);
    }
  }
}
