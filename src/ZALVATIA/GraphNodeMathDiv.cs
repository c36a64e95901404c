/*
 * Division nodes that divide Value 1 by Value 2. The float variant divides directly, and the int
 * variant checks the divisor before dividing.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathDiv<T> : GraphNodeMathDualInput<T>
    {
        public GraphNodeMathDiv()
            : base()
        {
        }
    }

    [GraphNode("Math/Basic/Div <float>")]
    public class GraphNodeMathDivFloat : GraphNodeMathDiv<float>
    {
        public GraphNodeMathDivFloat()
            : base()
        {
        }

        public override void Process()
        {
            // A zero divisor is not checked here; float division then yields infinity or NaN
            // rather than throwing.
            outputConnectorResult.Value = inputConnectorValue1.Value / inputConnectorValue2.Value;
        }
    }

    [GraphNode("Math/Basic/Div <int>")]
    public class GraphNodeMathDivInt : GraphNodeMathDiv<int>
    {
        public GraphNodeMathDivInt()
            : base()
        {
        }

        public override void Process()
        {
            int divisor = inputConnectorValue2.Value;
            // Integer division truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3. A
            // divisor of 0 yields 0 instead of throwing DivideByZeroException.
            outputConnectorResult.Value = divisor != 0 ? inputConnectorValue1.Value / divisor : 0;
        }
    }
}
