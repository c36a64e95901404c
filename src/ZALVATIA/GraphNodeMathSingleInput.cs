/*
 * Base for one-operand math nodes. After the Result output from GraphNodeMath, it registers input
 * INA of type T for subclasses to read in Process.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathSingleInput<T> : GraphNodeMath<T>
    {
        protected GraphNodeInputConnector<T> inputConnectorValue;

        public GraphNodeMathSingleInput()
            : base()
        {
            inputConnectorValue = AddInputConnector<T>("INA", "Value", "Value");
        }
    }
}
