/*
 * Sets Result to the negation of A. The inherited B input is collapsed because it is never read.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Logic/NOT")]
    public class GraphNodeLogicNot : GraphNodeLogic
    {
        public GraphNodeLogicNot()
        {
	        inputConnectorB.WriteFlag(ConnectorFlags.CollapseConnector, true);
        }

        public override void Process()
        {
            base.Process();

            outputConnectorResult.Value = !inputConnectorA.Value;
        }
    }
}
