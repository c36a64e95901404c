/*
 * Combines four float inputs into a Vector4 on the output connector from GraphNodeMake<Vector4>.
 * Construction registers the X, Y, Z and W inputs in that order, and Process reads them, builds
 * the vector and replaces the output value.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNode("Make/Vector4")]
    public class GraphNodeMakeVector4 : GraphNodeMake<Vector4>
    {
        protected GraphNodeInputConnector<float> inputConnectorX;
        protected GraphNodeInputConnector<float> inputConnectorY;
        protected GraphNodeInputConnector<float> inputConnectorZ;
        protected GraphNodeInputConnector<float> inputConnectorW;

        public GraphNodeMakeVector4()
            : base()
        {
            inputConnectorX = AddInputConnector<float>("X", "X", "x");
            inputConnectorY = AddInputConnector<float>("Y", "Y", "y");
            inputConnectorZ = AddInputConnector<float>("Z", "Z", "z");
            inputConnectorW = AddInputConnector<float>("W", "W", "w");
        }

        public override void Process()
        {
            // The base step runs before the vector is assembled, so the assignment at the end is
            // the last write to the output in this call.
            base.Process();

            Vector4 value = new Vector4();
            value.x = inputConnectorX.Value;
            value.y = inputConnectorY.Value;
            value.z = inputConnectorZ.Value;
            value.w = inputConnectorW.Value;

            outputConnector.Value = value;
        }
    }
}
