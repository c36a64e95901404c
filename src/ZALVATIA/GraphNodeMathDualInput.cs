/*
 * Base for two-operand math nodes. After GraphNodeMath adds the Result output, it registers inputs
 * INA and INB of type T, which subclasses read as Value 1 and Value 2 in Process.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathDualInput<T> : GraphNodeMath<T>
    {
        protected GraphNodeInputConnector<T> inputConnectorValue1;
        protected GraphNodeInputConnector<T> inputConnectorValue2;

        public GraphNodeMathDualInput()
            : base()
        {
            inputConnectorValue1 = AddInputConnector<T>("INA", "Value 1", "Value");
            inputConnectorValue2 = AddInputConnector<T>("INB", "Value 2", "Value");
        }
    }
}
