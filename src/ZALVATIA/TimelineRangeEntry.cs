using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// A timeline range.
	/// </summary>
	public sealed class TimelineRangeEntry
	{
		/// <summary>
		/// A timeline identifier.
		/// </summary>
		public string identifier;

		/// <summary>
		/// The start time of this range.
		/// </summary>
		public float startTime;

		/// <summary>
		/// The end time of this range.
		/// </summary>
		public float endTime;

		/// <summary>
		/// A reference to the timeline range.
		/// </summary>
		public TimelineRange timelineRange;

		/// <summary>
		/// The ending action of the range.
		/// </summary>
		public TimelineRange.EndAction endAction;

		/// <summary>
		/// Flags toggling behaviours.
		/// </summary>
		public TimelineRange.RangeFlags rangeFlags;
	}
}
