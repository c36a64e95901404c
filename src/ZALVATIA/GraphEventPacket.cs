/*
 * Carries one graph event: its name, the event-flow output connector that broadcast it, and an
 * optional payload array. Name and source are fixed at construction, and only the payload can be
 * replaced afterwards.
 */
using UnityEngine;

namespace ZALVATIA {
    public class GraphEventPacket {
        string eventName;
        GraphNodeOutputConnector<GraphNodeConnector.EventFlow> broadcastSource;
        object[] eventData;

        GraphEventPacket() { }

        public GraphEventPacket(string eventName, GraphNodeOutputConnector<GraphNodeConnector.EventFlow>        broadcastSource) {
            this.eventName = eventName;
            this.broadcastSource = broadcastSource;
            this.eventData = null;
        }

        public GraphEventPacket(string eventName, GraphNodeOutputConnector<GraphNodeConnector.EventFlow> broadcastSource, object[] eventData) {
            this.eventName = eventName;
            this.broadcastSource = broadcastSource;
            this.eventData = eventData;
        }

        public string EventName
        {
            get { return eventName; }
        }

        /// <summary>
        /// Null when the packet was built with the two-argument constructor, so readers check it
        /// before indexing.
        /// </summary>
        public object[] EventData
        {
            get { return eventData; }
            set { eventData = value; }
        }

        public GraphNodeOutputConnector<GraphNodeConnector.EventFlow> BroadcastSource
        {
            get { return broadcastSource; }
        }
    }
}
