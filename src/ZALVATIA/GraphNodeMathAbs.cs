/*
 * Absolute-value nodes. The generic class only inherits one input and one Result output, and the
 * float and int variants each compute the value in Process.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathAbs<T> : GraphNodeMathSingleInput<T>
    {
        public GraphNodeMathAbs()
            : base()
        {
        }
    }

    [GraphNode("Math/Limit/Abs <Float>")]
    public class GraphNodeMathAbsFloat : GraphNodeMathAbs<float>
    {
        public GraphNodeMathAbsFloat()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = Mathf.Abs(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Limit/Abs <Int>")]
    public class GraphNodeMathAbsInt : GraphNodeMathAbs<int>
    {
        public GraphNodeMathAbsInt()
            : base()
        {
        }

        public override void Process()
        {
            // Uses the int overload of Mathf.Abs, so the result stays an int; for example, -7
            // gives 7.
            outputConnectorResult.Value = Mathf.Abs(inputConnectorValue.Value);
        }
    }
}
