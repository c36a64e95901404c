/*
 * Builds a Vector3 from the X, Y and Z float inputs on each Process. The result goes to the
 * inherited output, labelled with the friendly name of Vector3.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNodeAttribute("Make/Vector3")]
    public class GraphNodeMakeVector3 : GraphNodeMake<Vector3>
    {
        protected GraphNodeInputConnector<float> inputConnectorX;
        protected GraphNodeInputConnector<float> inputConnectorY;
        protected GraphNodeInputConnector<float> inputConnectorZ;

        public GraphNodeMakeVector3()
        {
            inputConnectorX = AddInputConnector<float>("X", "X", "x");
            inputConnectorY = AddInputConnector<float>("Y", "Y", "y");
            inputConnectorZ = AddInputConnector<float>("Z", "Z", "z");
        }

        public override void Process()
        {
            base.Process();

            // Each component is set from its own input, so X 1, Y 2 and Z 3 give (1, 2, 3). No
            // state is kept between runs.
            Vector3 sync = new Vector3();
            sync.x = inputConnectorX.Value;
            sync.y = inputConnectorY.Value;
            sync.z = inputConnectorZ.Value;
            outputConnector.Value = sync;
        }

    }
}
