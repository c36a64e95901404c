/*
 * Scale-add nodes that multiply the first two vector inputs component by component and then add
 * the third vector, with all inputs and the result sharing one type for Vector2, Vector3 and
 * Vector4.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorSAdd<T, U> : GraphNodeMathVectorTriInput<T, T, T, T> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/ScaleAdd")]
  public class GraphNodeVector2SAdd : GraphNodeVectorSAdd<Vector2, float> {
    public override void Process() {
      // Unlike the multiply-add nodes, the second input here is a vector: Scale((1,2),(3,4)) =
      // (3,8), and adding (1,1) gives (4,9).
      outputConnectorResult.Value = (Vector2.Scale(inputConnectorValue1.Value, inputConnectorValue2.Value) + inputConnectorValue3.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/ScaleAdd")]
  public class GraphNodeVector3SAdd : GraphNodeVectorSAdd<Vector3, float> {
    public override void Process() {
      outputConnectorResult.Value = (Vector3.Scale(inputConnectorValue1.Value, inputConnectorValue2.Value) + inputConnectorValue3.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/ScaleAdd")]
  public class GraphNodeVector4SAdd : GraphNodeVectorSAdd<Vector4, float> {
    public override void Process() {
      outputConnectorResult.Value = (Vector4.Scale(inputConnectorValue1.Value, inputConnectorValue2.Value) + inputConnectorValue3.Value);
    }
  }
}
