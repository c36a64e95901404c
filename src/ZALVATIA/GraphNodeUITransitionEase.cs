/*
 * Ease nodes react to "Update" and "Initialise" events from the transition controller. They
 * compute a value of type T and apply it to the element named in the event. The base class holds
 * the timing inputs and IsComplete, which the controller polls to decide when an element's
 * transition has ended. The generic class adds start and end inputs and a variable number of
 * ease-event inputs. It fires those named events as time passes each event's point in the
 * timeline. Subclasses supply Calculate and Apply and can read currentTime and easeValue.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA
{
    public abstract class GraphNodeUIEaseBase : GraphNode
    {
        /// <summary>
        /// easeValue's type follows the Ease Type default value. currentTime is the last event time
        /// received, clamped to the total in ProcessEvent.
        /// </summary>
        protected EaseValue easeValue;
        protected float currentTime;

        protected GraphNodeInputConnector<GraphNodeConnector.EventFlow> inputConnectorEventFlow;
        protected GraphNodeInputConnector<EasingFunctions.EaseType> inputConnectorEaseType;
        protected GraphNodeInputConnector<float> inputConnectorLeadIn;
        protected GraphNodeInputConnector<float> inputConnectorDuration;
        protected GraphNodeInputConnector<float> inputConnectorLeadOut;
        protected GraphNodeInputConnector<bool> inputConnectorMirror;
        protected GraphNodeInputConnector<int> inputConnectorEventCount;
        protected List<GraphNodeInputConnector<GraphNodeConnector.EaseEvent>> inputConnectorEaseEvents;

        protected GraphNodeOutputConnector<GraphNodeConnector.EventFlow> outputConnectorEventFlow;

        public GraphNodeUIEaseBase() : base()
        {
            easeValue = new EaseValue();
            currentTime = 0;

            inputConnectorEventFlow = AddInputConnector<GraphNodeConnector.EventFlow>("EVI", "▶ Event", "Event");
            inputConnectorEaseType = AddInputConnector<EasingFunctions.EaseType>("ET", "Ease Type", "Ease Type");
            inputConnectorLeadIn = AddInputConnector<float>("LI", "Lead In", "Hold ease start value for specified time");
            inputConnectorDuration = AddInputConnector<float>("D", "Duration", "Duration of ease");
            inputConnectorLeadOut = AddInputConnector<float>("LO", "Lead Out", "Hold ease end value for specified time");
            inputConnectorMirror = AddInputConnector<bool>("M", "Mirror", string.Empty);

            inputConnectorEventFlow.WriteFlag(GraphNodeConnector.ConnectorFlags.AcceptAnyEvent, true);
            // Changes to the Ease Type default value are passed into easeValue, so the curve
            // follows the editor setting.
            inputConnectorEaseType.DefaultValueChangedHandler((x, y) => OnEaseTypeChanged(x, y));

            outputConnectorEventFlow = AddOutputConnector<GraphNodeConnector.EventFlow>("EVO", "Event ▶", "Event", true);
        }

        private void OnEaseTypeChanged(EasingFunctions.EaseType oldValue, EasingFunctions.EaseType newValue)
        {
            this.easeValue.SetType(newValue);
        }

        /// <summary>
        /// Total time is lead-in + duration × (2 if mirrored, else 1) + lead-out. Example: lead-in
        /// 0.2, duration 1, mirror on, lead-out 0.3 gives 2.5, so the node is complete once
        /// currentTime reaches 2.5.
        /// </summary>
        public bool IsComplete
        {
            get
            {
                float leadIn = inputConnectorLeadIn.Value;
                float duration = inputConnectorDuration.Value;
                bool mirror = inputConnectorMirror.Value;
                float leadOut = inputConnectorLeadOut.Value;

                float totalTime = leadIn + (duration * (mirror ? 2f : 1f)) + leadOut;

                return (currentTime >= totalTime);
            }
        }
    }

    public abstract class GraphNodeUIEase<T> : GraphNodeUIEaseBase, IGraphNodeEventProcessor
    {
        protected GraphNodeInputConnector<T> inputConnectorStart;
        protected GraphNodeInputConnector<T> inputConnectorEnd;

        public abstract T Calculate();

        public abstract void Apply(UIElement element, T value);

        public GraphNodeUIEase() : base()
        {
            inputConnectorStart = AddInputConnector<T>("S", "Start Value", "Start value (at T=0)");
            inputConnectorEnd = AddInputConnector<T>("E", "End Value", "End value (at T=Duration)");

            inputConnectorEventCount = AddInputConnector<int>("EVC", "Events", string.Empty);
            // On the first redirected default value, the handler unhooks itself, stores the value
            // as the real default, and calls Setup to build that many ease-event inputs.
            inputConnectorEventCount.RedirectDefaultValueHandler(x =>
            {
                inputConnectorEventCount.RedirectDefaultValueHandler(null, null);
                inputConnectorEventCount.SetDefaultValue(x);

                Setup();
            }, null);
        }

        public override void Setup()
        {
            base.Setup();

            // Current event values are saved before their connectors are removed, so they can be
            // carried over by index.
            List<GraphNodeConnector.EaseEvent> eventArray = new List<GraphNodeConnector.EaseEvent>();
            if (inputConnectorEaseEvents != null)
            {
                for (int i = 0; i < inputConnectorEaseEvents.Count; i++)
                {
                    eventArray.Add(inputConnectorEaseEvents[i].Value);
                }
            }

            // Every input carrying EaseEvent values is removed before the set is rebuilt.
            InputConnectors.RemoveAll(x => x.GenericType == typeof(GraphNodeConnector.EaseEvent));
            if (inputConnectorEaseEvents == null)
            {
                inputConnectorEaseEvents = new List<GraphNodeInputConnector<GraphNodeConnector.EaseEvent>>();
            }
            inputConnectorEaseEvents.Clear();

            // The count comes from the Events default value, and the inputs are named EV1, EV2,
            // and so on. Example: going from 3 to 2 keeps the first two values and drops the
            // third; new slots get a fresh EaseEvent.
            for (int i = 0; i < inputConnectorEventCount.DefaultValue; i++)
            {
                GraphNodeInputConnector<GraphNodeConnector.EaseEvent> easeEventConnector = AddInputConnector<GraphNodeConnector.EaseEvent>("EV" + (i + 1).ToString(), string.Empty, string.Empty);
                if (easeEventConnector != null)
                {
                    if ((i < eventArray.Count) && eventArray[i] != null)
                    {
                        easeEventConnector.SetDefaultValue(eventArray[i]);
                    }
                    else
                    {
                        easeEventConnector.SetDefaultValue(new GraphNodeConnector.EaseEvent());
                    }
                    inputConnectorEaseEvents.Add(easeEventConnector);
                }
            }
        }

        public void ProcessEvent(GraphEventPacket eventPacket)
        {
            if (string.CompareOrdinal(eventPacket.EventName, "Update") == 0)
            {
                object[] data = eventPacket.EventData;
                if (data != null && data.Length > 2)
                {
                    UIElement element = data[0] as UIElement;
                    if (element != null)
                    {
                        // Time comes from index 2 of the controller's packet. The previous time is
                        // one graph time step earlier, but never below 0.
                        currentTime = (float)eventPacket.EventData[2];
                        float previousTime = Mathf.Max(currentTime - graph.TimeStep, 0f);

                        float leadIn = inputConnectorLeadIn.Value;
                        leadIn = Mathf.Max(leadIn, 0);

                        float leadOut = inputConnectorLeadOut.Value;
                        leadOut = Mathf.Max(leadOut, 0);

                        bool mirror = inputConnectorMirror.Value;

                        float duration = inputConnectorDuration.Value;
                        // Duration is kept at least 0.01 and is doubled when mirrored, matching
                        // the span used by IsComplete when the inputs are in range.
                        duration = Mathf.Max(duration, 0.01f);
                        duration = duration * (mirror ? 2 : 1);

                        // Example: lead-in 0.5, duration 1, mirror on, lead-out 0 gives a total of
                        // 2.5. Both times are then clamped to it.
                        float totalTime = leadIn + duration + leadOut;
                        currentTime = Mathf.Min(currentTime, totalTime);
                        previousTime = Mathf.Min(previousTime, totalTime);

                        // Fire Ease Events
                        for (int i = 0; i < inputConnectorEaseEvents.Count; i++)
                        {
                            GraphNodeConnector.EaseEvent easeEvent = inputConnectorEaseEvents[i].Value;
                            if (easeEvent != null)
                            {
                                // An event's Time is a fraction of the total time. It fires once,
                                // when the time window [previous, current) passes it. Example: 0.5
                                // × 2.5 = 1.25 fires on the step from 1.2 to 1.3. An event at 1.0
                                // fires when current time reaches the total. Once both times are
                                // clamped to the total they are equal, which stops any refiring.
                                float easeEventTime = easeEvent.Time * totalTime;
                                if ((currentTime != previousTime) && (easeEventTime >= previousTime))
                                {
                                    if ((easeEventTime < currentTime) || ((easeEventTime == totalTime) && (currentTime == totalTime)))
                                    {
                                        // The named event carries the element, init flag false and
                                        // the current time, the same layout the data provider
                                        // expects.
                                        outputConnectorEventFlow.RawValue.BroadcastEvent(inputConnectorEaseEvents[i].Value.Name, element, false, currentTime);
                                    }
                                }
                            }
                        }

                        // The value is applied after the events fire, using the clamped
                        // currentTime.
                        Apply(element, Calculate());
                    }
                }
            }
            else if (string.CompareOrdinal(eventPacket.EventName, "Initialise") == 0)
            {
                object[] data = eventPacket.EventData;
                if (data != null && data.Length > 2)
                {
                    UIElement element = data[0] as UIElement;
                    if (element != null)
                    {
                        // Every ease-event name is broadcast with init flag true and time 0, so
                        // downstream listeners can prepare each element.
                        for (int i = 0; i < inputConnectorEaseEvents.Count; i++)
                        {
                            outputConnectorEventFlow.RawValue.BroadcastEvent(inputConnectorEaseEvents[i].Value.Name, element, true, 0f);
                        }
                    }
                    // Time resets to 0 before calculating, so the start value is applied.
                    currentTime = 0;
                    Apply(element, Calculate());
                }
            }
        }
    }
}
