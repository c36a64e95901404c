/*
 * Minimum nodes on the two-input base. The float and int variants each write the smaller of Value
 * 1 and Value 2 to Result on every Process.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathMin<T> : GraphNodeMathDualInput<T>
    {
        public GraphNodeMathMin()
            : base()
        {
        }
    }

    [GraphNode("Math/Limit/Min <float>")]
    public class GraphNodeMathMinFloat : GraphNodeMathMin<float>
    {
        public GraphNodeMathMinFloat()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = Mathf.Min(inputConnectorValue1.Value, inputConnectorValue2.Value);
        }
    }

    [GraphNode("Math/Limit/Min <int>")]
    public class GraphNodeMathMinInt : GraphNodeMathMin<int>
    {
        public GraphNodeMathMinInt()
            : base()
        {
        }

        public override void Process()
        {
            // The int overload of Mathf.Min keeps the result integral; -3 and -8 give -8.
            outputConnectorResult.Value = Mathf.Min(inputConnectorValue1.Value, inputConnectorValue2.Value);
        }
    }
}
