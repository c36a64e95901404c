/*
 * Extends the mixed-type two-input base with a third input, INC, of type V, and passes W on as the
 * result type. Inputs end up registered in the order INA, INB, INC.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMathVectorTriInput<T, U, V, W> : GraphNodeMathVectorDualInput<T, U, W>
    {
        protected GraphNodeInputConnector<V> inputConnectorValue3;

        public GraphNodeMathVectorTriInput()
            : base()
        {
            inputConnectorValue3 = AddInputConnector<V>("INC", "Value 3", string.Empty);
        }
    }
}
