/*
 * Normalisation nodes that turn one vector input into a vector of the same type pointing the same
 * way with length 1.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorNormalise<T> : GraphNodeMathVectorSingleInput<T, T> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/Normalise")]
  public class GraphNodeVector2Normalise : GraphNodeVectorNormalise<Vector2> {
    public override void Process() {
      // (3,4) becomes (0.6,0.8). Unity's normalized returns the zero vector when the input is too
      // short to normalise, so a zero input gives a zero output rather than NaN.
      outputConnectorResult.Value = inputConnectorValue.Value.normalized;
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/Normalise")]
  public class GraphNodeVector3Normalise : GraphNodeVectorNormalise<Vector3> {
    public override void Process() {
      outputConnectorResult.Value = inputConnectorValue.Value.normalized;
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/Normalise")]
  public class GraphNodeVector4Normalise : GraphNodeVectorNormalise<Vector4> {
    public override void Process() {
      outputConnectorResult.Value = inputConnectorValue.Value.normalized;
    }
  }
}
