/*
 * Assembles a Quaternion from four float inputs and writes it to the output connector inherited
 * from GraphNodeMake<Quaternion>. Each Process call reads X, Y, Z and W in turn and replaces the
 * output.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNode("Make/Quaternion")]
    public class GraphNodeMakeQuaternion : GraphNodeMake<Quaternion>
    {
        protected GraphNodeInputConnector<float> inputConnectorX;
        protected GraphNodeInputConnector<float> inputConnectorY;
        protected GraphNodeInputConnector<float> inputConnectorZ;
        protected GraphNodeInputConnector<float> inputConnectorW;

        public GraphNodeMakeQuaternion()
            : base()
        {
            inputConnectorX = AddInputConnector<float>("X", "X", "x");
            inputConnectorY = AddInputConnector<float>("Y", "Y", "y");
            inputConnectorZ = AddInputConnector<float>("Z", "Z", "z");
            inputConnectorW = AddInputConnector<float>("W", "W", "w");
        }

        public override void Process()
        {
            base.Process();

            // Components are copied as given, with no normalization. Inputs of all zero therefore
            // give (0,0,0,0), not the identity rotation (0,0,0,1).
            Quaternion value = new Quaternion();
            value.x = inputConnectorX.Value;
            value.y = inputConnectorY.Value;
            value.z = inputConnectorZ.Value;
            value.w = inputConnectorW.Value;

            outputConnector.Value = value;
        }
    }
}
