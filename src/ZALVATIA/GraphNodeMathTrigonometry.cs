/*
 * Single-purpose float nodes for trigonometry, square root, rounding and angle conversion. Most
 * reuse the single- or two-input math bases and write the result of one Mathf call to Result. The
 * degree and radian converters derive from GraphNode directly and declare their own input and
 * output connectors. Every trigonometric call here works in radians.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNode("Math/Trigonometry/Sin")]
    public class GraphNodeMathSin : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathSin()
            : base()
        {
        }

        public override void Process()
        {
            // The input is in radians, so 90 degrees must be supplied as about 1.5708 to give 1.
            outputConnectorResult.Value = Mathf.Sin(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Trigonometry/Cos")]
    public class GraphNodeMathCos : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathCos()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = Mathf.Cos(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Trigonometry/Tan")]
    public class GraphNodeMathTan : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathTan()
            : base()
        {
        }

        public override void Process()
        {
            // The tangent grows without bound near odd multiples of pi/2, so inputs close to those
            // values give very large results.
            outputConnectorResult.Value = Mathf.Tan(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Trigonometry/Asin")]
    public class GraphNodeMathAsin : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathAsin()
            : base()
        {
        }

        public override void Process()
        {
            // The result is in radians within [-pi/2, pi/2]; inputs outside [-1, 1] give NaN.
            outputConnectorResult.Value = Mathf.Asin(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Trigonometry/Acos")]
    public class GraphNodeMathAcos : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathAcos()
            : base()
        {
        }

        public override void Process()
        {
            // The result is in radians within [0, pi]; inputs outside [-1, 1] give NaN.
            outputConnectorResult.Value = Mathf.Acos(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Trigonometry/Atan")]
    public class GraphNodeMathAtan : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathAtan()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = Mathf.Atan(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Trigonometry/Atan2")]
    public class GraphNodeMathAtan2 : GraphNodeMathDualInput<float>
    {
        public GraphNodeMathAtan2()
            : base()
        {
        }

        public override void Process()
        {
            // Value 1 is y and Value 2 is x, so the result is the angle of point (x, y) in
            // radians, within [-pi, pi]. For example, Value 1 set to 1 and Value 2 set to 0 give
            // about 1.5708.
            outputConnectorResult.Value = Mathf.Atan2(inputConnectorValue1.Value, inputConnectorValue2.Value);
        }
    }

    [GraphNode("Math/Basic/Sqrt")]
    public class GraphNodeMathSqrt : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathSqrt()
            : base()
        {
        }

        public override void Process()
        {
            // Negative inputs give NaN; 9 gives 3.
            outputConnectorResult.Value = Mathf.Sqrt(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Misc/DegToRad")]
    public class GraphNodeMathDegToRad : GraphNode
    {
        /// <summary>
        /// Own connectors with ids D and R, instead of the INA and OUTA ids used by the math bases.
        /// </summary>
        protected GraphNodeInputConnector<float> inputConnectorDegrees;
        protected GraphNodeOutputConnector<float> outputConnectorRadians;

        public GraphNodeMathDegToRad()
            : base()
        {
            inputConnectorDegrees = AddInputConnector<float>("D", "Degrees", "Angle in degrees");
            outputConnectorRadians = AddOutputConnector<float>("R", "Radians", "Angle in radians");
        }

        public override void Process()
        {
            // Multiplies by pi/180, so 180 degrees gives about 3.14159.
            outputConnectorRadians.Value = inputConnectorDegrees.Value * Mathf.Deg2Rad;
        }
    }

    [GraphNode("Math/Misc/RadToDeg")]
    public class GraphNodeMathRadToDeg : GraphNode
    {
        protected GraphNodeInputConnector<float> inputConnectorRadians;
        protected GraphNodeOutputConnector<float> outputConnectorDegrees;

        public GraphNodeMathRadToDeg()
            : base()
        {
            inputConnectorRadians = AddInputConnector<float>("R", "Radians", "Angle in radians");
            outputConnectorDegrees = AddOutputConnector<float>("D", "Degrees", "Angle in degrees");
        }

        public override void Process()
        {
            // Multiplies by 180/pi, so pi radians gives about 180.
            outputConnectorDegrees.Value = inputConnectorRadians.Value * Mathf.Rad2Deg;
        }
    }

    [GraphNode("Math/Limit/Ceil")]
    public class GraphNodeMathCeil : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathCeil()
            : base()
        {
        }

        public override void Process()
        {
            // Rounds toward positive infinity but keeps a float; -1.5 gives -1, and 1.2 gives 2.
            outputConnectorResult.Value = Mathf.Ceil(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Limit/Floor")]
    public class GraphNodeMathFloor : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathFloor()
            : base()
        {
        }

        public override void Process()
        {
            // Rounds toward negative infinity; -1.5 gives -2, and 1.8 gives 1.
            outputConnectorResult.Value = Mathf.Floor(inputConnectorValue.Value);
        }
    }

    [GraphNode("Math/Limit/Round")]
    public class GraphNodeMathRound : GraphNodeMathSingleInput<float>
    {
        public GraphNodeMathRound()
            : base()
        {
        }

        public override void Process()
        {
            // Halfway values go to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
            outputConnectorResult.Value = Mathf.Round(inputConnectorValue.Value);
        }
    }
}
