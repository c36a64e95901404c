using System;
using System.Collections.Generic;
using UnityEngine;


namespace ZALVATIA
{
	/// <summary>
	/// TimelineController component that holds the timeline with all animations and ranges.
	/// Drives animation by controling all TimelineThreadAnimation components.
	/// </summary>
	public sealed partial class TimelineController : MonoBehaviour, IPoolRecycleable
	{
		private const int serializedVersionConst = 1;
		private const float endtimeClampTolerance = 0.0001f;

		[SerializeField] private int TimelineVersion;
		[SerializeField] public float startTime;
		[SerializeField] public float endTime = 30f;
		[SerializeField,HideInInspector] private int nextFreeThreadID = 1;

		[SerializeField] public string defaultRangeIdentifer;
		[SerializeField] public OnEndActionType onEndAction;

		/// <summary> Array with all the thread animations. </summary>
		/// <remarks> It is serialized so that it ends up in the scene file and does not have to be constructed on runtime. </remarks>
		public TimelineThreadAnimation[] threadAnimations;

		/// <summary> A boolean that is true when controller is seeking time. </summary>
		[NonSerialized] public bool			isSeeking;

		private TimelineThreadAnimation[]	activeTimelineThreads;
		private int							activeThreadCount;
		private float						prevTime = -1f;
		private int							prevIncrements;

		private int							cmdOffset;
		private TimelineCmd[]				cmdList;
		private TimelineJumpEntry[]			jumpEntryList;

		private TimelineRangeEntry			activeRange;
		private TimelineRange				defaultRange;
		private List<TimelineRangeEntry>	rangeEntryList = new List<TimelineRangeEntry>();

		/// <summary> Delegate type for thread callbacks. </summary>
		/// <param name="cbData">Callback data, identifying the thread and providing a pause feature.</param>
		public delegate bool ThreadCallbackDelegate(TimelineThreadCallbackData cbData);
		/// <summary> Delegate type for event callbacks. </summary>
		/// <param name="cbData">Callback data, identifying the event and providing control for event flow.</param>
		public delegate TimelineEventCallbackData.ReturnType EventCallbackDelegate(TimelineEventCallbackData cbData);
		/// <summary> Delegate type for jump callbacks. </summary>
		/// <param name="cbData">Callback data, identifying the jump action and providing control for jumps.</param>
		public delegate TimelineJumpCallbackData.ReturnType JumpCallbackDelegate(TimelineJumpCallbackData cbData);
		/// <summary> Delegate type for range callbacks. </summary>
		/// <param name="cbData">Callback data, identifying the range and action that occured.</param>
		public delegate void RangeCallbackDelegate(TimelineRangeCallbackData cbData);


		/// <summary> The action to perform when timeline reaches its end. </summary>
		public enum OnEndActionType
		{
			/// <summary> Do nothing. </summary>
			None,
			/// <summary> Destroy TimelineController GameObject on end. Pools are supported. </summary>
			Destroy,
			/// <summary> Disable TimelineController GameObject on end. </summary>
			Disable
		}

		private TimeModifierRef timeModifierRef = new TimeModifierRef(true);
		/// <summary> Current time. </summary>
		public float Time {
			get { return TimeModifierExtensions.TimeModifier(this, timeModifierRef).Time; }
			set { SetLocalTime(value); }
		}

		/// <summary> Returns the default range startTime if there is any. </summary>
		public float DefaultStartTime {
			get
			{
				TimelineRange range = DefaultRange;
				if (range)
				{
					TimelineRangeEntry entryRange = rangeEntryList.Find	(x =>
																		{
																			return x.timelineRange == range;
																		} );

					if (entryRange != null)
						return entryRange.startTime;

				}

				// 0 when there is no default range or it has no registered entry.
				return 0f;
			}
		}

		/// <summary> Gets a shared reference to the timeline TimeModifier. </summary>
		/// <remarks> Useful when you want to modify the timeline speed, add random starttime etc. </remarks>
		public TimeModifier GetTimeModifierComponent()
		{
			return timeModifierRef.GetTimeModifierInterface(this) as TimeModifier;
		}

		/// <summary> A delegate where you can gain access during each frame for every attached Thread and their animations. </summary>
		public ThreadCallbackDelegate ThreadCallback
		{
			get { return threadCallback; }
			set { threadCallback = value; }
		}

		/// <summary> A delegate where you can catch events and iterate the timeline flow. </summary>
		/// <remarks> Only called when an event has been assigned to a TimelineThread and also only if there is any custom event code implemented on the client side. </remarks>
		public EventCallbackDelegate EventCallback
		{
			get { return eventCallback; }
			set { eventCallback = value; }
		}

		/// <summary> A delegate where you can catch jumps and manage their action. </summary>
		/// <remarks> Only called when a jump has been assigned to a TimelineThread and also only if there is any custom jump code implemented on the client side. </remarks>
		public JumpCallbackDelegate JumpCallback
		{
			get { return jumpCallback; }
			set { jumpCallback = value; }
		}

		/// <summary> A delegate where you can get notified when a range is entered and in which state it has reached. </summary>
		/// <remarks> Only called when a track has been assigned a TimeRange. </remarks>
		public RangeCallbackDelegate RangeCallback
		{
			get { return rangeCallback; }
			set { rangeCallback = value; }
		}

		public void CopyDelegates(TimelineController srcTimelineCtrl)		// When instantiating copies of e.g., particles
		{
			eventCallback = srcTimelineCtrl.eventCallback;
			jumpCallback = srcTimelineCtrl.jumpCallback;
			rangeCallback = srcTimelineCtrl.rangeCallback;
		}

		/// <summary> Default range to play at no set assigned. </summary>
		/// <remarks> When no range is used this allows to specify a selected range to play from the inspector. Setting this property manually will also override whatever has been exported from blender for the time controller. </remarks>
		public TimelineRange DefaultRange
		{
			get
			{
				if (defaultRange == null)
				{
					// Resolved lazily by identifier against the built range list, then cached
					// until defaultRange is cleared.
					if (defaultRangeIdentifer != null)
					{
						foreach (TimelineRangeEntry range in rangeEntryList)
						{
							if (range.identifier == defaultRangeIdentifer)
							{
								defaultRange = range.timelineRange;
								break;
							}
						}
					}
				}

				return defaultRange;
			}
			set
			{
				defaultRange = value;
				if (defaultRange != null)
				{
					// The identifier is kept only when a registered range with that identifier was
					// found and played.
					if (PlayRange(defaultRange.identifier))
						defaultRangeIdentifer = defaultRange.identifier;
				}
				else
				{
					defaultRangeIdentifer = null;
				}
			}
		}

		/// <summary> Get the currently active range. </summary>
		public TimelineRangeEntry ActiveRange
		{
			get { return activeRange; }
		}

		/// <summary> Set the active range EndAction at runtime. </summary>
		/// <remarks> Only valid when a range is set as active. It will have immediate effect on the currently active range and is really good for FSM will as it is a quick way of jumping from one range to another without any delay. </remarks>
		public void SetActiveRangeEndAction(TimelineRange.EndAction endAction)
		{
			if (activeRange != null)
				activeRange.endAction = endAction;
		}

		/// <summary> Get the number of thread animations in this controller. </summary>
		/// <remarks> Note that some active threads might be omitted in inactive ranges. </remarks>
		public int GetThreadAnimationCount()
		{
			return threadAnimations.Length;
		}

		/// <summary> Get the threadAnimation index relating to the given threadID. </summary>
		public int GetThreadAnimationIndex(int threadID)
		{
			int threadIdx =   Array.FindIndex	(threadAnimations,
			                                     x => x.threadID == threadID);
			return threadIdx;
		}

		/// <summary> Get the next free thread ID that is available in the controller for use with threads. </summary>
		public int GetNextFreeThreadID()
		{
			int threadID = nextFreeThreadID;

			foreach (TimelineThreadAnimation threadAnimation in threadAnimations)
				threadID = Math.Max(threadAnimation.threadID + 1, threadID);		// this is incase ThreadAnimations is not already updated with all threads, so that this does not return the same id as already exists

			// Reserves the returned ID. Example: existing IDs 1 and 3 with nextFreeThreadID 2
			// return 4 and leave 5 as the next.
			nextFreeThreadID = threadID + 1;
			return threadID;
		}

		/// <summary>
		/// Validate thread ID against TimelineThread component.
		/// First off look for a thread and if exists
		///		-	if not same component; Generate new thread ID and create a copy of the thread for use from this component as it has a different referenced component
		///			a new entry in the thread arrays is then made into this TimelineController and a reference to the new TimeThreadAnimation is returned.
		///		-	if same component; return thread animation
		/// If not exists, generate a new thread for use from this TimelineController and return the thread to the caller.
		/// </summary>
		/// <param name="threadID">the id of the current thread to validate. If a new thread is created a new threadID will be created, which overrides existing if in reference format.</param>
		/// <param name="threadComponent">the thread component to validate thread and id agains.</param>
		public TimelineThreadAnimation ValidateThreadID(ref int threadID, TimelineThread threadComponent)
		{
			// A ref parameter cannot be captured by a lambda, so the ID is copied first.
			int nonRefThreadID = threadID;

			TimelineThreadAnimation threadAnimation =   Array.Find	(threadAnimations,
			                                                         x => x.threadID == nonRefThreadID);

			// thread exists
			if (threadAnimation != null)
			{
				// same component, all is fine => return thread animation
				if (threadAnimation.threadComponent == threadComponent)
					return threadAnimation;

				// thread already exists but with another component => create a deep copy for this controller
				TimelineThreadAnimation copyThreadAnimation = threadAnimation.DeepClone(threadComponent);

				// create a new id for it and add to end of the timeline array
				if (copyThreadAnimation != null)
				{
					threadID = GetNextFreeThreadID();
					copyThreadAnimation.threadID = threadID;
					copyThreadAnimation.threadComponent = threadComponent;
					int len = threadAnimations.Length;

					Array.Resize(ref threadAnimations, len+1);
					threadAnimations[len] = copyThreadAnimation;

					return copyThreadAnimation;
				}

				// If the clone fails, the existing animation is returned and threadID is left
				// unchanged.
				return threadAnimation;
			}

			// thread does not exist, create a new one for it
			TimelineThreadAnimation newThreadAnimation = new TimelineThreadAnimation();

			threadID = GetNextFreeThreadID();
			newThreadAnimation.threadID = threadID;
			newThreadAnimation.startTime = startTime;
			newThreadAnimation.endTime = endTime;
			newThreadAnimation.threadComponent = threadComponent;
			int len2 = threadAnimations.Length;

			Array.Resize(ref threadAnimations, len2+1);
			threadAnimations[len2] = newThreadAnimation;

			return newThreadAnimation;
		}

		/// <summary>
		/// Get the TimelineThreadAnimation component with the matching thread id. Returns null if there is no match.
		/// </summary>
		/// <param name="threadID">The thread ID.</param>
		public TimelineThreadAnimation GetThreadAnimation(int threadID)
		{
			return Array.Find	(threadAnimations,
										x => x.threadID == threadID);
		}

		/// <summary>
		/// Get the TimelineThreadAnimation component for the given thread-component. Returns null if there is no match.
		/// </summary>
		/// <param name="threadComponent">The thread component.</param>
		public TimelineThreadAnimation GetThreadAnimation(TimelineThread threadComponent)
		{
			return Array.Find	(threadAnimations,
										x => x.threadComponent == threadComponent);
		}

		public void Awake()
		{
			// only top level timeline controller, e.g., the one on the player object need a TimeModifier
			TimeModifier timeModifier = GetComponent<TimeModifier>();

			if (timeModifier == null)
				timeModifier = gameObject.AddComponent(typeof(TimeModifier)) as TimeModifier;

			// The modifier's clamp window follows this controller's own start and end time.
			timeModifier.clampStartTime = startTime;
			timeModifier.clampEndTime = endTime;

			// initialize threads to inactive of startup as we only control threads being animated
			foreach (TimelineThreadAnimation threadAnim in threadAnimations)
			{
				TimelineThread thread = threadAnim.threadComponent;
				if (thread && thread.gameObject.activeSelf)
					thread.SetActive(false);
			}
		}

		void OnDestroy()
		{
			CleanupArrays();
			threadAnimations = null;
			timeModifierRef = null;
		}

		private void CleanupArrays()
		{
			cmdList = null;
			jumpEntryList = null;
			rangeEntryList.Clear();

			activeRange = null;
			defaultRange = null;
			threadCallback = null;
			eventCallback = null;
			jumpCallback = null;
			rangeCallback = null;
		}

		// IPoolable implementation
		void IPoolRecycleable.PoolObject_Warmup() {
		}

		void IPoolRecycleable.PoolObject_Start() {
			Awake();
			// Drop the cached default range so it is re-resolved from defaultRangeIdentifer for
			// this use of the pooled object.
			defaultRange = null;
			timeModifierRef.Reset();		// notify that future time modifier connections are not to this object
		}

		void IPoolRecycleable.PoolObject_OnDestroy() {
			CleanupArrays();
		}

		void OnEnable()
		{
			// -1 lies before any command time, so start events at time 0 fire on the first frame.
			prevTime = -1f;
			prevIncrements = 0;

			BuildCmdList();

			// disable threads on top level timeline controller enable
			ITimeModifier timeModifier = TimeModifierExtensions.TimeModifier(this, timeModifierRef);

			// The first Update after enabling treats the current time as a jump and rebuilds the
			// active set with DecodeCmdListSetTime.
			timeModifier.UpdateMethod = TimeModifier.UpdateMethods.SetLocal;

			// initialize threads to inactive of startup as we only control threads being animated
			foreach (TimelineThreadAnimation threadAnim in threadAnimations)
			{
				TimelineThread thread = threadAnim.threadComponent;
				if (thread && thread.gameObject.activeSelf)
					thread.SetActive(false);
			}

			// A range chosen before enabling is kept. Otherwise the default range starts.
			if (activeRange == null)
			{
				TimelineRange range = DefaultRange;

				if (range)
					PlayRange(range.identifier);
			}
		}

		void OnDisable()
		{
			for (int c = 0; c < activeThreadCount; c++)
			{
				TimelineThreadAnimation threadAnim = activeTimelineThreads[c];
				if (threadAnim != null)
				{
					TimelineThread thread = threadAnim.threadComponent;
					if (thread != null)
					{
						TimelineObjectReference objRef = thread.GetComponent<TimelineObjectReference>();
						if (objRef != null)
							objRef.OnDisableReference();
					}

					if (thread != null)
						thread.SetActive(false);
				}
			}
			
			// OnEnable will allocate a new active array; clearing the count keeps ProcessThreads
			// from using stale entries.
			activeRange = null;
			activeThreadCount = 0;
			activeTimelineThreads = null;
			prevTime = -1f;
			prevIncrements = 0;
		}

		/// <summary>
		/// Update according to TimeModifier and threadAnimations.
		/// </summary>
		public void Update()
		{
			TimeModifier timeModifier = TimeModifierExtensions.TimeModifier(this, timeModifierRef) as TimeModifier;
			bool forceSetTime = false;

			// While an event callback keeps answering Pause, the frame stops here. Time stays
			// where SetLocalTime put it.
			if (waitEventCbData != null && InvokeEventCallback(waitEventCbData) == true)
				return;

			// While the jump callback keeps answering Pause, ProcessTimeJump returns false and the
			// frame stops. waitJumpIndex is the index of the command, not of the jump entry.
			if (waitJumpIndex >= 0 && ProcessTimeJump(ref cmdList[waitJumpIndex], timeModifier.Time) == false)
				return;

			if (timeModifier.startDelay > 0f)
				return;

			float newTime;
			TimeModifier.ClampModes clampMode;
			int increments;
			int prevIncr;
			float cstart;
			float cend;
			TimeModifier.UpdateMethods updateMethod;

			// restarts when the active range changes
			for (;;)
			{
				newTime = timeModifier.Time;
				clampMode = timeModifier.ClampMode;
				increments = timeModifier.Increments;
				prevIncr = prevIncrements;
				cstart = timeModifier.clampStartTime;
				cend = timeModifier.clampEndTime;

				updateMethod = timeModifier.updateMethod;
				if (timeModifier.updateMethod == TimeModifier.UpdateMethods.SetLocal)
				{
					// A SetLocal time change is a jump, not playback. Matching prevIncr to the
					// current increments keeps the loop and ping-pong replay below from running
					// for it.
					prevIncr = increments;		// do not trigger increments on jump time change
					timeModifier.updateMethod = TimeModifier.UpdateMethods.Update;
				}
				else if (activeRange != null)
				{
					if (rangeCallback != null)
						InvokeRangeCallback(activeRange.timelineRange, TimelineRangeCallbackData.CallbackTypes.OnUpdate);

					if (activeRange != null)
					{
						TimelineRange.EndAction action = activeRange.endAction;
						if (action == TimelineRange.EndAction.Continue)
						{
							// In Continue mode, leaving the range completes it. Only a chained
							// range restarts the loop; otherwise playback goes on unclamped.
							if ((newTime < activeRange.startTime || newTime >= activeRange.endTime) && InvokeRangeOnComplete())
								continue;
						}
						else
						{
							cstart = activeRange.startTime;
							cend = activeRange.endTime;

							if (action == TimelineRange.EndAction.Loop)
								clampMode = TimeModifier.ClampModes.Loop;
							else if (action == TimelineRange.EndAction.Pause)
								clampMode = TimeModifier.ClampModes.Clamp;

							// simulate slave controller to clamp time and check resulting newTime if forceSetTime is required
							float tmpTime = newTime - cstart;
							float tmpTimeResult = TimeModifier.DecodeTime(cstart, cend, clampMode, tmpTime, ref increments);
							if (tmpTimeResult != newTime || prevIncr != increments)
							{
								timeModifier.updateMethod = TimeModifier.UpdateMethods.Update;		// need this to maintain some relevant cmd flags in DecodeCmdList (e.g., Pow mode)
								forceSetTime = true;
							}
							else if ((tmpTimeResult < cstart || tmpTimeResult >= cend) && action == TimelineRange.EndAction.Continue && InvokeRangeOnComplete())
								continue;
						
							newTime = tmpTimeResult;
						}
					}
					// The range callback may have disabled the controller, which nulls the active
					// thread array.
					if (activeTimelineThreads == null)		// possible by callback operation
						return;
				}
				break;
			}

			// The end action is tested before clamping. Clamping would otherwise keep newTime
			// below endTime and the end action would never run.
			if (newTime > endTime-endtimeClampTolerance && ProcessOnEndAction() == true)
				return;

			// Example: with endTime 30 the upper limit is 29.9999.
			newTime = Math.Limit(newTime, startTime, endTime-endtimeClampTolerance);		// this is so that endTime exactly will still be a valid frame
			bool previewChanged = false;

			// controller animation
			if (updateMethod == TimeModifier.UpdateMethods.SetLocal)
			{
				// set forward time (unclamped to clamp modes, will use forward animation/effects) => start + end threads if contained
				previewChanged = DecodeCmdListSetTime(newTime);
			}
			else
			{
				int incDelta = increments - prevIncr;
				if (incDelta == 0)
				{
					if (newTime > prevTime)
						previewChanged = DecodeCmdListForward(newTime);
					else if (newTime < prevTime)
						previewChanged = DecodeCmdListBackward(newTime);
				}
				else
				{
					// Same tolerance as the endTime clamp above: with cend 30, baseTime is
					// 29.9999.
					float baseTime = cend-endtimeClampTolerance;		// snag, 'end'frame should be the last animated frame

					if (clampMode == TimeModifier.ClampModes.Loop)
					{
						// Always move to baseTime with startTimeCalc and return time with ordered reset of forward to next time increment
						if (incDelta < 0)
						{
							// Each backward wrap replays the cycle boundary: decode back to
							// cstart, tick the threads, set time to the cycle end, then tick
							// again. Any callback that changes time stops the replay.
							for (; incDelta < 0; incDelta++)
							{
								previewChanged = DecodeCmdListBackward(cstart);
								if (previewChanged) 
									break;

								previewChanged = ProcessThreads(cstart);
								if (previewChanged) 
									break;

								previewChanged = DecodeCmdListSetTime(baseTime);
								if (previewChanged) 
									break;

								previewChanged = ProcessThreads(cend);
								if (previewChanged) 
									break;
							}
							if (!previewChanged)
								previewChanged = DecodeCmdListBackward(newTime);
						}
						else
						{
							// Each forward wrap runs to the cycle end, ticks the threads, restarts
							// at cstart and ticks again. The final DecodeCmdListForward then
							// reaches newTime inside the current cycle.
							for (; incDelta > 0; incDelta--)
							{
								previewChanged = DecodeCmdListForward(baseTime);
								if (previewChanged)
									break;

								previewChanged = ProcessThreads(baseTime);
								if (previewChanged)
									break;

								previewChanged = DecodeCmdListSetTime(cstart);
								if (previewChanged)
									break;

								previewChanged = ProcessThreads(cstart);
								if (previewChanged)
									break;
							}
						}
						if (!previewChanged)
							previewChanged = DecodeCmdListForward(newTime);
					}
					else if (clampMode == TimeModifier.ClampModes.PingPong)
					{
						// Always move pingpongly between 0-baseTime
						bool goForward = (prevIncr & 1) == 1;
						if (incDelta < 0)
						{
							goForward = !goForward;
							incDelta = -incDelta;
						}

						for (; incDelta > 0; incDelta--)
						{
							if (goForward)
							{
								previewChanged = DecodeCmdListBackward(cstart);
								if (previewChanged)
									break;
							}
							else
							{
								previewChanged = DecodeCmdListForward(baseTime);
								if (previewChanged)
									break;
							}
							previewChanged = ProcessThreads(baseTime);
							if (previewChanged)
								break;

							goForward = !goForward;
						}
						if (!previewChanged)
						{
							if (goForward)
								previewChanged = DecodeCmdListBackward(newTime);
							else
								previewChanged = DecodeCmdListForward(newTime);
						}
					}
					else
					{
						if (newTime > prevTime)
							previewChanged = DecodeCmdListForward(newTime);
						else if (newTime < prevTime)
							previewChanged = DecodeCmdListBackward(newTime);
					}
				}
			}

			// Compensate time for newTime clamping, TimeModifier updates clamping internally when updating its clock
			if (forceSetTime && !previewChanged)
			{
				timeModifier.SetLocalTime(newTime - timeModifier.clampStartTime);		// better to setTime so that any callbacks can update the time with correct result
				previewChanged = true;
			}

			// tick through animation
			if (previewChanged)
			{
				newTime = timeModifier.Time;
				DecodeCmdListSetTime(newTime);
				increments = timeModifier.Increments;
			}

			// tick all threads for frame
			if (ProcessThreads(newTime))
			{
				newTime = timeModifier.Time;
				DecodeCmdListSetTime(newTime);
				increments = timeModifier.Increments;
			}

			// These must be saved after all callbacks, because the next frame's increment delta
			// and crossing tests compare against them.
			prevTime = newTime;
			prevIncrements = increments;

			ResetTimeJumps(newTime);
		}

		public void Update(bool isSeeking)
		{
			Update();
		}

		private bool ProcessThreads(float newTime)
		{
			if (activeTimelineThreads == null)		// possible by callback operation
				return true;

			bool newPreviewChanged = false;
			int newActiveThreadCount = 0;

			// Compacts the active list in place. Threads that still animate move to the front, and
			// threads that stop are nulled. Each thread gets its OnEnable or OnDisable event only
			// when its hierarchy-active state changes.
			for (int c = 0, size = activeThreadCount; c < size; c++)
			{
				TimelineThreadAnimation threadAnim = activeTimelineThreads[c];
				TimelineThread thread = (threadAnim != null) ? threadAnim.threadComponent : null;

				if (thread != null)
				{
					bool isActive = thread.IsActiveInHierarchy;

					if (thread.Animate(newTime, isSeeking))
					{
						if (!isActive && thread.eventObject != null)
						{
							TimelineEvent timelineEvent = thread.eventObject;
							if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnEnable))
								newPreviewChanged |= InvokeEventCallback(threadAnim, timelineEvent, TimelineEvent.EventTypes.OnEnable);
						}

						// A callback may disable the controller, and OnDisable nulls this array.
						// Returning true makes every caller stop the frame instead of indexing a
						// null array.
						if (activeTimelineThreads == null)		// possible by callback operation
							return true;

						if (newActiveThreadCount != c)
						{
							activeTimelineThreads[newActiveThreadCount] = threadAnim;
							activeTimelineThreads[c] = null;
						}
						newActiveThreadCount++;
						continue;
					}
					else																		// thread is no longer active
					{
						if (isActive && thread.eventObject != null)
						{
							TimelineEvent timelineEvent = thread.eventObject;
							if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnDisable))
								newPreviewChanged |= InvokeEventCallback(threadAnim, timelineEvent, TimelineEvent.EventTypes.OnDisable);
						}
					}
				}
				if (activeTimelineThreads == null)		// possible by callback operation
					return true;
				activeTimelineThreads[c] = null;
			}
			activeThreadCount = newActiveThreadCount;
			return newPreviewChanged;
		}

		private bool DecodeCmdListSetTime(float newTime)
		{
			if (activeTimelineThreads == null)		// possible by callback operation
				return true;

			// Rebuilds the active set from the first command. Start commands at or before newTime
			// add their thread if newTime is still before its end. End commands are skipped until
			// one lies past newTime. cmdOffset is left at the first command beyond newTime, which
			// is where the Forward and Backward methods resume.
			cmdOffset = 0;
			for (; cmdOffset < cmdList.Length; cmdOffset++)
			{
				TimelineCmd cmd = cmdList[cmdOffset];

				if (cmd.isStartTime)
				{
					if (newTime < cmd.startTime)
						break;
				}
				else
				{
					if (newTime < cmd.endTime)
						break;
					else
						continue;
				}

				// check if within length or at start position
				if (newTime < cmd.endTime)
				{
					int c = 0;

					for (; c < activeThreadCount; c++)
					{
						if (activeTimelineThreads[c] == cmd.attrController)
							break;
					}

					if (c == activeThreadCount)
					{
						activeTimelineThreads[activeThreadCount] = cmd.attrController;
						activeThreadCount++;
					}

					// check any events to call if started or ended this time
					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
					{
						TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;
						if (timelineEvent == null || !timelineEvent)
							timelineEvent = null;

						if (timelineEvent)
						{
							// OnStartTime fires here only when newTime is within 0.001 after the
							// start and prevTime was at least 0.001 past it. OnEndTime below uses
							// the mirrored test against endTime.
							if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnStartTime) && newTime - cmd.startTime < 0.001f && prevTime - cmd.startTime >= 0.001f)
							{
								if (InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnStartTime))
									return true;
							}
							if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnEndTime) && cmd.endTime - newTime < 0.001f && cmd.endTime - prevTime >= 0.001f)
							{
								if (InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnEndTime))
									return true;
							}
						}
					}
				}
			}
			return UpdateTimejumps(newTime);
		}

		private bool DecodeCmdListForward(float newTime)
		{
			if (cmdOffset < 0)
				cmdOffset = 0;

			for (; cmdOffset < cmdList.Length; cmdOffset++)
			{
				TimelineCmd cmd = cmdList[cmdOffset];

				if (cmd.isStartTime)
				{
					if (newTime < cmd.startTime)
						break;
				}
				else
				{
					if (newTime < cmd.endTime)
						break;

					// check any events to call if started or ended this time
					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
					{
						TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;

						if (timelineEvent)
						{
							if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnEndTime) && InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnEndTime))
								return true;
						}
					}

					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasTimeJumps) == TimelineCmd.CmdFlags.hasTimeJumps && ProcessTimeJump(ref cmd, newTime))
						return true;

					continue;
				}

				// check if within length or at start position
				if (newTime >= cmd.startTime && newTime < cmd.endTime)
				{
					int c = 0;

					for (; c < activeThreadCount; c++)
					{
						if (activeTimelineThreads[c] == cmd.attrController)
							break;
					}

					if (c == activeThreadCount)
					{
						activeTimelineThreads[activeThreadCount] = cmd.attrController;
						activeThreadCount++;
					}
				}

				// check any events to call if started or ended this time
				if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
				{
					// OnStartTime fires only when this step crosses the start. Because OnEnable
					// sets prevTime to -1, a thread starting at 0 still fires on the first forward
					// frame.
					if (newTime >= cmd.startTime && prevTime < cmd.startTime)
					{
						TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;

						if (timelineEvent)
						{
							if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnStartTime) && InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnStartTime))
								return true;
						}
					}
				}

				if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasTimeJumps) == TimelineCmd.CmdFlags.hasTimeJumps && ProcessTimeJump(ref cmd, newTime))
					return true;
			}
			return UpdateTimejumps(newTime);
		}

		private bool DecodeCmdListBackward(float newTime)
		{
			// Resume from the last command if a forward pass ran past the end of the list.
			if (cmdOffset >= cmdList.Length)
				cmdOffset = cmdList.Length-1;

			for (; cmdOffset >= 0; cmdOffset--)
			{
				TimelineCmd cmd = cmdList[cmdOffset];

				if (cmd.isStartTime)
				{
					if (newTime > cmd.startTime)
						break;

					// check any events to call if started or ended this time
					if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
					{
						TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;

						if (timelineEvent)
						{
							if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnStartTime) && InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnStartTime))
								return true;
						}
					}

					continue;
				}
				else
				{
					if (newTime >= cmd.endTime)
						break;
				}

				// check if within length or at start position
				if (newTime >= cmd.startTime)
				{
					int c = 0;

					for (; c < activeThreadCount; c++)
					{
						if (activeTimelineThreads[c] == cmd.attrController)
							break;
					}

					if (c == activeThreadCount)
					{
						activeTimelineThreads[activeThreadCount] = cmd.attrController;
						activeThreadCount++;
					}
				}

				// check any events to call if started or ended this time
				if ((cmd.cmdFlags & TimelineCmd.CmdFlags.hasEvents) == TimelineCmd.CmdFlags.hasEvents)
				{
					TimelineEvent timelineEvent = cmd.attrController.threadComponent.eventObject;

					if (timelineEvent)
					{
						if (timelineEvent.HasEvent(TimelineEvent.EventTypesMask.OnEndTime) && InvokeEventCallback(cmd.attrController, timelineEvent, TimelineEvent.EventTypes.OnEndTime))
							return true;
					}
				}
			}
			return UpdateTimejumps(newTime);
		}

		/// <summary>
		/// Returns true only when the range chained into its endPlayRange. Update then restarts its
		/// loop so the new range's clamping applies in the same frame.
		/// </summary>
		private bool InvokeRangeOnComplete()
		{
			TimelineRange timelineRange = activeRange.timelineRange;

			InvokeRangeCallback(timelineRange, TimelineRangeCallbackData.CallbackTypes.OnComplete);
			activeRange = null;

			TimelineRange endPlayRange = timelineRange.endPlayRange;
			if (endPlayRange)
			{
				TimelineRangeEntry jumpRange = GetTimelineRangeEntry(endPlayRange);
				if (jumpRange != null)
				{
					PlayRange(jumpRange, jumpRange.endAction);
					defaultRange = endPlayRange;
					return true;
				}
			}
			return false;
		}

		private ThreadCallbackDelegate			threadCallback;
		private EventCallbackDelegate			eventCallback;
		private JumpCallbackDelegate			jumpCallback;
		private RangeCallbackDelegate			rangeCallback;

		private void InvokeRangeCallback(TimelineRange timelineRange, TimelineRangeCallbackData.CallbackTypes CallbackType)
		{
			if (timelineRange != null)
			{
				TimelineThreadAnimation threadAnim = null;
				if (timelineRange) {
					threadAnim = GetThreadAnimation(timelineRange.GetComponent<TimelineThread>());
				}
				TimelineRangeCallbackData rangeCbData = new TimelineRangeCallbackData(this, threadAnim, CallbackType);

				if (rangeCallback != null)
					rangeCallback(rangeCbData);
			}
		}

		private TimelineEventCallbackData		waitEventCbData;
		private TimeModifier.InheritMethods		waitInheritMethod;

		private bool InvokeEventCallback(TimelineThreadAnimation attrController, TimelineEvent timelineEvent, TimelineEvent.EventTypes eventType)
		{
			if (eventCallback != null)
			{
				TimelineEventCallbackData cbData = new TimelineEventCallbackData(this, attrController, eventType);

				if (InvokeEventCallback(cbData))
					return true;
			}
			ITimeModifier timeModifier = TimeModifierExtensions.TimeModifier(this, timeModifierRef);
			// During a SetLocal time change, an event counts as a preview change even when no
			// callback is set.
			return timeModifier.UpdateMethod == TimeModifier.UpdateMethods.SetLocal ? true : false;		// return true on jump to invoke preview update
		}

		private bool InvokeEventCallback(TimelineEventCallbackData cbData)
		{
			TimelineEventCallbackData.ReturnType cbReturn = eventCallback(cbData);

			if (activeTimelineThreads == null)		// possible by callback operation
				return true;

			bool previewChanged = false;
			switch (cbReturn)
			{
				default:
				case ZALVATIA.TimelineEventCallbackData.ReturnType.Continue:
					break;

				case ZALVATIA.TimelineEventCallbackData.ReturnType.Pause:
					// Only the first Pause saves inheritMethod. Repeated Pause answers must not
					// overwrite the saved value with Managed.
					if (waitEventCbData == null)
					{
						TimeModifier timeModifier = TimeModifierExtensions.TimeModifier(this, timeModifierRef) as TimeModifier;

						// A paused start or end event snaps time to the boundary of the thread
						// that raised it.
						if (cbData.EventType == TimelineEvent.EventTypes.OnStartTime)
							SetLocalTime(cbData.TimelineThreadAnimation.startTime);
						else if (cbData.EventType == TimelineEvent.EventTypes.OnEndTime)
							SetLocalTime(cbData.TimelineThreadAnimation.endTime);

						waitEventCbData = cbData;
						waitInheritMethod = timeModifier.inheritMethod;
						timeModifier.inheritMethod = TimeModifier.InheritMethods.Managed;
					}
					return true;

				case ZALVATIA.TimelineEventCallbackData.ReturnType.Restart:
					// Restart sets absolute time 0. SetLocalTime subtracts clampStartTime itself.
					SetLocalTime(0f);
					previewChanged = true;
					break;

				case ZALVATIA.TimelineEventCallbackData.ReturnType.TimeModified:
					previewChanged = true;
					break;
			}

			// a non wait event callback return was issued:
			if (waitEventCbData != null)
			{
				waitEventCbData = null;
				TimeModifier timeModifier = TimeModifierExtensions.TimeModifier(this, timeModifierRef) as TimeModifier;
				timeModifier.inheritMethod = waitInheritMethod;
			}

			return previewChanged;
		}
		
		private int			waitJumpIndex = -1;

		private bool ProcessTimeJump(ref TimelineCmd cmd, float time)
		{
			TimelineJump jump = cmd.attrController.threadComponent.GetComponent(typeof(TimelineJump)) as TimelineJump;

			if (jump)
			{
				int jumpIndex = jump.jumpIndex;

				// A jump not indexed by the last build, or a build with no jumps, is ignored.
				if (jumpEntryList == null || jumpIndex < 0)
					return false;

				if (cmd.isStartTime)
				{
					// A forward jump goes from the start of its thread to its end time. A backward
					// jump goes from the end command back to its start time.
					if (jump.jumpType == TimelineJump.JumpType.Forward)
						return ProcessTimeJumpCmd(ref jumpEntryList[jumpIndex], jump, cmd.endTime);
				}
				else if (jump.jumpType == TimelineJump.JumpType.Backward)
				{
					return ProcessTimeJumpCmd(ref jumpEntryList[jumpIndex], jump, cmd.startTime);
				}
			}
			return false;
		}

		private bool ProcessTimeJumpCmd(ref TimelineJumpEntry jumpCmd, TimelineJump timelineJump, float newTime)
		{
			// jumps are only reported when there is a callback
			if (jumpCallback != null)
			{
				TimelineJumpCallbackData cbData = new TimelineJumpCallbackData(this, null, timelineJump);
				// true from the callback means ignored or paused, so no jump happens and the
				// repeat count is left alone.
				if (InvokeJumpCallback(cbData) == true)
					return false;
			}

			// A repeatCount of zero or more counts down, and reaching -1 means no jump this time.
			// A negative count is first reloaded from the component and the jump is taken.
			// Example: with repeatCount 2, calls jump at 2→1 and 1→0, then 0→-1 does not jump.
			if (jumpCmd.repeatCount >= 0)
			{
				jumpCmd.repeatCount--;
				if (jumpCmd.repeatCount == -1)
					return false;
			}
			else
			{
				jumpCmd.repeatCount = timelineJump.repeatCount;
			}

			// Set the time, then rebuild the active set at the target. Resetting the update method
			// to Update keeps the next Update from treating the jump as a SetLocal change.
			SetLocalTime(newTime);
			DecodeCmdListSetTime(newTime);
			ITimeModifier timeModifier = TimeModifierExtensions.TimeModifier(this, timeModifierRef);
			timeModifier.UpdateMethod = TimeModifier.UpdateMethods.Update;
			return true;
		}

		private bool InvokeJumpCallback(TimelineJumpCallbackData cbData)
		{
			TimelineJumpCallbackData.ReturnType cbReturn = jumpCallback(cbData);

			bool jumpIgnored = false;

			// Forward jumps only happen when the callback returns a non-Continue answer other than
			// IgnoreJump.
			if (cbReturn == ZALVATIA.TimelineJumpCallbackData.ReturnType.Continue && cbData.TimelineJump.jumpType == TimelineJump.JumpType.Forward)
				cbReturn = ZALVATIA.TimelineJumpCallbackData.ReturnType.IgnoreJump;		// jump forward mode has to be used by the callback explicitly, not implicitly

			switch (cbReturn)
			{
				default:
				case ZALVATIA.TimelineJumpCallbackData.ReturnType.Continue:
					break;

				case ZALVATIA.TimelineJumpCallbackData.ReturnType.Pause:
					if (waitJumpIndex == -1)
					{
						TimeModifier timeModifier = TimeModifierExtensions.TimeModifier(this, timeModifierRef) as TimeModifier;
						TimelineThreadAnimation jumpAnim = GetThreadAnimation(cbData.TimelineJump.GetComponent<TimelineThread>());
						bool isForward = cbData.TimelineJump.jumpType == TimelineJump.JumpType.Forward;
						// Forward jumps are bound to the start command and backward jumps to the
						// end command, matching where ProcessTimeJump triggers them. If no command
						// matches, the index stays -1 and inheritMethod is not changed.
						waitJumpIndex = Array.FindIndex(cmdList, x => x.attrController == jumpAnim && x.isStartTime == isForward);
						if (waitJumpIndex >= 0)
						{
							waitInheritMethod = timeModifier.inheritMethod;
							timeModifier.inheritMethod = TimeModifier.InheritMethods.Managed;
						}
					}
					return true;

				case ZALVATIA.TimelineJumpCallbackData.ReturnType.IgnoreJump:
					jumpIgnored = true;
					break;
			}

			// a non wait event callback return was issued:
			if (waitJumpIndex != -1)
			{
				waitJumpIndex = -1;
				TimeModifier timeModifier = TimeModifierExtensions.TimeModifier(this, timeModifierRef) as TimeModifier;
				timeModifier.inheritMethod = waitInheritMethod;
			}
			return jumpIgnored;
		}

		private bool UpdateTimejumps(float newTime)
		{
			// Forward jumps are handled here only when a jump callback exists, since it must
			// explicitly allow them.
			if (jumpEntryList != null && jumpCallback != null)
			{
				// when handling t.ex., Forward type we need to make sure we do not miss checking them since new a loop might have been handled and we need jump to get processed.
				for (int c=0; c<jumpEntryList.Length; c++)
				{
					// Only spans strictly containing newTime are checked. This catches forward
					// jumps whose start command was passed over by a loop wrap.
					if (newTime > jumpEntryList[c].startTime && newTime < jumpEntryList[c].endTime)
					{
						if (jumpEntryList[c].timelineJump.jumpType == TimelineJump.JumpType.Forward)
						{
							if (ProcessTimeJumpCmd(ref jumpEntryList[c], jumpEntryList[c].timelineJump, jumpEntryList[c].endTime))
								return true;
						}
					}
				}
			}
			return false;
		}

		private void ResetTimeJumps(float newTime)
		{
			if (jumpEntryList != null)
			{
				for (int c=0; c<jumpEntryList.Length; c++)
				{
					// A jump's repeat count is restored once time is outside its span, so
					// re-entering the span repeats it again.
					if (newTime < jumpEntryList[c].startTime || newTime >= jumpEntryList[c].endTime)
					{
						TimelineJump timelineJump = jumpEntryList[c].timelineJump;
						jumpEntryList[c].repeatCount = timelineJump.repeatCount;
					}
				}
			}
		}

		private void ResetAllTimeJumps()
		{
			if (jumpEntryList != null)
			{
				for (int c=0; c<jumpEntryList.Length; c++)
				{
					TimelineJump timelineJump = jumpEntryList[c].timelineJump;
					jumpEntryList[c].repeatCount = timelineJump.repeatCount;
				}
			}
		}

		private void SetLocalTime(float localTime)
		{
			TimeModifier timeModifier = timeModifierRef.GetTimeModifierInterface(this) as TimeModifier;
			// The time modifier stores time relative to clampStartTime. Example: clampStartTime 2
			// and localTime 5 store 3.
			timeModifier.SetLocalTime(localTime - timeModifier.clampStartTime);
			// Syncing prevIncrements keeps the next Update from reading this set as loop wraps.
			prevIncrements = timeModifier.Increments;

			// Setting time ends any event or jump wait and restores the inheritMethod saved when
			// it began.
			if (waitEventCbData != null)
			{
				waitEventCbData = null;
				timeModifier.inheritMethod = waitInheritMethod;
			}

			if (waitJumpIndex >= 0)
			{
				waitJumpIndex = -1;
				timeModifier.inheritMethod = waitInheritMethod;
			}

			if (activeRange != null)
			{
				// Setting time outside the active range completes that range, which fires
				// OnComplete and clears activeRange.
				if (localTime < activeRange.startTime || localTime >= activeRange.endTime)
				{
					InvokeRangeCallback(activeRange.timelineRange, TimelineRangeCallbackData.CallbackTypes.OnComplete);
                    activeRange = null;
				}
			}
		}

		/// <summary> Add a range (highlight) in the timeline which can be played. </summary>
		/// <remarks> <para>The Range is relative absolute time, not relative to current time, which means that the values are not relative to clampStartTime of the TimelineController.</para>
		/// <para>endAction will dictate what should happen when the range is done playing. Options are:</para>
		/// <para>
		///	TimelineRange.EndAction.Continue - Continue the animation, e.g., continue while threads are active.<br/>
		///	TimelineRange.EndAction.Pause - Pause the animation at endTime.<br/>
		///	TimelineRange.EndAction.Loop - Restart the range from begining to endTime.
		/// </para></remarks>
		public void AddRange(string identifier, float startTime, float endTime, TimelineRange.EndAction endAction, TimelineRange.RangeFlags rangeFlags)
		{
			// Must build before adding, because the first build clears rangeEntryList and would
			// drop this entry.
			BuildCmdListInternal();		// ranges are connected during BuildCmdList

			TimelineRangeEntry entry = new TimelineRangeEntry();

			entry.identifier = identifier;
			entry.endTime = endTime;
			entry.startTime = startTime;
			entry.rangeFlags = rangeFlags;
			entry.endAction = endAction;

			rangeEntryList.Add(entry);
		}

		/// <summary> Play a specific range of the timeline with its own end action. </summary>
		/// <param name="identifier">Range identifier id.</param>
		/// <param name="forceUpdate">updates time animation for active range if true</param>
		/// <returns> true if identifier is found and play accepts it. </returns>
		/// <remarks> Play the range with the endAction set when it was registered in the timeline controller. </remarks>
		public bool PlayRange(string identifier, bool forceUpdate = false)
		{
			BuildCmdListInternal();

			foreach (TimelineRangeEntry range in rangeEntryList)
			{
				if (range.identifier == identifier)
				{
					PlayRange(range, range.endAction, forceUpdate);
					return true;
				}
			}
			return false;
		}

		/// <summary> Play a specific range of the timeline by specifying the endAction explicitly. </summary>
		/// <param name="identifier">Range identifier id.</param>
		/// <param name="endAction">Play strategy at the range end.</param>
		/// <param name="forceUpdate">updates time animation for active range if true</param>
		/// <returns> true if identifier is found and play accepts it. </returns>
		public bool PlayRange(string identifier, TimelineRange.EndAction endAction, bool forceUpdate = false)
		{
			BuildCmdListInternal();

			foreach (TimelineRangeEntry range in rangeEntryList)
			{
				if (range.identifier == identifier)
				{
					PlayRange(range, endAction, forceUpdate);
					return true;
				}
			}
			return false;
		}

		/// <summary> Play a constructed range of the timeline with its own end action. </summary>
		/// <param name="startTime">Range startTime.</param>
		/// <param name="endTime">Range endtime.</param>
		/// <param name="endAction">Play strategy at the range end.</param>
		/// <param name="forceUpdate">updates time animation for active range if true</param>
		/// <remarks> this is an overloaded method. This allows for playing a constructed range that is not among the existing predefined ranges in the controller. It is handy when it comes to playing a sequence of arbitrary ranges with unpredicted properties. The startTime can not be less than the clampStartTime of the TimelineController, hence using playRange(0, endSeconds, ...) will preserve the time when pausing to time 0 (clamp start). </remarks>
		public void PlayRange(float startTime, float endTime, TimelineRange.EndAction endAction, TimelineRange.RangeFlags rangeFlags, bool forceUpdate = false)
		{
			TimelineRangeEntry arbRange = new TimelineRangeEntry();
			arbRange.identifier = "<no name>";

			arbRange.startTime = Math.Max(startTime, this.startTime);
			arbRange.endTime = endTime;

			arbRange.rangeFlags = rangeFlags;
			arbRange.endAction = endAction;
			arbRange.timelineRange = null;

			SetActiveRange(arbRange, forceUpdate);
		}

		private void PlayRange(TimelineRangeEntry range, TimelineRange.EndAction endAction, bool forceUpdate = false)
		{
			// Works on a copy so that an endAction override or SetActiveRangeEndAction does not
			// change the registered entry.
			TimelineRangeEntry newRange = new TimelineRangeEntry();
			newRange.identifier = range.identifier;

			// A range never starts before the controller's startTime. The arbitrary-range overload
			// applies the same limit.
			newRange.startTime = Math.Max(startTime, range.startTime);
			newRange.endTime = range.endTime;

			newRange.rangeFlags = range.rangeFlags;
			newRange.timelineRange = range.timelineRange;
			newRange.endAction = endAction;

			SetActiveRange(newRange, forceUpdate);
		}

		private void SetActiveRange(TimelineRangeEntry newRange, bool forceUpdate)
		{
			activeRange = newRange;
			float localTime = newRange.startTime;

			if ((newRange.rangeFlags & TimelineRange.RangeFlags.RandomStartTime) != 0)
				localTime += UnityEngine.Random.value * (newRange.endTime - newRange.startTime - float.Epsilon);

			SetLocalTime(localTime);

			// Without forceUpdate the new time is only applied on the next Update.
			if (forceUpdate)
				Update();
		}

		internal TimelineRangeEntry GetTimelineRangeEntry(TimelineRange range)
		{
			return rangeEntryList.Find	(	x =>
											{
												return x.timelineRange == range;
											} );
		}

		/// <summary> Build a list to use in the time event algorithm.</summary>
		/// <remarks> Build a list containing flattened (not hierarchical) time commands from all exported blender tracks.
		/// Each track provide a start and an end time for a specific animation.
		/// The list is sorted by start time and is used when passing the controllers time pointer forward/backward with respect to callbacks.
		/// This makes it possible to animate each track as the current time is played forward or backward. </remarks>
		private void BuildCmdListInternal()
		{
			if (cmdList == null)
			{
				List<TimelineThreadAnimationSortItem>		sortList = sortListCmdList;
				sortList.Clear();
				// Two sort items per thread, one for its start and one for its end.
				sortList.Capacity = Math.Max(threadAnimations.Length*2, sortList.Capacity);
				rangeEntryList.Clear();

				Transform transform = this.transform;
				int topLevel = -1;
				int timeJumps = 0;

				// process all threadAnimations
				foreach (TimelineThreadAnimation threadAnim in threadAnimations)
				{
					TimelineThread thread = threadAnim.threadComponent;
					if (thread != null)
					{
						GameObject gameObject = thread.gameObject;

						TimelineRange range = gameObject.GetComponent<TimelineRange>();
						if (range != null)
						{
							TimelineRangeEntry entry = new TimelineRangeEntry();

							entry.identifier = range.identifier;
							entry.startTime = threadAnim.startTime;
							entry.endTime = threadAnim.endTime;
							entry.endAction = range.endAction;
							entry.rangeFlags = range.rangeFlags;
							entry.timelineRange = range;
							
							rangeEntryList.Add(entry);

							// An active range from a registered TimelineRange is rebound to the
							// rebuilt entry with the same identifier. An arbitrary range, which
							// has a null timelineRange, is left as it is.
							if (activeRange != null)
							{
								if (activeRange.timelineRange != null)
								{
									if (activeRange.identifier.CompareTo(entry.identifier) == 0)
									{
										activeRange = entry;
									}
								}
							}
						}
						else
						{
							TimelineCmd.CmdFlags cmdFlags = 0;
							TimelineEvent timelineEvent = gameObject.GetComponent<TimelineEvent>();

							if (timelineEvent != null && timelineEvent.EventType != TimelineEvent.EventTypesMask.none)
							{
								cmdFlags |= TimelineCmd.CmdFlags.hasEvents;
								thread.eventObject = timelineEvent;
							}

							TimelineJump timelineJump =  gameObject.GetComponent<TimelineJump>();
							if (timelineJump)
							{
								cmdFlags |= TimelineCmd.CmdFlags.hasTimeJumps;
								timeJumps++;
							}

							int hierarchy = 0;
							// Depth counts the parents between the thread and this controller.
							// Threads under the controller also add topLevel, which is computed
							// once as the number of transforms from the controller up to the root.
							// A thread outside the controller's hierarchy keeps only its own
							// parent count.
							for (Transform tr = gameObject.transform.parent; tr; tr = tr.parent) {
								if (tr == transform) {
									if (topLevel == -1) {
										topLevel = 0;
										for (; tr; tr = tr.parent) {
											topLevel++;
										}
									}

									hierarchy += topLevel;
									break;
								}

								hierarchy++;
							}

							// Packs depth into the high bits and the thread ID into the low 16
							// bits, so commands at equal times sort by depth first and then by ID.
							// Example: ID 5 at depth 2 gives 5 | (2 << 16) = 131077. Depth only
							// stays ahead of ID while thread IDs are below 65536.
							hierarchy = (int)(threadAnim.threadID | (hierarchy << 16));

							TimelineThreadAnimationSortItem sortItem;
							sortItem.sortTime = threadAnim.startTime;
							sortItem.attrController = threadAnim;
							sortItem.sortValue = hierarchy;
							sortItem.cmdFlags = cmdFlags;
							sortList.Add(sortItem);
							
							sortItem.sortTime = threadAnim.endTime;
							sortList.Add(sortItem);
						}
					}
				}

				// sort command list
				sortList.Sort(SortCmdListFunc);

				// create command list
				cmdList = new TimelineCmd[sortList.Count];
				jumpEntryList = timeJumps > 0 ? new TimelineJumpEntry[timeJumps] : null;

				int cmdIdx = 0;
				int jumpIdx = 0;

				foreach (TimelineThreadAnimationSortItem sortItem in sortList)
				{
					TimelineThreadAnimation threadAnim = sortItem.attrController;
					TimelineCmd cmd = new TimelineCmd();

					cmd.startTime = threadAnim.startTime;
					cmd.endTime = threadAnim.endTime;
					// Both sort items share the same thread, so the start command is the one whose
					// sortTime equals startTime. A zero-length thread (startTime == endTime) gets
					// two start commands and no end command.
					cmd.isStartTime = threadAnim.startTime == sortItem.sortTime;
					cmd.attrController = threadAnim;

					TimelineCmd.CmdFlags cmdFlags = sortItem.cmdFlags;

					if (cmd.isStartTime && (cmdFlags & TimelineCmd.CmdFlags.hasTimeJumps) != 0)
					{
						TimelineJump timelineJump = threadAnim.threadComponent.GetComponent<TimelineJump>();
						timelineJump.jumpIndex = jumpIdx;

						TimelineJumpEntry jumpEntry;
						jumpEntry.repeatCount = timelineJump.repeatCount;
						jumpEntry.startTime = cmd.startTime;
						jumpEntry.endTime = cmd.endTime;
						jumpEntry.timelineJump = timelineJump;

						jumpEntryList[jumpIdx] = jumpEntry;
						jumpIdx++;
					}

					cmd.cmdFlags = cmdFlags;
					cmdList[cmdIdx] = cmd;
					cmdIdx++;
				}

				sortList.Clear();
			}
			else
			{
				// The list is already built. Rebind the active range to its registered entry by
				// identifier, as the build path does.
				if (activeRange != null && activeRange.timelineRange != null)
				{
					foreach (TimelineRangeEntry range in rangeEntryList)
					{
						if (range != null && activeRange.identifier.CompareTo(range.identifier) == 0)
						{
							activeRange = range;
							break;
						}
					}
				}
			}
		}

		private void BuildCmdList()
		{
			BuildCmdListInternal();

			// allocate constant sized array for active timelineThreads
			activeTimelineThreads = new TimelineThreadAnimation[cmdList.Length/2];
			activeThreadCount = 0;
			cmdOffset = 0;
		}

		/// <summary>
		/// Shared by every controller. It is cleared before and after each build, so builds must
		/// not overlap.
		/// </summary>
		private static List<TimelineThreadAnimationSortItem>		sortListCmdList = new List<TimelineThreadAnimationSortItem>(256);

		/// <summary>
		/// Orders by time, then by the packed depth and ID value. Identical keys compare equal, so
		/// List.Sort may leave them in any order.
		/// </summary>
		private static int SortCmdListFunc(TimelineThreadAnimationSortItem c1, TimelineThreadAnimationSortItem c2)
		{
			if (c1.sortTime == c2.sortTime)
			{
				if (c1.sortValue == c2.sortValue)
					return 0;

				return c1.sortValue < c2.sortValue ? -1 : 1;
			}
			return c1.sortTime < c2.sortTime ? -1 : 1;
		}

		public bool DebugTestThreadCallback(TimelineThreadCallbackData cbData)
		{
			return true;
		}

		public TimelineEventCallbackData.ReturnType DebugTestEventCallback(TimelineEventCallbackData cbData)
		{
			if (cbData.EventType == default(TimelineEvent.EventTypes))
			{
				Component comp = cbData.TimelineEvent.EventDataComponent;

				if (comp)
				{
					PlayRange("mother", TimelineRange.EndAction.Pause);
				}
			}
			return TimelineEventCallbackData.ReturnType.Continue;
		}

		public TimelineJumpCallbackData.ReturnType DebugTestJumpCallback(TimelineJumpCallbackData cbData)
		{
			// Left mouse button pauses at the jump; otherwise the jump is ignored.
			return (Input.GetMouseButtonDown(0)) ? TimelineJumpCallbackData.ReturnType.Pause : TimelineJumpCallbackData.ReturnType.IgnoreJump;
		}
		
		public void DebugTestRangeCallback(TimelineRangeCallbackData cbData)
		{
			if (Input.GetMouseButtonDown(1))
				cbData.TimelineController.SetActiveRangeEndAction(TimelineRange.EndAction.Continue);
		}
	}

}
