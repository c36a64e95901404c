using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Timeline event.
	/// </summary>
	[ExecuteInEditMode]
	[RequireComponent(typeof(TimelineThread))]
	public class TimelineEvent : MonoBehaviour
	{
		/// <summary>
		/// Available event types.
		/// </summary>
		[System.FlagsAttribute]
		public enum EventTypes
		{
			/// <summary>
			/// Each value is a bit position for EventTypesMask, so reordering changes the stored
			/// masks; totalTypes only counts entries.
			/// </summary>
			OnEnable,
			OnDisable,
			OnStartTime,
			OnEndTime,
			totalTypes
		}

		/// <summary>
		/// Event type masks.
		/// </summary>
		[System.FlagsAttribute]
		public enum EventTypesMask
		{
			/// <summary>
			/// Example: OnStartTime is position 2, giving mask 1 &lt;&lt; 2 = 4.
			/// </summary>
			OnEnable = 1 << (int)EventTypes.OnEnable,
			OnDisable = 1 << (int)EventTypes.OnDisable,
			OnStartTime = 1 << (int)EventTypes.OnStartTime,
			OnEndTime = 1 << (int)EventTypes.OnEndTime,
		}

		[SerializeField]
		private EventTypesMask eventType = 0;
		[SerializeField]
		private string eventDataComponentType = null;
		private Component eventDataComponent = null;

		/// <summary>
		/// Gets or sets the type of the event.
		/// </summary>
		/// <value>The type of the event.</value>
		public EventTypesMask EventType
		{
			get { return eventType; }
			set { eventType = value; }
		}

		/// <summary>
		/// Determines whether this instance is of the specified event type.
		/// </summary>
		/// <returns><c>true</c> if this instance is of the specified event type; otherwise, <c>false</c>.</returns>
		/// <param name="type">Type.</param>
		public bool HasEvent(EventTypes type)
		{
			// Turns the position into its bit; with no type set, this is always false.
			return ((eventType & (EventTypesMask)(1<<(int)type)) != 0);
		}

		/// <summary>
		/// Determines whether this instance is of the specified event type.
		/// </summary>
		/// <returns><c>true</c> if this instance is of the specified event type; otherwise, <c>false</c>.</returns>
		/// <param name="typeMask">Type mask.</param>
		public bool HasEvent(EventTypesMask typeMask)
		{
			// True when any bit of typeMask is set, not only when all are.
			return ((eventType & typeMask) != 0);
		}

		/// <summary>
		/// Raises the enable event.
		/// </summary>
		private void OnEnable()
		{
			TimelineThread timelineThread = GetComponent<TimelineThread>();
			if (timelineThread)
			{
				// Registers this component with the sibling thread every time it is enabled.
				timelineThread.eventObject = this;
			}
		}

		/// <summary>
		/// Raises the destroy event.
		/// </summary>
		private void OnDestroy()
		{
			eventDataComponent = null;
		}

		/// <summary>
		/// Gets the event data component.
		/// </summary>
		public Component EventDataComponent
		{
			get
			{
				// Stored by type name so it serializes; resolved on first use, and again whenever
				// the cached component has been destroyed.
				if (eventDataComponent == null && !string.IsNullOrEmpty(eventDataComponentType))
				{
					eventDataComponent = GetComponent(System.Type.GetType(eventDataComponentType));
				}
				return eventDataComponent;
			}
		}
		/// <summary>
		/// Gets or sets the type of the event data component.
		/// </summary>
		/// <value>The type of the event data component.</value>
		public string EventDataComponentType
		{
			get { return eventDataComponentType; }
			set
			{
				// Clears the cache first, so a name that does not resolve leaves no stale
				// component.
				eventDataComponentType = value; eventDataComponent = null;
				if (value != null)
				{
					System.Type type = System.Type.GetType(value);
					if (type != null)
					{
						eventDataComponent = GetComponent(type);
					}
				}
			}
		}

		/// <summary>
		/// This function is called by Timeline when an event is raised.
		/// </summary>
		/// <param name="cbData">Callback data.</param>
		/// <returns>Return Continue to let Timeline continue with the next event.</returns>
		public virtual TimelineEventCallbackData.ReturnType EventCallback(TimelineEventCallbackData cbData)
		{
			return TimelineEventCallbackData.ReturnType.Continue;
		}
	}
}
