using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Timeline range.
	/// </summary>
	[RequireComponent(typeof(TimelineThread))]
	public sealed class TimelineRange : MonoBehaviour
	{
		/// <summary>
		/// Range flags.
		/// </summary>
		public enum RangeFlags
		{
			/// <summary>
			/// Picks random time when play back starts.
			/// </summary>
			RandomStartTime = 1
		}

		/// <summary>
		/// Actions that can be performed when time reaches end.
		/// </summary>
		public enum EndAction
		{
			/// <summary>
			/// Let time continue.
			/// </summary>
			Continue,
			/// <summary>
			/// Pause time.
			/// </summary>
			Pause,
			/// <summary>
			/// Loop time.
			/// </summary>
			Loop
		}

		public string identifier;

		/// <summary>
		/// The range flags.
		/// </summary>
		public RangeFlags rangeFlags = 0;

		/// <summary>
		/// The end play range.
		/// </summary>
		public TimelineRange endPlayRange = null;

		/// <summary>
		/// The end action.
		/// </summary>
		public EndAction endAction = EndAction.Loop;

		/// <summary>
		/// Assigns the unique identifier.
		/// </summary>
		public void AssignUniqueIdentifier()
		{
			// Built from the thread ID, e.g. ThreadID 7 gives "[rg:7]"; RequireComponent keeps the
			// TimelineThread this call needs present.
			identifier = "[rg:" + GetComponent<TimelineThread>().ThreadID.ToString() + "]";

			TimelineThread timelineThread = GetComponent<TimelineThread>();
			if (timelineThread != null && timelineThread.controllerObject != null)
			{
				// Copies the identifier to the controller's matching range entry so both stay
				// equal; skipped when the thread has no controller.
				TimelineRangeEntry timelineRange = timelineThread.controllerObject.GetTimelineRangeEntry(this);
				if (timelineRange != null)
				{
					timelineRange.identifier = identifier;
				}
			}
		}
	}
}
