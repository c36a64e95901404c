/*
 * Builds a Vector2 from the X and Y float inputs on each Process and writes it to the inherited
 * output.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNodeAttribute("Make/Vector2")]
    public class GraphNodeMakeVector2 : GraphNodeMake<Vector2>
    {
        protected GraphNodeInputConnector<float> inputConnectorX;
        protected GraphNodeInputConnector<float> inputConnectorY;

        public GraphNodeMakeVector2()
        {
            inputConnectorX = AddInputConnector<float>("X", "X", "x");
            inputConnectorY = AddInputConnector<float>("Y", "Y", "y");
        }

        public override void Process()
        {
            base.Process();

            // Fields start at zero and are then overwritten, so inputs 1 and 2 give (1, 2).
            Vector2 sync = new Vector2();
            sync.x = inputConnectorX.Value;
            sync.y = inputConnectorY.Value;
            outputConnector.Value = sync;
        }

    }
}
