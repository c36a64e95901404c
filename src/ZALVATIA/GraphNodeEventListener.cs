/*
 * Two listener nodes built on GraphNodeEvent's latch. One registers an EventManager listener for a
 * named broadcast during Initialise. It can optionally accept only events whose sender is this
 * graph's own controller. The other receives event packets through ProcessEvent and latches when a
 * packet's name matches its Event input.
 */
using UnityEngine;

namespace ZALVATIA
{
    /// <summary>
    /// Graph Node Event Listener
    /// </summary>
    [GraphNode ("Event/Listener <Broadcast>")]
    public class GraphNodeEventListener : GraphNodeEvent
    {
        protected GraphNodeInputConnector<string> inputConnectorEvent;
        protected GraphNodeInputConnector<bool> inputConnectorLocal;

        public GraphNodeEventListener() : base ()
        {
            inputConnectorEvent = AddInputConnector<string> ("EV", "Event", "Event to listen for");
            inputConnectorLocal = AddInputConnector<bool> ("LO", "Local", "Listen only for events from this graph");

            inputConnectorEvent.WriteFlag (GraphNodeConnector.ConnectorFlags.ShowValueInsteadOfName, true);
        }

        public override void Initialise()
        {
            base.Initialise ();

            // The delegate reads the Local input each time an event arrives, not when it is
            // registered, so its current value decides the filtering.
            EventSet.EventDelegate eventDelegate =  (obj, args) =>
            {
                if (inputConnectorLocal.Value)
                {
                    // Reference equality against this graph's controller matches the sender that
                    // the Broadcast node passes, so only events raised by this graph get through.
                    if (object.ReferenceEquals (obj, graph.Controller))
                    {
                        eventReceived = true;
                    }
                }
                else
                {
                    eventReceived = true;
                }
            };

            string evt = inputConnectorEvent.Value;

            // With a null or empty name no listener is added, and this node never fires.
            if (evt != null && evt.Length > 0)
            {
                EventManager.AddListener (evt, eventDelegate);
            }
        }
    }

    /// <summary>
    /// Graph Node Event Flow Listener
    /// </summary>
    [GraphNode ("Event/Listener <EventFlow>")]
    public class GraphNodeEventEventFlow : GraphNodeEvent, IGraphNodeEventProcessor
    {
        protected GraphNodeInputConnector<GraphNodeConnector.EventFlow> inputConnectorEventFlow;
        protected GraphNodeInputConnector<string> inputConnectorEvent;

        public GraphNodeEventEventFlow() : base ()
        {
            inputConnectorEventFlow = AddInputConnector<GraphNodeConnector.EventFlow> ("EVF", "▶ Event", "Event Flow");
            inputConnectorEvent = AddInputConnector<string> ("EV", "Event", "Event to listen for");
        }

        public void ProcessEvent (GraphEventPacket eventPacket)
        {
            // A null packet is ignored. The name match is ordinal, so it is exact and
            // case-sensitive.
            if (eventPacket != null && string.CompareOrdinal (eventPacket.EventName, inputConnectorEvent.Value) == 0)
            {
                eventReceived = true;
            }
        }
    }
}
