/*
 * Base for one-operand nodes whose result type U may differ from the input type T. It registers
 * input INA after the Result output.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathVectorSingleInput<T, U> : GraphNodeMath<U>
    {
        protected GraphNodeInputConnector<T> inputConnectorValue;

        public GraphNodeMathVectorSingleInput()
            : base()
        {
            inputConnectorValue = AddInputConnector<T>("INA", "Value", "Value");
        }
    }
}
