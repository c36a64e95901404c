/*
 * Sets Result true when exactly one of A and B is true, reading both every time.
 */
namespace ZALVATIA
{
    [GraphNodeAttribute("Logic/XOR")]
    public class GraphNodeLogicXor : GraphNodeLogic
    {
        public GraphNodeLogicXor()
        {
	    
        }

        public override void Process()
        {
            base.Process();

            outputConnectorResult.Value = inputConnectorA.Value ^ inputConnectorB.Value;
        }
    }
}
