/*
 * Length nodes for Vector2, Vector3 and Vector4 that reduce a single vector input to its float
 * Euclidean length.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorMagnitude<T, U> : GraphNodeMathVectorSingleInput<T, U> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/Magnitude")]
  public class GraphNodeVector2Magnitude : GraphNodeVectorMagnitude<Vector2, float> {
    public override void Process() {
      // The length is the square root of the summed squared components, so (3,4) gives 5 and a
      // zero vector gives 0.
      outputConnectorResult.Value = inputConnectorValue.Value.magnitude;
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/Magnitude")]
  public class GraphNodeVector3Magnitude : GraphNodeVectorMagnitude<Vector3, float> {
    public override void Process() {
      outputConnectorResult.Value = inputConnectorValue.Value.magnitude;
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/Magnitude")]
  public class GraphNodeVector4Magnitude : GraphNodeVectorMagnitude<Vector4, float> {
    public override void Process() {
      // The w component is included, so (1,1,1,1) gives 2.
      outputConnectorResult.Value = inputConnectorValue.Value.magnitude;
    }
  }
}
