/*
 * Random-value nodes that draw from a range between Min and Max inputs using UnityEngine.Random.
 * The generic class registers both bounds after the Result output. Each Process call makes a fresh
 * draw, so evaluating the same node again with the same inputs can give a different value.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathRandom<T> : GraphNodeMath<T>
    {
        protected GraphNodeInputConnector<T> inputConnectorValue1;
        protected GraphNodeInputConnector<T> inputConnectorValue2;

        public GraphNodeMathRandom()
            : base()
        {
            inputConnectorValue1 = AddInputConnector<T>("MIN", "Min", "Minumum Value");
            inputConnectorValue2 = AddInputConnector<T>("MAX", "Max", "Maximum Value");
        }
    }

    [GraphNode("Math/Misc/Random <Float>")]
    public class GraphNodeMathRandomFloat : GraphNodeMathRandom<float>
    {
        public GraphNodeMathRandomFloat()
            : base()
        {
            inputConnectorValue1.DefaultValue = 0.0f;
            inputConnectorValue2.DefaultValue = 1.0f;
        }

        public override void Process()
        {
            // The float overload of Random.Range includes both bounds, so the defaults give any
            // value from 0 to 1.
            outputConnectorResult.Value = Random.Range(inputConnectorValue1.Value, inputConnectorValue2.Value);
        }
    }

    [GraphNode("Math/Misc/Random <Int>")]
    public class GraphNodeMathRandomInt : GraphNodeMathRandom<int>
    {
        public GraphNodeMathRandomInt()
            : base()
        {
            inputConnectorValue1.DefaultValue = 0;
            inputConnectorValue2.DefaultValue = 100;
        }

        public override void Process()
        {
            // The int overload excludes Max, so the defaults 0 and 100 give values from 0 to 99;
            // equal bounds return that value.
            outputConnectorResult.Value = Random.Range(inputConnectorValue1.Value, inputConnectorValue2.Value);
        }
    }

    [GraphNode("Math/Misc/Random <Color>")]
    public class GraphNodeMathRandomColour : GraphNodeMathRandom<Color>
    {
        public GraphNodeMathRandomColour()
            : base()
        {
            inputConnectorValue1.DefaultValue = Color.black;
            inputConnectorValue2.DefaultValue = Color.white;
        }

        public override void Process()
        {
            Color result = new Color();
            Color value1 = inputConnectorValue1.Value;
            Color value2 = inputConnectorValue2.Value;
            // Each channel is drawn separately from its own bounds. With the defaults black
            // (0,0,0,1) and white (1,1,1,1), r, g and b vary over [0, 1] while alpha is always 1.
            result.r = Random.Range(value1.r, value2.r);
            result.g = Random.Range(value1.g, value2.g);
            result.b = Random.Range(value1.b, value2.b);
            result.a = Random.Range(value1.a, value2.a);
            outputConnectorResult.Value = result;
        }
    }
}
