/*
 * Linear interpolation nodes that blend Start and End by a float T. The generic class registers
 * Start, End and T after the Result output. Each concrete node passes them to the matching Unity
 * Lerp, which clamps T to [0, 1], so the output never goes past either end.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathLerp<T> : GraphNodeMath<T>
    {
        protected GraphNodeInputConnector<T> inputConnectorValueStart;
        protected GraphNodeInputConnector<T> inputConnectorValueEnd;
        protected GraphNodeInputConnector<float> inputConnectorValueT;

        public GraphNodeMathLerp()
            : base()
        {
            inputConnectorValueStart = AddInputConnector<T>("S", "Start", "Start Value");
            inputConnectorValueEnd = AddInputConnector<T>("E", "End", "End Value");
            // T is a float for every value type, because all the Unity Lerp calls below take a
            // float factor.
            inputConnectorValueT = AddInputConnector<float>("T", "T", "Interpolation Value Between Start & End [0..1]");
        }
    }

    [GraphNode("Math/Lerp/Lerp <Float>")]
    public class GraphNodeMathLerpFloat : GraphNodeMathLerp<float>
    {
        public GraphNodeMathLerpFloat()
            : base()
        {
            inputConnectorValueStart.DefaultValue = 0.0f;
            inputConnectorValueEnd.DefaultValue = 1.0f;
        }

        public override void Process()
        {
            // With the defaults Start 0 and End 1, the output equals T within [0, 1]; T 0.25 gives
            // 0.25, and T 1.5 gives 1.
            outputConnectorResult.Value = Mathf.Lerp(inputConnectorValueStart.Value, inputConnectorValueEnd.Value, inputConnectorValueT.Value);
        }
    }

    [GraphNode("Math/Lerp/Lerp <Vector2>")]
    public class GraphNodeMathLerpVector2 : GraphNodeMathLerp<Vector2>
    {
        public GraphNodeMathLerpVector2()
            : base()
        {
        }

        public override void Process()
        {
            // Interpolates each component; Start (0,0), End (4,2) and T 0.5 give (2,1).
            outputConnectorResult.Value = Vector2.Lerp(inputConnectorValueStart.Value, inputConnectorValueEnd.Value, inputConnectorValueT.Value);
        }
    }

    [GraphNode("Math/Lerp/Lerp <Vector3>")]
    public class GraphNodeMathLerpVector3 : GraphNodeMathLerp<Vector3>
    {
        public GraphNodeMathLerpVector3()
            : base()
        {
        }

        public override void Process()
        {
            // T is clamped in the same way, so a T below 0 returns Start exactly.
            outputConnectorResult.Value = Vector3.Lerp(inputConnectorValueStart.Value, inputConnectorValueEnd.Value, inputConnectorValueT.Value);
        }
    }

    [GraphNode("Math/Lerp/Lerp <Vector4>")]
    public class GraphNodeMathLerpVector4 : GraphNodeMathLerp<Vector4>
    {
        public GraphNodeMathLerpVector4()
            : base()
        {
        }

        public override void Process()
        {
            outputConnectorResult.Value = Vector4.Lerp(inputConnectorValueStart.Value, inputConnectorValueEnd.Value, inputConnectorValueT.Value);
        }
    }

    [GraphNode("Math/Lerp/Lerp <Color>")]
    public class GraphNodeMathLerpColor : GraphNodeMathLerp<Color>
    {
        public GraphNodeMathLerpColor()
            : base()
        {
        }

        public override void Process()
        {
            // Blends all four channels, including alpha; black to white at T 0.5 gives mid grey
            // (0.5, 0.5, 0.5, 1).
            outputConnectorResult.Value = Color.Lerp(inputConnectorValueStart.Value, inputConnectorValueEnd.Value, inputConnectorValueT.Value);
        }
    }
}
