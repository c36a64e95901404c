/*
 * Routes string-keyed events through one static EventSet, so all static calls share a single
 * listener table. Each event ID maps to a multicast delegate: adding combines a handler into it,
 * removing strips the handler and drops the key once empty, and broadcasting invokes it
 * dynamically.
 */
using System;


namespace ZALVATIA {
public sealed class EventManager : MonoSingletonAuto<EventManager>
{
    private static ZALVATIA.EventSet eventSet = new ZALVATIA.EventSet();

    public static void AddListener(string eventID, Delegate eventHandler)
    {
        eventSet.AddListener(eventID, eventHandler);
    }

    public static void RemoveListener(string eventID, Delegate eventHandler)
    {
        eventSet.RemoveListener(eventID, eventHandler);
    }

    public static void BroadcastEvent(string eventID, object eventSource = null, EventArgs eventArgs = null)
    {
        eventSet.BroadcastEvent(eventID, eventSource, eventArgs);
    }
}
}

namespace ZALVATIA
{
    public sealed class EventSet
    {
        private readonly System.Collections.Generic.Dictionary<string, Delegate> eventSet = new System.Collections.Generic.Dictionary<string, Delegate>();

        public delegate void EventDelegate(UnityEngine.MonoBehaviour obj, EventArgs args);

        public void AddListener(string eventID, Delegate eventHandler)
        {
            // Create a new entry if not exists
            Delegate d;
            eventSet.TryGetValue(eventID, out d);
            // Delegate.Combine with a null first argument returns just the handler, so a missing
            // key starts a new chain.
            eventSet[eventID] = System.Delegate.Combine(d, eventHandler);
        }

        public void RemoveListener(string eventID, Delegate eventHandler)
        {
            Delegate d;
            if (eventSet.TryGetValue(eventID, out d))
            {
                d = System.Delegate.Remove(d, eventHandler);
            }
            // An unregistered ID leaves d null, so the key removal below does nothing.
            if (d != null)
                eventSet[eventID] = d;
            else
                eventSet.Remove(eventID);
        }

        public void BroadcastEvent(string eventID, object eventSource, EventArgs eventArgs)
        {
            Delegate d;
            eventSet.TryGetValue(eventID, out d);

            // DynamicInvoke passes exactly two arguments, so each handler must accept parameters
            // compatible with the source and args, or the call throws.
            if(d!=null)
                d.DynamicInvoke(eventSource, eventArgs);
        }
    }
}
