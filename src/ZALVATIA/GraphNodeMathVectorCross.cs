/*
 * Cross-product node for Vector3, in which both inputs and the result share one type and the
 * result is perpendicular to both inputs.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  public class GraphNodeVectorCross<T> : GraphNodeMathVectorDualInput<T, T, T> {
  }

  [GraphNodeAttribute("Math/Vector/Vector3/Cross")]
  public class GraphNodeVector3Cross : GraphNodeVectorCross<Vector3> {
    public override void Process() {
      // Order matters: (1,0,0)×(0,1,0) gives (0,0,1), while swapping the inputs gives (0,0,-1).
      outputConnectorResult.Value = Vector3.Cross(inputConnectorValue1.Value, inputConnectorValue2.Value);
    }
  }
}
