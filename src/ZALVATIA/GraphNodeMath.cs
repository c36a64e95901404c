/*
 * Base for math nodes. It registers one output connector with id OUTA, holding a result of type T,
 * which subclasses assign in Process.
 */
using UnityEngine;

namespace ZALVATIA
{
    public class GraphNodeMath<T> : GraphNode
    {
        protected GraphNodeOutputConnector<T> outputConnectorResult;

        public GraphNodeMath()
        {
            outputConnectorResult = AddOutputConnector<T>("OUTA", "Result", "Result");
        }
    }
}
