/*
 * Vector addition on the mixed-type two-input base, using T for both inputs and for the result.
 * The Vector2 node adds component-wise, so (1,2) plus (3,4) gives (4,6).
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeVectorAdd<T, U> : GraphNodeMathVectorDualInput<T, T, T>
    {
        public GraphNodeVectorAdd() : base()
        {
        }
    }

    [GraphNode("Math/Vector/Vector2/Add")]
    public class GraphNodeVector2Add : GraphNodeVectorAdd<Vector2, Vector2>
    {
        public GraphNodeVector2Add() : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = inputConnectorValue1.Value + inputConnectorValue2.Value;
        }
    }
}
