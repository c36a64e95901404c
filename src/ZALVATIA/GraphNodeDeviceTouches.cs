/*
 * Exposes the device's touch input as a graph node with two outputs, the array of active touches
 * and their count. Both wrappers ignore the value handed to them and read Unity's Input class each
 * time they are evaluated, so the node has no state of its own.
 */
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Graph Node Device Touches
    /// </summary>
    [GraphNode ("Device/Touches")]
    public class GraphNodeDeviceTouches : GraphNodeGetComplex<Touch[]>
    {
        public GraphNodeDeviceTouches() : base()
        {
            inputConnectorMode.SetDefaultValue (GraphNodeWrapper<Transform>.Mode.Get);

            AddOutput<Touch[]> ("TOU", "Touches", "Array of Touches",
                new GraphNodeOutputConnectorWrapper<Touch[], Touch[]>.WrapperGet ((value) => { return Input.touches; }));
            AddOutput<int> ("TCO", "Touch Count", "Number of Active Touches",
                new GraphNodeOutputConnectorWrapper<Touch[], int>.WrapperGet ((value) => { return Input.touchCount; }));
        }

        public override void Setup()
        {
            // The instance input is collapsed and hidden on every Setup, so it is never shown for
            // editing; it is left in the Get mode set by the constructor.
            base.Setup ();

            // Always Collapse
            inputConnectorInstance.WriteFlag (GraphNodeConnector.ConnectorFlags.CollapseConnector
                | GraphNodeConnector.ConnectorFlags.HideInInspector, true);
        }
    }
}
