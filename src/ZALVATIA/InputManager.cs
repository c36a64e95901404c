/*
 * Gives one set of calls for pointer input that reads either Unity's touch data or mouse button 0,
 * choosing touches only when UseTouches is set and Input.touchSupported reports true. In touch
 * mode, Update runs once per frame and keeps one TouchInformation per finger ID in a shared static
 * list. It drops entries marked Complete, adds entries for new finger IDs, reorders the list to
 * match Input.touches, then refreshes or catches up each entry. Each entry keeps its last three
 * samples in a ring and reports them one frame late, so a Stationary sample between two Moved
 * samples can be blended from both neighbours. In mouse mode the same queries fall back to the
 * Input.GetMouseButton family and the mouse position and velocity recorded by Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZALVATIA {
    /// <summary>
    /// A class to handle cross platform mouse/touch/multi-touch info retrieval via a single interface, just like Input.GetMouseButton(0)
    /// but also with the added options of velocities via touch, touch pressure, fingerID's, and velocity/average interpolation.
    /// Input manager only begins outputting touch data if useTouches is set to true and it is determined that the device in use supports touch
    /// </summary>
    public class InputManager : MonoSingletonAuto<InputManager> {
        /// <summary>
        /// Selects how TouchInformation turns its stored samples into output: extrapolating a
        /// sample by its velocity, or reading one slot behind the newest and blending across
        /// neighbours. Update only ever creates DelayedAverage entries.
        /// </summary>
        private enum TouchInformationMode {
            VelocityInterpolation,
            DelayedAverage
        }

        /// <summary>
        /// Per-finger history kept as parallel three-slot arrays indexed by readIndex and
        /// writeIndex; Refresh advances both, and the properties read the read slot and its two
        /// neighbours.
        /// </summary>
        private class TouchInformation {
            /// <summary>
            /// None while the finger is tracked. In DelayedAverage mode an Ended or Canceled phase
            /// sets CatchUp, SetIndicesForCatchUp then sets Complete, and Update removes Complete
            /// entries at the start of its next run.
            /// </summary>
            public enum EndedStateType {
                None,
                CatchUp,
                Complete
            }

            /// <summary>
            /// If in Velocity Interpolation mode, the information from the offset index is used to 
            /// output the position and velocity information.  If in DelayedAverage mode, the 
            /// information from the read index is used to 
            /// output the position and velocity information.
            /// </summary>
            public int ReadIndex {
                get {
                    // Starts at -2 in DelayedAverage mode and reaches 0 only on the second
                    // Refresh; TouchCount uses the sign to skip entries that have no delayed
                    // sample yet.
                    return readIndex;
                }
            }

            /// <summary>
            /// The index of where the new information from Unity's touch input should be stored.
            /// </summary>
            public int WriteIndex {
                get {
                    return writeIndex;
                }
            }
            
            /// <summary>
            /// Current position of the touch, interpolated if in VelocityInterpolation mode, averaged from two indices if in DelayedAverage mode
            /// In DelayedAverage mode, this will never match the instantaneous position of the touch on the screen
            /// </summary>
            public Vector3 Position {
                get {
                    Vector2 pos;

                    if (mode == TouchInformationMode.VelocityInterpolation) {
                        // Extrapolates the stored sample forward by the time since it was taken,
                        // using the outer class's updateTime; e.g. position (100,0), velocity
                        // (500,0) and 0.02 s elapsed give (110,0).
                        float deltaTime = updateTime - time[readIndex];

                        pos = position[readIndex] + velocity[readIndex] * deltaTime;
                    }
                    else {
                        // Before the second Refresh there is no delayed sample to read, so the raw
                        // mouse position stands in.
                        if (readIndex < 0)
                            return Input.mousePosition;

                        // Began, Moved, Ended and Canceled samples are returned as stored; only
                        // Stationary samples are smoothed.
                        switch (touchPhase[readIndex]) {
                            default:
                            case TouchPhase.Moved:
                                pos = position[readIndex];
                                break;
                            case TouchPhase.Stationary:
                                // In DelayedAverage mode the read slot trails the write slot by
                                // one, so i1 holds the newest sample and i0 the sample before the
                                // read slot.
                                int i0 = IndexOffset(readIndex, -1);
                                int i1 = IndexOffset(readIndex, 1);

                                if (touchPhase[i1] == TouchPhase.Moved) {
                                    if (touchPhase[i0] == TouchPhase.Moved) {
                                        // Places the stationary sample on the line between its
                                        // moving neighbours by time; e.g. times 1.0, 1.1 and 1.3
                                        // give blend 0.1 / 0.3, about 0.33, a third of the way
                                        // from i0 to i1.
                                        float blend = (time[readIndex] - time[i0]) / (time[i1] - time[i0]);
                                        pos = Vector2.Lerp(position[i0], position[i1], blend);
                                    }
                                    else {
                                        // The older neighbour did not move, so the last Began or
                                        // Moved sample saved by Refresh serves as the start of the
                                        // blend.
                                        float blend = (time[readIndex] - lastValidTime) / (time[i1] - lastValidTime);
                                        pos = Vector2.Lerp(lastValidPosition, position[i1], blend);
                                    }
                                }
                                else {
                                    if (touchPhase[i0] == TouchPhase.Moved) {
                                        // Only the older neighbour moved, so the position is
                                        // extrapolated from it by its velocity over the gap to the
                                        // read sample's time.
                                        float deltaTime = time[readIndex] - time[i0];

                                        pos = position[i0] + velocity[i0] * deltaTime;
                                    }
                                    else {
                                        // Neither neighbour moved, so the finger is treated as
                                        // resting and the stored position is used.
                                        pos = position[readIndex];
                                    }
                                }
                                break;
                        }
                    }
                    return new Vector3(pos.x, pos.y, 0);
                }
            }
            /// <summary>
            /// Current velocity of the touch, interpolated if in VelocityInterpolation mode.  In DelayedAverage mode, this will match the 
            /// Position property, but on the delay
            /// </summary>
            public Vector3 Velocity {
                get {
                    Vector2 vel;

                    if (mode == TouchInformationMode.VelocityInterpolation) {
                        vel = velocity[readIndex];
                    }
                    else {
                        // No delayed sample exists yet, so no motion is reported.
                        if (readIndex < 0)
                            return Vector3.zero;

                        switch (touchPhase[readIndex]) {
                            case TouchPhase.Began:
                                //Return zero, because the touch has just started
                                vel = Vector2.zero;
                                break;
                            case TouchPhase.Moved:
                                vel = velocity[readIndex];
                                break;
                            case TouchPhase.Stationary:
                                int i0 = IndexOffset(readIndex, -1);
                                int i1 = IndexOffset(readIndex, 1);

                                if (touchPhase[i1] == TouchPhase.Moved) {
                                    if (touchPhase[i0] == TouchPhase.Moved) {
                                        // Uses the same time weights as Position does for this
                                        // Stationary case, so position and velocity follow the
                                        // same curve.
                                        float blend = (time[readIndex] - time[i0]) / (time[i1] - time[i0]);
                                        vel = Vector2.Lerp(velocity[i0], velocity[i1], blend);
                                    }
                                    else {
                                        float blend = (time[readIndex] - lastValidTime) / (time[i1] - lastValidTime);
                                        vel = Vector2.Lerp(lastValidVelocity, velocity[i1], blend);
                                    }
                                }
                                else {
                                    // Without a newer Moved sample the stored velocity is used;
                                    // Refresh set it to the last valid velocity when the
                                    // Stationary sample arrived.
                                    vel = velocity[readIndex];
                                }

                                break;

                            // Ended and Canceled samples report the velocity of the last Began or
                            // Moved sample.
                            default:
                                vel = lastValidVelocity;
                                break;
                        }
                    }

                    return new Vector3(vel.x, vel.y, 0);
                }
            }

            /// <summary>
            /// Indexing wraparound helper function
            /// </summary>
            private int IndexOffset(int index, int offset) {
                // Offsets go through Math.Wrap with bounds 0 and 3, matching the three-slot
                // arrays; the properties pass -1 and +1 to reach the older and newer neighbours of
                // a slot.
                return Math.Wrap(index + offset, 0, 3);
            }

            /// <summary>
            /// Call this to cancel out the smoothing-out effects.  This will make it so the touch information
            /// matches where the touch really is, in the next frame.  Useful when the touch is released.
            /// </summary>
            public void SetIndicesForCatchUp() {
                // Moves the read slot onto the newest sample, which holds the Ended or Canceled
                // phase, so TouchEnded reports true this frame; Complete makes the next Update
                // remove the entry.
                readIndex = writeIndex;
                endedState = TouchInformation.EndedStateType.Complete;
            }
                                    
            /// <summary>
            /// Mimics the Input.GetTouch "phase" information, but on the delay
            /// </summary>
            public bool TouchBegan {
                get {
                    if (readIndex < 0)
                        return false;

                    return touchPhase[readIndex] == TouchPhase.Began;
                }
            }
            
            /// <summary>
            /// Mimics the Input.GetTouch "phase" information, but on the delay
            /// </summary>
            public bool TouchActive {
                get {
                    if (readIndex < 0)
                        return false;

                    // Ended and Canceled count as inactive, and unwritten slots start as Canceled.
                    switch (touchPhase[readIndex]) {
                        case TouchPhase.Began:
                        case TouchPhase.Moved:
                        case TouchPhase.Stationary:
                            return true;

                        default:
                            return false;
                    }
                }
            }
            
            /// <summary>
            /// Mimics the Input.GetTouch "phase" information, but on the delay
            /// </summary>
            public bool TouchEnded {
                get {
                    if (readIndex < 0)
                        return false;

                    if (touchPhase[readIndex] == TouchPhase.Ended || touchPhase[readIndex] == TouchPhase.Canceled)
                        return true;

                    return false;
                }
            }

            public float TouchPressure {
                get {
                    if (readIndex < 0)
                        return 0f;

                    return pressure[readIndex];
                }
            }

            public float TouchPressureMax {
                get {
                    if (readIndex < 0)
                        return 0f;

                    return pressureMax[readIndex];
                }
            }

            /// <summary>
            /// Stores one frame of Unity touch data; Update calls it once per frame for each entry
            /// whose EndedState is None and whose finger ID still appears in Input.touches.
            /// </summary>
            public void Refresh(Touch touch) {
                int oldReadIndex = 0;

                fingerID = touch.fingerId;

                // In VelocityInterpolation mode both indices stay at 0 and only the previous
                // slot's phase is updated; the DelayedAverage branch advances the ring.
                if (mode == TouchInformationMode.VelocityInterpolation) {
                    touchPhase[IndexOffset(writeIndex, -1)] = touchPhase[writeIndex];
                }
                else {
                    oldReadIndex = readIndex;

                    // Indices below zero count up instead of wrapping. From the constructor's -2
                    // and -1, the first call gives read -1 and write 0, and the second gives read
                    // 0 and write 1; after that, read trails write by one slot.
                    if (readIndex < 0)
                        readIndex++;
                    else
                        readIndex = IndexOffset(readIndex, 1);

                    if (writeIndex < 0)
                        writeIndex++;
                    else
                        writeIndex = IndexOffset(writeIndex, 1);

                    // The new slot gets this frame's phase here; the switch below fills in its
                    // time, position and velocity.
                    touchPhase[writeIndex] = touch.phase;
                }

                // Before the slot that was being read falls behind, a Began or Moved sample from
                // it is saved as the last valid one; the Stationary blends and the Ended velocity
                // fall back on it.
                if (oldReadIndex >= 0) {
                    switch (touchPhase[oldReadIndex]) {
                        case TouchPhase.Began:
                        case TouchPhase.Moved:
                            //Store last valid information for touch
                            lastValidTime = time[oldReadIndex];
                            lastValidPosition = position[oldReadIndex];
                            lastValidVelocity = velocity[oldReadIndex];
                            break;
                    }
                }
                
                switch (touch.phase) {
                    case TouchPhase.Began:
                        time[writeIndex] = Time.unscaledTime;
                        position[writeIndex] = touch.position;
                        // A new touch starts with zero velocity.
                        velocity[writeIndex] = Vector2.zero;
                        break;

                    case TouchPhase.Stationary:
                        if (mode == TouchInformationMode.VelocityInterpolation) {
                            // In VelocityInterpolation mode a Stationary sample is stored only
                            // when the previous phase was also Stationary.
                            if (touchPhase[IndexOffset(writeIndex, -1)] == TouchPhase.Stationary) {
                                time[writeIndex] = Time.unscaledTime;
                                position[writeIndex] = touch.position;
                                velocity[writeIndex] = Vector2.zero;
                            }
                        }
                        else {
                            time[writeIndex] = Time.unscaledTime;
                            position[writeIndex] = touch.position;
                            // Stationary samples carry the last valid velocity forward, so
                            // Velocity stays continuous while the finger pauses.
                            velocity[writeIndex] = lastValidVelocity;
                        }
                        break;

                    case TouchPhase.Moved:
                        time[writeIndex] = Time.unscaledTime;
                        position[writeIndex] = touch.position;
                        // Velocity in pixels per second from Unity's per-touch deltas; e.g. a
                        // delta of (12,0) over 0.016 s gives (750,0). A zero delta or zero time
                        // reuses the last valid velocity instead of dividing by zero or reporting
                        // a stop.
                        if (touch.deltaTime > 0f && touch.deltaPosition.magnitude > 0f) 
                            velocity[writeIndex] = touch.deltaPosition / touch.deltaTime;
                        else
                            velocity[writeIndex] = lastValidVelocity;
                        break;

                    case TouchPhase.Ended:
                    case TouchPhase.Canceled:
                        time[writeIndex] = Time.unscaledTime;
                        position[writeIndex] = touch.position;
                        velocity[writeIndex] = lastValidVelocity;

                        // A DelayedAverage entry needs one more frame for its read slot to reach
                        // this Ended sample, hence CatchUp instead of Complete.
                        if (mode == TouchInformationMode.VelocityInterpolation) {
                            endedState = TouchInformation.EndedStateType.Complete;
                        }
                        else {
                            endedState = TouchInformation.EndedStateType.CatchUp;
                        }
                        break;
                }

                // Pressure is stored for every phase, so TouchPressure has the same one-frame
                // delay as position.
                pressure[writeIndex] = touch.pressure;
                pressureMax[writeIndex] = touch.maximumPossiblePressure;
            }

            public int FingerID {
                get {
                    return fingerID;
                }
            }

            public TouchInformation.EndedStateType EndedState {
                get {
                    return endedState;
                }
            }
                        
            private TouchInformationMode mode;
            private int fingerID;
            private int readIndex;
            private int writeIndex;

            private TouchInformation.EndedStateType endedState;

            /// <summary>
            /// Time of the last Began or Moved sample, used as the start of a blend when the older
            /// neighbour did not move.
            /// </summary>
            private float lastValidTime;

            private float[] time = new float[3];
            /// <summary>
            /// Slots start as Canceled, so a neighbour that has never been written does not count
            /// as Moved in the Stationary blends.
            /// </summary>
            private TouchPhase[] touchPhase = new TouchPhase[] { TouchPhase.Canceled, TouchPhase.Canceled, TouchPhase.Canceled };
            private Vector2[] velocity = new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero };
            private Vector2[] position = new Vector2[] { Vector2.zero, Vector2.zero, Vector2.zero };
            private float[] pressure = new float[3];
            private float[] pressureMax = new float[3];

            //For Catch Up On End
            private Vector2 lastValidPosition = Vector2.zero;
            private Vector2 lastValidVelocity = Vector2.zero;

            public TouchInformation(Touch touch, TouchInformationMode mode) {
                this.mode = mode;

                fingerID = touch.fingerId;
                endedState = EndedStateType.None;

                lastValidVelocity = Vector2.zero;

                // VelocityInterpolation reads and writes one slot; DelayedAverage starts both
                // indices below zero so the first two Refresh calls fill the ring before any
                // output is read.
                if (this.mode == TouchInformationMode.VelocityInterpolation) {
                    readIndex = 0;
                    writeIndex = 0;
                }
                else {
                    readIndex = -2;
                    writeIndex = -1;
                }
            }
        }

        /// <summary>
        /// One entry per tracked finger, in the same order as Input.touches whenever their counts
        /// match. It is static, so it is shared by all instances.
        /// </summary>
        private static List<TouchInformation> touchInformation = new List<TouchInformation>();

        /// <summary>
        /// Mouse positions recorded by Update each frame; their difference gives the mouse
        /// velocity.
        /// </summary>
        private static Vector3 currMousePosition = Vector3.zero;
        private static Vector3 lastMousePosition = Vector3.zero;
        /// <summary>
        /// Position where the current press began; Update sets it on TouchBegan and keeps it on the
        /// mouse while nothing is pressed.
        /// </summary>
        private static Vector3 startPosition = Vector3.zero;

        private static bool useTouches = false;

        /// <summary>
        /// Time.unscaledTime at the start of the latest Update, used by Position to extrapolate in
        /// VelocityInterpolation mode.
        /// </summary>
        private static float updateTime = 0f;

        /// <summary>
        /// Finger IDs claimed through LogUsedFingerID; Update drops IDs whose touch is no longer
        /// tracked.
        /// </summary>
        private static HashSet<int> usedFingerIDs = new HashSet<int>();

        public static bool UseTouches {
            get {
                return useTouches;
            }

            set {
                useTouches = value;
            }
        }

        /// <summary>
        /// Touch mode needs both device support and the UseTouches switch; otherwise every query
        /// falls back to the mouse.
        /// </summary>
        private bool TouchControlsEnabled() {
            bool touchAvailable = Input.touchSupported;

            return touchAvailable && useTouches;
        }

        /// <summary>
        /// Mimics the Input.TouchCount property
        /// </summary>
        public int TouchCount {
            get {
                if (TouchControlsEnabled()) {
                    // Counts only entries that have a delayed sample to show, so a finger is left
                    // out during the frame it first appears.
                    int count = 0;
                    for (int i = 0; i < touchInformation.Count; i++) {
                        if (touchInformation[i].ReadIndex >= 0)
                            count++;
                    }
                    return count;
                }
                else {
                    // GetMouseButtonDown is checked too, so the press frame counts. Holding either
                    // Alt key reports two touches.
                    if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0)) {
                        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                            return 2;
                        else
                            return 1;
                    }
                    else
                        return 0;
                }
            }
        }

        /// <summary>
        /// Mimics the Input.TouchCount property, except it isn't the count of touches in 
        /// the ZALVATIAInput.TouchCount index anymore.
        /// </summary>
        public int TouchCountRaw {
            get {
                // Also counts entries not yet readable and those catching up after the finger
                // lifted.
                if (TouchControlsEnabled())
                    return touchInformation.Count;
                else
                    return TouchCount;
            }
        }

        /// <summary>
        /// Mimics Input.Touch.fingerID with Touches.  With the mouse, it will simply return
        /// values 0-N like the index argument.  Instead of accessing the 'fingerID' 
        /// variable from the TouchInformation class, this retrieves this value and is 
        /// thus subject to the ZALVATIAInput.TouchCount output, not the TouchCountRaw property.
        /// </summary>

        public int FingerID(int index = 0) {
            // An index past the list returns -1; with the mouse the index itself is returned.
            if (TouchControlsEnabled()) {
                if (index < touchInformation.Count)
                    return touchInformation[index].FingerID;
                else
                    return -1;
            }
            else {
                return index;
            }
        }

        #region Touch Controls

        /// <summary>
        /// Mimics Input.GetMouseButtonDown
        /// </summary>
        /// <param name="index">0+ is a specific finger</param>
        public bool TouchBegan(int index = 0) {
            if (TouchControlsEnabled()) {
                if (index < touchInformation.Count)
                    return touchInformation[index].TouchBegan;
                else
                    return false;
            }
            else {
                // With the mouse, the index selects a mouse button rather than a finger.
                return Input.GetMouseButtonDown(index);
            }
        }

        /// <summary>
        /// Mimics Input.GetMouseButtonUp
        /// </summary>
        /// <param name="index">0+ is a specific finger</param>
        public bool TouchEnded(int index = 0) {
            if (TouchControlsEnabled()) {
                if (index < touchInformation.Count)
                    return touchInformation[index].TouchEnded;
                else
                    return false;
            }
            else {
                return Input.GetMouseButtonUp(index);
            }
        }

        /// <summary>
        /// Mimics Input.GetMouseButton.
        /// </summary>
        /// <param name="index">0+ is a specific finger</param>
        public bool TouchActive(int index = 0) {
            if (TouchControlsEnabled()) {
                if (index < touchInformation.Count)
                    return touchInformation[index].TouchActive;
                else
                    return false;
            }
            else {
                return Input.GetMouseButton(index);
            }
        }

        /// <summary>
        /// Starting position the TouchBegan event occurred
        /// </summary>
        public Vector3 TouchStartPosition(int index = 0) {
            // Update stores one start position, taken from index 0, so the result does not depend
            // on index.
            return startPosition;
        }

        /// <summary>
        /// Retrieves a filtered position of where the input is occurring given an index
        /// </summary>
        /// <param name="index">0+ is a specific finger</param>
        public Vector3 TouchPosition(int index = 0) {
            if (TouchControlsEnabled()) {
                // An index beyond the tracked fingers falls back to the mouse position.
                if (index < touchInformation.Count)
                    return touchInformation[index].Position;
                else
                    return currMousePosition;
            }
            else {
                if (index == 0)
                    return currMousePosition;
                else {
                    // For a second simulated finger the sum below reduces to the screen centre; on
                    // a 1920×1080 screen it returns (960,540) wherever the mouse is.
                    Vector2 touchApproximation = new Vector2(Screen.width, Screen.height);

                    return currMousePosition + new Vector3(touchApproximation.x / 2f - currMousePosition.x, touchApproximation.y / 2f - currMousePosition.y, 0f);
                }
            }
        }

        /// <summary>
        /// Retrieves a filtered velocity of where the input is occurring given an index
        /// </summary>
        /// <param name="index">0+ is a specific finger</param>
        public Vector3 TouchVelocity(int index = 0) {
            if (TouchControlsEnabled()) {
                if (index < touchInformation.Count)
                    return touchInformation[index].Velocity;
                else
                    return Vector3.zero;
            }
            else {
                // Mouse velocity is the displacement since the last Update over the unscaled frame
                // time; e.g. 10 pixels in 0.02 s gives 500 pixels per second.
                if (index == 0)
                    return (currMousePosition - lastMousePosition) / Time.unscaledDeltaTime;
                else
                    return Vector3.zero;
            }
        }

        public float TouchPressure(int index = 0) {
            if (TouchControlsEnabled()) {
                if (index < touchInformation.Count)
                    return touchInformation[index].TouchPressure;
                else
                    return 0f;
            }
            else {
                //If mouse is pressed and AltGr is pressed, return 1.  Otherwise, return 0
                if (Input.GetMouseButton(index) && Input.GetKey(KeyCode.AltGr))
                    return 1f;
                else
                    return 0f;
            }
        }

        public float TouchPressureMax(int index = 0) {
            if (TouchControlsEnabled()) {
                if (index < touchInformation.Count)
                    return touchInformation[index].TouchPressureMax;
                else
                    return 1f;
            }
            else {
                // The mouse reports a maximum of 1, matching the 1 that TouchPressure gives with
                // AltGr held.
                return 1f;
            }
        }

        /// <summary>
        /// Marks a fingerID as used.  Used fingerIDs are kept only while their touch is still tracked.
        /// </summary>
        public void LogUsedFingerID(int fingerID) {
            usedFingerIDs.Add(fingerID);
        }

        /// <summary>
        /// Returns wether or not a fingerID was used this frame
        /// </summary>
        public bool GetIsUsedFingerID(int fingerID) {
            return usedFingerIDs.Contains(fingerID);
        }
        #endregion

        //Initializes mouse start position
        void OnEnable() {
            // Seeds the previous mouse position and runs one Update, so the first queries after
            // enabling see current data instead of zeros.
            lastMousePosition = Input.mousePosition;
            Update();
        }

        private void Update() {
            // Recorded first so every Position read this frame extrapolates to the same time.
            updateTime = Time.unscaledTime;

            if (TouchControlsEnabled()) {
                Touch[] touches = Input.touches;

                #region Remove all "Complete" Phases
                // Entries set to Complete during the previous Update are removed before anything
                // else; i-- keeps the loop on the entry that shifted into the freed index.
                for (int i = 0; i < touchInformation.Count; i++) {
                    if (touchInformation[i].EndedState == TouchInformation.EndedStateType.Complete) {
                        touchInformation.RemoveAt(i--);
                    }
                }
                #endregion

                #region Add new fingerIDs
                for (int i = 0; i < touches.Length; i++) {
                    // A finger ID already in the list keeps its history; only unseen IDs get a new
                    // DelayedAverage entry.
                    TouchInformation existingTouchInfo = touchInformation.Find(x => x.FingerID == touches[i].fingerId);

                    if (existingTouchInfo == null) {
                        touchInformation.Add(new TouchInformation(touches[i], TouchInformationMode.DelayedAverage));
                    }
                }
                #endregion

                #region Match Order of Input.GetTouch with internal finger ID order
                // Runs only when every tracked entry has a matching touch; entries still catching
                // up make the counts differ, and the order is left as is that frame. Each pass
                // swaps the entry for touches[i] into index i, so an index in the query methods
                // names the same finger as Input.GetTouch.
                if (touchInformation.Count > 1 && touchInformation.Count == touches.Length) {
                    for (int i = 0; i < touchInformation.Count - 1; i++) {
                        if (touchInformation[i].FingerID != touches[i].fingerId) {
                            for (int j = i + 1; j < touchInformation.Count; j++) {
                                if (touchInformation[j].FingerID == touches[i].fingerId) {
                                    TouchInformation temp = touchInformation[i];
                                    touchInformation[i] = touchInformation[j];
                                    touchInformation[j] = temp;
                                    break;
                                }
                            }
                        }
                    }
                }
                #endregion

                HashSet<int> checkedFingerIDs = new HashSet<int>();

                #region Update Touch Information
                for (int i = 0; i < touchInformation.Count; i++) {
                    switch (touchInformation[i].EndedState) {
                        case TouchInformation.EndedStateType.None:
                            // An entry whose finger is missing from Input.touches this frame is
                            // left unchanged.
                            int touchIndex = Array.FindIndex(touches, 0, x => x.fingerId == touchInformation[i].FingerID);

                            if (touchIndex != -1) {
                                touchInformation[i].Refresh(touches[touchIndex]);
                            }
                            break;

                        case TouchInformation.EndedStateType.CatchUp:
                            // Entries that saw Ended or Canceled last frame are not refreshed;
                            // they only move their read slot onto that final sample.
                            touchInformation[i].SetIndicesForCatchUp();
                            break;
                    }

                    // Keeps a used ID only while its entry is still in the list, so IDs of removed
                    // touches are forgotten.
                    if (usedFingerIDs.Contains(touchInformation[i].FingerID))
                        checkedFingerIDs.Add(touchInformation[i].FingerID);
                }
                #endregion

                usedFingerIDs = checkedFingerIDs;
            }
            else {
                // With the mouse, used IDs are cleared once button 0 is up.
                if (!TouchActive())
                    usedFingerIDs.Clear();
            }

            // Mouse positions are updated in touch mode too, because TouchPosition falls back to
            // currMousePosition for unknown indices.
            lastMousePosition = currMousePosition;
            currMousePosition = Input.mousePosition;

            // Uses index 0 only: a new press captures its filtered position, and while nothing is
            // held the start follows the mouse.
            if (TouchBegan())
                startPosition = TouchPosition();
            else if (!TouchActive())
                startPosition = currMousePosition;
        }
    }
}
