/*
 * Multiply-add nodes that scale a vector by a float and then add a second vector of the same type,
 * computing vector × scalar + vector in one step for Vector2, Vector3 and Vector4.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorMAdd<T, U> : GraphNodeMathVectorTriInput<T, U, T, T> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/MulAdd")]
  public class GraphNodeVector2MAdd : GraphNodeVectorMAdd<Vector2, float> {
    public override void Process() {
      // Multiplication binds before addition, so with (1,2), 3 and (1,1) the result is (3,6) +
      // (1,1) = (4,7).
      outputConnectorResult.Value = (inputConnectorValue1.Value * inputConnectorValue2.Value + inputConnectorValue3.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/MulAdd")]
  public class GraphNodeVector3MAdd : GraphNodeVectorMAdd<Vector3, float> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value * inputConnectorValue2.Value + inputConnectorValue3.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/MulAdd")]
  public class GraphNodeVector4MAdd : GraphNodeVectorMAdd<Vector4, float> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value * inputConnectorValue2.Value + inputConnectorValue3.Value);
    }
  }
}
