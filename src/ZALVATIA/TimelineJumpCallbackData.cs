/*
 * Carries the jump being handled, together with the controller and thread animation kept by the
 * base callback data, for jump callbacks.
 */
using UnityEngine;

namespace ZALVATIA
{
    public sealed class TimelineJumpCallbackData : TimelineCallbackData {
		public enum ReturnType {
            Default,
			ProcessJump,
			IgnoreJump,
			Pause
		}

		private TimelineJump timelineJump;

		public TimelineJumpCallbackData(TimelineController timelineCtrl, TimelineThreadAnimation threadAnimation, TimelineJump timelineJump) : base(timelineCtrl, threadAnimation) {
			this.timelineJump = timelineJump;
		}

		public TimelineJump TimelineJump {
			get {
				return timelineJump;
			}
		}
	}
}
