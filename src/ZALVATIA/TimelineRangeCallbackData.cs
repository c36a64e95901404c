/*
 * Wraps the controller and thread animation in callback data tagged as an update or a completion
 * event; the tag is fixed at construction and read-only after.
 */
using UnityEngine;

namespace ZALVATIA
{
    public sealed class TimelineRangeCallbackData : TimelineCallbackData {
		public enum CallbackTypes {
			OnUpdate,
			OnComplete
		}
		private CallbackTypes callbackType;

		public TimelineRangeCallbackData(TimelineController timelineCtrl, TimelineThreadAnimation attrCtrl, CallbackTypes callbackType) : base(timelineCtrl, attrCtrl) {
			this.callbackType = callbackType;
		}

		public CallbackTypes CallbackType {
			get {
				return callbackType;
			}
		}
	}
}
