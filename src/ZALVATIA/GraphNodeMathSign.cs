/*
 * Sign nodes. On top of the single input and the Result output, the generic class adds two bool
 * outputs, Is Positive and Is Negative. The float and int variants set both flags together with a
 * Result of 1 or -1 in Process.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathSign<T> : GraphNodeMathSingleInput<T>
    {
        protected GraphNodeOutputConnector<bool> outputConnectorIsPositive;
        protected GraphNodeOutputConnector<bool> outputConnectorIsNegative;

        public GraphNodeMathSign()
            : base()
        {
            outputConnectorIsPositive = AddOutputConnector<bool>("POS", "Is Positive");
            outputConnectorIsNegative = AddOutputConnector<bool>("NEG", "Is Negative");
        }
    }

    [GraphNode("Math/Basic/Sign <float>")]
    public class GraphNodeMathSignFloat : GraphNodeMathSign<float>
    {
        public GraphNodeMathSignFloat()
            : base()
        {
        }

        public override void Process()
        {
            // Zero counts as positive: an input of 0 gives Result 1, Is Positive true and Is
            // Negative false, while -0.5 gives -1 with the flags reversed.
            bool isPositive = inputConnectorValue.Value >= 0.0f;
            outputConnectorResult.Value = isPositive ? 1.0f : -1.0f;
            outputConnectorIsPositive.Value = isPositive;
            outputConnectorIsNegative.Value = !isPositive;
        }
    }

    [GraphNode("Math/Basic/Sign <int>")]
    public class GraphNodeMathSignInt : GraphNodeMathSign<int>
    {
        public GraphNodeMathSignInt()
            : base()
        {
        }

        public override void Process()
        {
            bool isPositive = inputConnectorValue.Value >= 0;
            outputConnectorResult.Value = isPositive ? 1 : -1;
            outputConnectorIsPositive.Value = isPositive;
            // The two flags are always opposite, since one is set to the negation of the other.
            outputConnectorIsNegative.Value = !isPositive;
        }
    }
}
