/*
 * Builds a Unity Color from four float inputs and publishes it on the output connector that
 * GraphNodeMake<Color> supplies. The constructor registers one input per channel in R, G, B, A
 * order, and each Process call reads all four and replaces the output with a new value.
 */
using UnityEngine;

namespace ZALVATIA
{
    [GraphNode("Make/Color")]
    public class GraphNodeMakeColor : GraphNodeMake<Color>
    {
        protected GraphNodeInputConnector<float> inputConnectorR;
        protected GraphNodeInputConnector<float> inputConnectorG;
        protected GraphNodeInputConnector<float> inputConnectorB;
        protected GraphNodeInputConnector<float> inputConnectorA;

        public GraphNodeMakeColor()
            : base()
        {
            inputConnectorR = AddInputConnector<float>("R", "R", "r");
            inputConnectorG = AddInputConnector<float>("G", "G", "g");
            inputConnectorB = AddInputConnector<float>("B", "B", "b");
            inputConnectorA = AddInputConnector<float>("A", "A", "a");
        }

        public override void Process()
        {
            base.Process();

            // Starts from all-zero channels, and every channel is then overwritten. Nothing here
            // clamps the channels, so an R input of 2 stays 2.
            Color value = new Color();
            value.r = inputConnectorR.Value;
            value.g = inputConnectorG.Value;
            value.b = inputConnectorB.Value;
            value.a = inputConnectorA.Value;

            outputConnector.Value = value;
        }
    }
}
