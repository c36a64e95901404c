/*
 * Drives UI transitions. It takes element data from its data provider input, keeps one timed entry
 * per element, and pushes "Update" events to connected ease nodes until every entry is done. Each
 * Execute call runs in a fixed order: it forwards queued events, reads new provider data, steps
 * each pending data packet through its phases, then broadcasts updates and removes finished
 * entries. Entries are created in the Initialise phase. The Active phase makes an entry's time
 * start running. The Complete phase drops the data packet. Initialise must run before Execute,
 * because it creates the lists and the reused update packet.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZALVATIA
{
    [GraphNode("UI/Transition/Control")]
    public class GraphNodeUITransitionController : GraphNode, IGraphNodeExecution, IGraphNodeEventProcessor, IGraphNodeTrackDependencies
    {
        /// <summary>
        /// Pairs an element with its elapsed transition time. Time only grows after UpdateTime has
        /// been set by an Active phase.
        /// </summary>
        protected class TransitionElement
        {
            private UIElement element;
            public UIElement Element { get { return element; } set { element = value; } }

            private float time;
            public float Time { get { return time; } set { time = value; } }

            private bool updateTime;
            public bool UpdateTime { get { return updateTime; } set { updateTime = value; } }

            /// <summary>
            /// Hidden so that code outside this class cannot make an entry without an element.
            /// </summary>
            private TransitionElement() { }

            public TransitionElement(UIElement element)
            {
                this.element = element;
                time = 0;
                updateTime = false;
            }
        }

        protected GraphNodeInputConnector<GraphNodeConnector.ExecutionFlow> inputConnectorExecutionFlow;
        protected GraphNodeInputConnector<GraphNodeConnector.EventFlow> inputConnectorEventFlow;
        protected GraphNodeInputConnector<UIElementData> inputConnectorDataProvider;
        protected GraphNodeOutputConnector<GraphNodeConnector.ExecutionFlow> outputConnectorExecutionFlowComplete;
        protected GraphNodeOutputConnector<GraphNodeConnector.EventFlow> outputConnectorEventFlow;

        /// <summary>
        /// Events other than "Initialise" that ProcessEvent queues. The next Execute call forwards
        /// them in arrival order.
        /// </summary>
        protected List<GraphEventPacket> receivedEvents;

        /// <summary>
        /// Holds one entry per element still in transition. When this list is emptied by removal,
        /// the node completes.
        /// </summary>
        protected List<TransitionElement> transitionElements;
        /// <summary>
        /// Data packets still being stepped. A packet is set to null when it reports the Complete
        /// phase, and the list is compacted after the loop.
        /// </summary>
        protected List<UIElementData> elementDatas;

        /// <summary>
        /// Set only when the last transition entry is removed, and reset only by Initialise.
        /// </summary>
        protected bool complete;

        /// <summary>
        /// A single packet reused for every element. Its EventData is replaced before each
        /// broadcast, so receivers must read it during that broadcast.
        /// </summary>
        protected GraphEventPacket updateEvent;

        /// <summary>
        /// Holds the entry being broadcast during the transition loop. It is cleared afterwards.
        /// </summary>
        protected TransitionElement activeTransitionElement;

        public GraphNodeUITransitionController() : base()
        {
            inputConnectorExecutionFlow = AddInputConnector<GraphNodeConnector.ExecutionFlow>("EXI", "▶", "Execution Flow");
            inputConnectorEventFlow = AddInputConnector<GraphNodeConnector.EventFlow>("EVI", "▶ Event", "Event Flow");
            inputConnectorDataProvider = AddInputConnector<UIElementData>("DAT", "Data Provider", "Data Provider");

            outputConnectorExecutionFlowComplete = AddOutputConnector<GraphNodeConnector.ExecutionFlow>("EXC", "Complete ▶", "Execution path when transition is complete", true);
            outputConnectorEventFlow = AddOutputConnector<GraphNodeConnector.EventFlow>("EVO", "Event ▶", "Event Flow", true);

            // Lets events with any name reach the event input, so ProcessEvent sees everything
            // upstream sends.
            inputConnectorEventFlow.WriteFlag(GraphNodeConnector.ConnectorFlags.AcceptAnyEvent, true);
        }

        public override void Initialise()
        {
            base.Initialise();

            // Objects are created only once. Later Initialise calls reuse them and clear them
            // below.
            if (updateEvent == null)
            {
                updateEvent = new GraphEventPacket("Update", outputConnectorEventFlow);
            }
            if (receivedEvents == null)
            {
                receivedEvents = new List<GraphEventPacket>();
            }
            if (transitionElements == null)
            {
                transitionElements = new List<TransitionElement>();
            }
            if (elementDatas == null)
            {
                elementDatas = new List<UIElementData>();
            }
            receivedEvents.Clear();
            transitionElements.Clear();
            elementDatas.Clear();
            complete = false;
        }

        public bool Execute(float timeStep, out IGraphNodeExecution nextNode)
        {
            //--------------------------------------------------------

            int rec = receivedEvents.Count;
            if (rec > 0)
            {
                for (int i = 0; i < rec; i++)
                {
                    bool broadcast = true;

                    if (broadcast)
                    {
                        // Queued events are rebroadcast unchanged on the event output.
                        outputConnectorEventFlow.RawValue.BroadcastEvent(receivedEvents[i]);
                    }
                }
                // Cleared so that each queued event is forwarded only once.
                receivedEvents.Clear();
            }

            //--------------------------------------------------------
            // Read New Element Data From Provider

            UIElementData readData = inputConnectorDataProvider.Value;
            // The Processed flag stops the same packet from being added again on later frames
            // while the provider output still holds it.
            if (readData != null && !readData.Processed)
            {
                elementDatas.Add(readData);
            }

            //--------------------------------------------------------
            // Process Existing Element Data

            bool removeDatas = false;
            for (int i = 0; i < elementDatas.Count; i++)
            {
                UIElementData elementData = elementDatas[i];
                if (elementData != null)
                {
                    UIElement[] requestedElements;
                    // The packet is given this frame's timeStep and returns a phase together with
                    // the elements it releases. Nothing happens when it releases no elements.
                    UIElementData.PhaseType type = elementData.RequestElements(timeStep, out requestedElements);

                    if (requestedElements != null && requestedElements.Length > 0)
                    {
                        switch (type)
                        {
                            case UIElementData.PhaseType.Initialise:
                            {
                                for (int j = 0; j < requestedElements.Length; j++)
                                {
                                    if (requestedElements[j] != null)
                                    {
                                        // Each element gets a fresh entry and an immediate
                                        // "Initialise" broadcast (init flag true, time 0), so
                                        // eases can apply their start value.
                                        transitionElements.Add(new TransitionElement(requestedElements[j]));

                                        outputConnectorEventFlow.RawValue.BroadcastEvent("Initialise", requestedElements[j], true, 0f);
                                    }
                                }
                            }
                            break;
                            case UIElementData.PhaseType.Active:
                            {
                                for (int j = 0; j < requestedElements.Length; j++)
                                {
                                    // Entries are matched by reference. A missing entry is
                                    // created, so an element that skipped the Initialise phase
                                    // still transitions.
                                    TransitionElement transitionElement = transitionElements.Find(x => object.ReferenceEquals(x.Element, requestedElements[j]));
                                    if (transitionElement == null)
                                    {
                                        transitionElement = new TransitionElement(requestedElements[j]);
                                        transitionElements.Add(transitionElement);
                                    }
                                    if (transitionElement != null)
                                    {
                                        transitionElement.UpdateTime = true;
                                    }
                                }
                            }
                            break;
                            case UIElementData.PhaseType.Complete:
                            {
                                // The slot is set to null instead of being removed, which keeps
                                // the loop index valid. Compaction happens after the loop.
                                elementDatas[i] = null;
                                removeDatas = true;
                            }
                            break;
                        }
                    }
                    // The packet is marked processed after every pass, whatever phase it reported.
                    elementData.Processed = true;
                }
            }

            if (removeDatas)
            {
                // Builds a new list without the null slots, keeping the remaining order.
                elementDatas = elementDatas.Where(x => x != null).ToList();
            }

            //--------------------------------------------------------
            // Process Existing Element Transitions

            // Look at all active transition elements, broadcast update event to all attached easings
            // Remove completed transitions

            for (int i = 0; i < transitionElements.Count; i++)
            {
                activeTransitionElement = transitionElements[i];
                if (activeTransitionElement != null)
                {
                    UIElement curElement = activeTransitionElement.Element;
                    if (curElement != null)
                    {
                        // An entry that is not yet Active keeps time 0 but still receives an
                        // update every frame.
                        if (activeTransitionElement.UpdateTime)
                        {
                            activeTransitionElement.Time += timeStep;
                        }

                        // Broadcast Event
                        updateEvent.EventData = new object[] { activeTransitionElement.Element, false, activeTransitionElement.Time };
                        // Packet layout is [element, false, time]. Eases read index 0 and index 2.
                        // The false flag marks this as an update, not an initialise.
                        outputConnectorEventFlow.RawValue.BroadcastEvent(updateEvent);

                        // Check For Completion
                        bool transitionComplete = true;
                        // An entry is done when every connected target that is a
                        // GraphNodeUIEaseBase reports IsComplete. Other targets are ignored, so
                        // with no eases connected an entry finishes right after its first update.
                        // Example: an ease with lead-in 0, duration 1, no mirror and lead-out 0
                        // completes once this entry's time reaches 1.
                        for (int j = 0; j < outputConnectorEventFlow.Connections.Count; j++)
                        {
                            GraphNodeUIEaseBase ease = outputConnectorEventFlow.Connections[j].TargetNode as GraphNodeUIEaseBase;
                            if (ease != null)
                            {
                                if (!ease.IsComplete)
                                {
                                    transitionComplete = false;
                                }
                            }
                        }

                        if (transitionComplete)
                        {
                            // The index is decremented so that the entry shifted into slot i is
                            // not skipped.
                            transitionElements.RemoveAt(i--);
                            // Completion only happens through removal. If no element ever arrives,
                            // the node keeps running.
                            if (transitionElements.Count == 0)
                            {
                                complete = true;
                            }
                        }
                    }
                }
            }
            activeTransitionElement = null;

            //--------------------------------------------------------
            // Check for graph node exit

            if (complete)
            {
                // Finishing hands control to whatever is wired to the Complete output.
                nextNode = outputConnectorExecutionFlowComplete.GetExecutionTarget();
                return true;
            }
            else
            {
                // Returning false with no next node keeps this node executing on the next step.
                nextNode = null;
                return false;
            }
        }

        public void ProcessEvent(GraphEventPacket eventPacket)
        {
            // "Initialise" events are forwarded at once rather than queued, so eases set their
            // start state before the next Execute.
            if (string.CompareOrdinal(eventPacket.EventName, "Initialise") == 0)
            {
                outputConnectorEventFlow.RawValue.BroadcastEvent(eventPacket.EventName, eventPacket.EventData);
            }
            else
            {
                receivedEvents.Add(eventPacket);
            }
        }
    }
}
