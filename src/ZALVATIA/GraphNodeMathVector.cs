/*
 * Vector3 and Vector4 addition nodes, in which each Process sums its two inputs component by
 * component into a result of the same vector type.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace ZALVATIA {
  [GraphNodeAttribute("Math/Vector/Vector3/Add")]
  public class GraphNodeVector3Add : GraphNodeVectorAdd<Vector3, Vector3> {
    public override void Process() {
      // Example: (1,2,3) + (4,5,6) writes (5,7,9) to the result.
      outputConnectorResult.Value = (inputConnectorValue1.Value + inputConnectorValue2.Value);
    }
  }

  [GraphNodeAttribute("Math/Vector/Vector4/Add")]
  public class GraphNodeVector4Add : GraphNodeVectorAdd<Vector4, Vector4> {
    public override void Process() {
      outputConnectorResult.Value = (inputConnectorValue1.Value + inputConnectorValue2.Value);
    }
  }
}
