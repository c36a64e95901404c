/*
 * Sets Result to A AND B on each Process, and B is not read when A is false.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Logic/AND")]
    public class GraphNodeLogicAnd : GraphNodeLogic
    {
        public GraphNodeLogicAnd()
        {
	    
        }

        public override void Process()
        {
            base.Process();

            outputConnectorResult.Value = inputConnectorA.Value && inputConnectorB.Value;
        }
    }
}
