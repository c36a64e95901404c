/*
 * Maximum nodes on the two-input base. The float and int variants each write the larger of Value 1
 * and Value 2 to Result on every Process.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathMax<T> : GraphNodeMathDualInput<T>
    {
        public GraphNodeMathMax()
            : base()
        {
        }
    }

    [GraphNode("Math/Limit/Max <float>")]
    public class GraphNodeMathMaxFloat : GraphNodeMathMax<float>
    {
        public GraphNodeMathMaxFloat()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = Mathf.Max(inputConnectorValue1.Value, inputConnectorValue2.Value);
        }
    }

    [GraphNode("Math/Limit/Max <int>")]
    public class GraphNodeMathMaxInt : GraphNodeMathMax<int>
    {
        public GraphNodeMathMaxInt()
            : base()
        {
        }

        public override void Process()
        {
            // The int overload of Mathf.Max keeps the result integral; -3 and -8 give -3.
            outputConnectorResult.Value = Mathf.Max(inputConnectorValue1.Value, inputConnectorValue2.Value);
        }
    }
}
