/*
 * Multiplication nodes on the two-input base. The float and int variants write the product of
 * Value 1 and Value 2 to Result each time Process runs.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathMul<T> : GraphNodeMathDualInput<T>
    {
        public GraphNodeMathMul()
            : base()
        {
        }
    }

    [GraphNode("Math/Basic/Mul <float>")]
    public class GraphNodeMathMulFloat : GraphNodeMathMul<float>
    {
        public GraphNodeMathMulFloat()
            : base()
        {
        }

        public override void Process()
        {
            // Operand order does not affect the result; 1.5 and -2 give -3.
            outputConnectorResult.Value = inputConnectorValue1.Value * inputConnectorValue2.Value;
        }
    }

    [GraphNode("Math/Basic/Mul <int>")]
    public class GraphNodeMathMulInt : GraphNodeMathMul<int>
    {
        public GraphNodeMathMulInt()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = inputConnectorValue1.Value * inputConnectorValue2.Value;
        }
    }
}
