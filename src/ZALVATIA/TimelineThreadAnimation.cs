/*
 * Holds one thread's serializable animation span and its property tracks, and searches across
 * those tracks for the nearest keyframe before or after a local time. Cloning rebinds each copied
 * property to a supplied thread component.
 */
using UnityEngine;

namespace ZALVATIA
{
    [System.Serializable]
    public sealed class TimelineThreadAnimation {
		public TimelineThread threadComponent;
        public int threadID;
        public float startTime;
        public float endTime = 30;
		public bool isHidden;
		public TimelineAnimationProperty[] animationProperties;

		public TimelineThreadAnimation() {
		}

		/// <summary>
		/// Builds a new property array and fills it through each property's own DeepClone with the
		/// given thread; throws if animationProperties is null.
		/// </summary>
		public TimelineThreadAnimation DeepClone(TimelineThread threadComponent) {
			TimelineThreadAnimation clone = new TimelineThreadAnimation();
			clone.threadComponent = threadComponent;
            clone.threadID = this.threadID;
            clone.startTime = this.startTime;
            clone.endTime = this.endTime;
			clone.isHidden = this.isHidden;
			clone.animationProperties = new TimelineAnimationProperty[this.animationProperties.Length];
			for (int i = 0; i < this.animationProperties.Length; i++) {
				clone.animationProperties[i] = this.animationProperties[i].DeepClone(threadComponent);
			}
		    return clone;
		}

		public bool FindPrevKeyframe(ref float localTime) {
			// Sentinel passed by ref to every property's search; localTime is overwritten only
			// when some property reports a keyframe, otherwise it stays and false returns.
			float prevKeyframeTime = -1e+09f;
			bool foundKeyframe = false;
			for (int i = 0; i < this.animationProperties.Length; i++) {
				foundKeyframe |= this.animationProperties[i].FindPrevKeyframe(localTime, ref prevKeyframeTime);
			}
			if (foundKeyframe) {
				localTime = prevKeyframeTime;
			}
			return foundKeyframe;
		}

		public bool FindNextKeyframe(ref float localTime) {
			// Mirror of the previous search with a high sentinel; |= queries every property rather
			// than stopping at the first hit.
			float nextKeyframeTime = 1e+09f;
			bool foundKeyframe = false;
			for (int i = 0; i < this.animationProperties.Length; i++) {
				foundKeyframe |= this.animationProperties[i].FindNextKeyframe(localTime, ref nextKeyframeTime);
			}
			if (foundKeyframe) {
				localTime = nextKeyframeTime;
			}
			return foundKeyframe;
		}
	}
}
