/*
 * Addition nodes built on the two-input base. The generic class adds nothing, and the float and
 * int variants sum Value 1 and Value 2 into Result whenever Process runs.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathAdd<T> : GraphNodeMathDualInput<T>
    {
        public GraphNodeMathAdd()
            : base()
        {
        }
    }

    [GraphNode("Math/Basic/Add <float>")]
    public class GraphNodeMathAddFloat : GraphNodeMathAdd<float>
    {
        public GraphNodeMathAddFloat()
            : base()
        {
        }

        public override void Process()
        {
            // Operand order does not matter here; 1.5 and 2.25 give 3.75.
            outputConnectorResult.Value = inputConnectorValue1.Value + inputConnectorValue2.Value;
        }
    }

    [GraphNode("Math/Basic/Add <int>")]
    public class GraphNodeMathAddInt : GraphNodeMathAdd<int>
    {
        public GraphNodeMathAddInt()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = inputConnectorValue1.Value + inputConnectorValue2.Value;
        }
    }
}
