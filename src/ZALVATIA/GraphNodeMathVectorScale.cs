/*
 * Component-wise product nodes in which two vectors of the same type are multiplied component by
 * component into a vector of that type.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorScale<T> : GraphNodeMathVectorDualInput<T, T, T> {
  }

  [GraphNodeAttribute("Math/Vector/Vector2/Scale")]
  public class GraphNodeVector2Scale : GraphNodeVectorScale<Vector2> {
    public override void Process() {
      // Each axis is scaled independently, so Scale((2,3),(4,0.5)) gives (8,1.5). A zero in either
      // input zeroes that component.
      outputConnectorResult.Value = Vector2.Scale(inputConnectorValue1.Value, inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector3/Scale")]
  public class GraphNodeVector3Scale : GraphNodeVectorScale<Vector3> {
    public override void Process() {
      outputConnectorResult.Value = Vector3.Scale(inputConnectorValue1.Value, inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/Scale")]
  public class GraphNodeVector4Scale : GraphNodeVectorScale<Vector4> {
    public override void Process() {
      // The w component is scaled as well.
      outputConnectorResult.Value = Vector4.Scale(inputConnectorValue1.Value, inputConnectorValue2.Value);
    }
  }
}
