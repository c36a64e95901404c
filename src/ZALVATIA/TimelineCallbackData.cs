using System;
using UnityEngine;

namespace ZALVATIA
{
	/// <summary>
	/// Data class for timeline events. Passes along a reference to the timeline controller
	/// and the current thread.
	/// </summary>
	public class TimelineCallbackData
	{
		private TimelineController timelineCtrl;
		private TimelineThreadAnimation threadAnimation;

		/// <summary>
		/// Neither argument is checked. A null controller is simply returned, but TimelineThread
		/// and TimelineEvent need a non-null animation.
		/// </summary>
		public TimelineCallbackData (TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation)
		{
			this.timelineCtrl = timelineCtrl;
			this.threadAnimation = threadAnimation;
		}

		/// <summary>
		/// A reference to the callers timeline controller.
		/// </summary>
		public TimelineController TimelineController
		{
			get { return this.timelineCtrl; }
		}

		/// <summary>
		/// A reference to the callers thread animation object.
		/// </summary>
		public TimelineThreadAnimation TimelineThreadAnimation
		{
			get { return this.threadAnimation; }
		}

		/// <summary>
		/// The timeline thread associated with the caller.
		/// </summary>
		public TimelineThread TimelineThread
		{
			// Reads through the stored animation on every access, so it follows the animation's
			// current thread component. If a null animation was passed in, this throws a
			// NullReferenceException.
			get { return this.threadAnimation.threadComponent; }
		}
	}

    /// <summary>
    /// Callback thread specific data.
    /// </summary>
    public sealed class TimelineThreadCallbackData : TimelineCallbackData
    {
        private CallbackTypes callbackType;

		public TimelineThreadCallbackData (TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation, CallbackTypes callbackType)
			: base (timelineCtrl, threadAnimation)
		{
			this.callbackType = callbackType;
		}

		public enum CallbackTypes
		{
			OnEnable,
			OnDisable
		}

        public CallbackTypes CallbackType
        {
            get { return callbackType; }
        }
    }

    /// <summary>
    /// Event specific callback data.
    /// </summary>
    public sealed class TimelineEventCallbackData : TimelineCallbackData
	{
        /// <summary>
        /// This is fixed at construction, unlike TimelineEvent, which is read from the thread each
        /// time.
        /// </summary>
        private TimelineEvent.EventTypes eventType;

        public TimelineEventCallbackData(TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation, TimelineEvent.EventTypes eventType) 
            : base(timelineCtrl, threadAnimation)
        {
            this.eventType = eventType;
        }

        /// <summary>
        /// Type of event the timeline is executing.
        /// </summary>
        public TimelineEvent.EventTypes EventType
        {
            get { return eventType; }
        }

        /// <summary>
        /// A reference to the current event object.
        /// </summary>
        public TimelineEvent TimelineEvent
        {
            // This is looked up when read rather than captured at construction. A handler that
            // keeps this object sees whatever event the thread holds at that moment, not
            // necessarily the one current when the data was created.
            get { return this.TimelineThread.eventObject; }
        }

        /// <summary>
        /// The return value of a callback.
        /// </summary>
        public enum ReturnType
        {
            /// <summary>
            /// Continue progress as normal.
            /// </summary>
            Continue,

            /// <summary>
            /// Pause the timeline until further notice.
            /// </summary>
            Pause,

            /// <summary>
            /// Modify the time of this thread, and its child threads.
            /// </summary>
            TimeModified,

            /// <summary>
            /// Restart a timeline.
            /// </summary>
            Restart
        }
	}
}
