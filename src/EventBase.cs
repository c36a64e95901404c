using UnityEngine;

public abstract class EventBase : System.EventArgs
{
    public readonly string eventID;

    public EventBase(string eventID)
    {
        this.eventID = eventID;
    }

    public void Broadcast()
    {
        // Goes through the shared EventManager with a null sender.
        ZALVATIA.EventManager.BroadcastEvent(eventID, null, this);
    }

    /// <summary>
    /// Broadcast this event
    /// The sender of this event can be any object
    /// </summary>
    /// <param name="src">Send</param>
    public void BroadcastFrom(object src)
    {
        ZALVATIA.EventManager.BroadcastEvent(eventID, src, this);
    }
    /// <summary>
    /// Broadcast this event to another event set
    /// </summary>
    /// <param name="src">sender</param>
    /// <param name="broadcaster">event set to broadcast to</param>
    public void BroadcastFromTo(object src, ZALVATIA.EventSet broadcaster)
    {
        // Skips EventManager, so only listeners on broadcaster receive it; a null broadcaster
        // throws.
        broadcaster.BroadcastEvent(eventID, src, this);
    }
}
