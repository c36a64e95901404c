/*
 * Negation nodes on the single-input base. The float and int variants write the input with its
 * sign flipped to Result on each Process.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathNegate<T> : GraphNodeMathSingleInput<T>
    {
        public GraphNodeMathNegate()
            : base()
        {
        }
    }

    [GraphNode("Math/Basic/Neg <float>")]
    public class GraphNodeMathNegateFloat : GraphNodeMathNegate<float>
    {
        public GraphNodeMathNegateFloat()
            : base()
        {
        }

        public override void Process()
        {
            // Unary minus flips the sign, so 2.5 gives -2.5 and -4 gives 4.
            outputConnectorResult.Value = -inputConnectorValue.Value;
        }
    }

    [GraphNode("Math/Basic/Neg <int>")]
    public class GraphNodeMathNegateInt : GraphNodeMathNegate<int>
    {
        public GraphNodeMathNegateInt()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = -inputConnectorValue.Value;
        }
    }
}
