/*
 * Base for two-input boolean nodes. It creates inputs A and B and a Result output, and each
 * subclass computes Result from them in Process.
 */
namespace ZALVATIA
{
    public class GraphNodeLogic : GraphNode
    {
        protected GraphNodeInputConnector<bool> inputConnectorA;
        protected GraphNodeInputConnector<bool> inputConnectorB;
        protected GraphNodeOutputConnector<bool> outputConnectorResult;

        public GraphNodeLogic()
        {
            inputConnectorA = AddInputConnector<bool>("INA", "A", "A");
            inputConnectorB = AddInputConnector<bool>("INB", "B", "B");
            outputConnectorResult = AddOutputConnector<bool>("R", "Result", "Result", true);
        }
    }
}
