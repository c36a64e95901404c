/*
 * Subtraction nodes on the two-input base. The float and int variants write Value 1 minus Value 2
 * to Result whenever Process runs.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathSub<T> : GraphNodeMathDualInput<T>
    {
        public GraphNodeMathSub()
            : base()
        {
        }
    }

    [GraphNode("Math/Basic/Sub <float>")]
    public class GraphNodeMathSubFloat : GraphNodeMathSub<float>
    {
        public GraphNodeMathSubFloat()
            : base()
        {
        }

        public override void Process()
        {
            // Order matters because Value 1 is the minuend: 5 and 3 give 2, while 3 and 5 give -2.
            outputConnectorResult.Value = inputConnectorValue1.Value - inputConnectorValue2.Value;
        }
    }

    [GraphNode("Math/Basic/Sub <int>")]
    public class GraphNodeMathSubInt : GraphNodeMathSub<int>
    {
        public GraphNodeMathSubInt()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = inputConnectorValue1.Value - inputConnectorValue2.Value;
        }
    }
}
