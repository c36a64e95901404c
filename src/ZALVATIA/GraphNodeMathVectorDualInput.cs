/*
 * Base for two-operand nodes whose types may differ. The first input, INA, has type T, the second,
 * INB, has type U, and the Result output from GraphNodeMath has type V.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathVectorDualInput<T, U, V> : GraphNodeMath<V>
    {
        protected GraphNodeInputConnector<T> inputConnectorValue1;
        protected GraphNodeInputConnector<U> inputConnectorValue2;

        public GraphNodeMathVectorDualInput()
            : base()
        {
            inputConnectorValue1 = AddInputConnector<T>("INA", "Value 1", string.Empty);
            inputConnectorValue2 = AddInputConnector<U>("INB", "Value 2", string.Empty);
        }
    }
}
