/*
 * Sets Result to A OR B on each Process, and B is not read when A is true.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Logic/OR")]
    public class GraphNodeLogicOr : GraphNodeLogic
    {
        public GraphNodeLogicOr()
        {
	    
        }

        public override void Process()
        {
            base.Process();
            outputConnectorResult.Value = inputConnectorA.Value || inputConnectorB.Value;
        }

    }
}
