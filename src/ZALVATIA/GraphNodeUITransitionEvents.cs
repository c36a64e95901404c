/*
 * Execution nodes that wait for incoming transition events, broadcast the selected output event
 * once, and then let execution continue. The Any variant fires on the first non-null event. The
 * All variant fires when the number of distinct received packets reaches the number of bound
 * event-flow inputs. Execute returns true every time and gives a next node only after the complete
 * flag is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
    public abstract class GraphNodeUIEvent : GraphNode, IGraphNodeExecution, IGraphNodeTrackDependencies
    {
        protected GraphNodeInputConnector<GraphNodeConnector.ExecutionFlow> inputConnectorExecutionFlow;
        protected GraphNodeInputConnector<UITransitionEvent> inputConnectorOutputEvent;
        protected List<GraphNodeInputConnector<GraphNodeConnector.EventFlow>> inputConnectorsEventFlow;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlow;
        protected GraphNodeOutputConnector<GraphNodeConnector.EventFlow> outputConnectorEventFlow;

        protected bool complete;

        public GraphNodeUIEvent() : base()
        {
            inputConnectorExecutionFlow = AddInputConnector<GraphNodeConnector.ExecutionFlow>("EXI", "▶", "Execution Flow");
            inputConnectorOutputEvent = AddInputConnector<UITransitionEvent>("OEV", "Output Event", "Output Event");

            inputConnectorsEventFlow = new List<GraphNodeInputConnector<GraphNodeConnector.EventFlow>>(16);
            // The first name of UITransitionEvent is skipped; every other name gets its own event
            // input labelled with that name.
            bool first = true;
            foreach (string eventName in System.Enum.GetNames(typeof(UITransitionEvent)))
            {
                if (!first)
                {
                    inputConnectorsEventFlow.Add(AddInputConnector<GraphNodeConnector.EventFlow>(eventName, "▶ " + eventName, string.Empty));
                }
                first = false;
            }

            outputConnectorExecutionFlow = AddOutputConnector<GraphNodeConnector.ExecutionFlow>("EXE", "▶", "Execution Flow", true);
            outputConnectorEventFlow = AddOutputConnector<GraphNodeConnector.EventFlow>("EVO", "Event ▶", "Event Flow", true);
        }

        public override void Initialise()
        {
            base.Initialise();

            complete = false;
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            if (complete)
            {
                nextNode = outputConnectorExecutionFlow.GetExecutionTarget();
                return true;
            }
            else
            {
                // While waiting, the node returns true with no next node, so nothing further runs
                // along this path.
                nextNode = null;
                return true;
            }
        }
    }

    [GraphNode("UI/Transition/Event/Any")]
    public class GraphNodeUIEventAny : GraphNodeUIEvent, IGraphNodeEventProcessor
    {
        public GraphNodeUIEventAny() : base()
        {
        }

        public void ProcessEvent(GraphEventPacket eventPacket)
        {
            if (!complete && eventPacket != null)
            {
                // Only the first non-null packet triggers the broadcast. Later events are ignored
                // until Initialise clears the complete flag.
                outputConnectorEventFlow.RawValue.BroadcastEvent(inputConnectorOutputEvent.Value);
                complete = true;
            }
        }
    }

    [GraphNode("UI/Transition/Event/All")]
    public class GraphNodeUIEventAll : GraphNodeUIEvent, IGraphNodeEventProcessor
    {
        protected List<GraphEventPacket> receivedEvents;
        protected int boundInputs;

        public GraphNodeUIEventAll() : base()
        {
            if (receivedEvents == null)
            {
                receivedEvents = new List<GraphEventPacket>();
            }
        }

        public override void Initialise()
        {
            base.Initialise();

            if (receivedEvents != null)
            {
                receivedEvents.Clear();
            }

            // Counts every bound event-flow input across all input connectors. This count is the
            // target for the number of received packets.
            boundInputs = 0;
            for (int i = 0; i < inputConnectors.Count; i++)
            {
                if (inputConnectors[i].IsBound() && inputConnectors[i].IsEventFlow())
                {
                    boundInputs++;
                }
            }
        }

        public void ProcessEvent(GraphEventPacket eventPacket)
        {
            if (!complete && eventPacket != null)
            {
                if (receivedEvents != null)
                {
                    // AddUnique stops a repeated packet from being counted twice. Which input a
                    // packet arrived on is not checked.
                    receivedEvents.AddUnique<GraphEventPacket>(eventPacket);
                }

                // Example: with three bound event inputs, the output fires on the third distinct
                // packet and is never sent again.
                if (receivedEvents.Count == boundInputs)
                {
                    outputConnectorEventFlow.RawValue.BroadcastEvent(inputConnectorOutputEvent.Value);
                    complete = true;
                }
            }
        }
    }
}
