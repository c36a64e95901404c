/*
 * Clamp nodes with three inputs of one type, Value, Min and Max, registered after the Result
 * output from GraphNodeMath. The float and int variants pass all three to Mathf.Clamp in Process
 * and write the bounded value to Result.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathClamp<T> : GraphNodeMath<T>
    {
        protected GraphNodeInputConnector<T> inputConnectorValue;
        protected GraphNodeInputConnector<T> inputConnectorMin;
        protected GraphNodeInputConnector<T> inputConnectorMax;

        public GraphNodeMathClamp()
            : base()
        {
            inputConnectorValue = AddInputConnector<T>("VAL", "Value", "Value to clamp");
            inputConnectorMin = AddInputConnector<T>("MIN", "Min", "Minimum allowed value");
            inputConnectorMax = AddInputConnector<T>("MAX", "Max", "Maximum allowed value");
        }
    }

    [GraphNode("Math/Limit/Clamp <float>")]
    public class GraphNodeMathClampFloat : GraphNodeMathClamp<float>
    {
        public GraphNodeMathClampFloat()
            : base()
        {
        }

        public override void Process()
        {
            // Mathf.Clamp bounds the value to [Min, Max]. With Min 0 and Max 5, a Value of 7 gives
            // 5, -2 gives 0, and 3 passes through unchanged.
            outputConnectorResult.Value = Mathf.Clamp(inputConnectorValue.Value, inputConnectorMin.Value, inputConnectorMax.Value);
        }
    }

    [GraphNode("Math/Limit/Clamp <int>")]
    public class GraphNodeMathClampInt : GraphNodeMathClamp<int>
    {
        public GraphNodeMathClampInt()
            : base()
        {
        }

        public override void Process()
        {
            // Uses the int overload, so the result stays integral; Value 12 with Min 1 and Max 10
            // gives 10.
            outputConnectorResult.Value = Mathf.Clamp(inputConnectorValue.Value, inputConnectorMin.Value, inputConnectorMax.Value);
        }
    }
}
