/*
 * UIRoot sits at the top of a UI element tree. It keeps every enabled root in a shared static
 * list, lays out its subtree on frames when it is flagged, and routes touch input to the elements
 * under it. UpdateUI sets up the UI camera from the aspect-corrected reference size, runs Measure
 * and Arrange on the root, drains the measure and arrange queues twice, then renders; a modal root
 * also sizes a collision plane. Input runs in two phases: static ProcessInputs has every active
 * root add raycast hits to one shared list, sorts that list, and then lets each root process the
 * same list. A captured control gets click, drag, leave and release callbacks from per-element
 * delegate dictionaries, and the static inputRoot lets one non-modal root at a time own a touch.
 */
using UnityEngine;
using System.Collections.Generic;

using ZALVATIA;
using ScrollBarVisibility = UIScrollViewer.ScrollBarVisibilityType;

/// <summary>
/// Child, inherited from UIDecorator, is the element that the modal cancel checks and the
/// collision-plane sizing refer to.
/// </summary>
public class UIRoot : UIDecorator
{
	/// <summary>
	/// CalculateRootLayers uses this as a bit index (1 &lt;&lt; layer), so it needs to stay within
	/// 0..31 to fit the int mask.
	/// </summary>
	[SerializeField] protected int layer;
	[SerializeField] protected float minimumSize = 640f;

	/// <summary>
	/// This is the distance, passed through UIUtility.AdjustForDefinition, that a touch must travel
	/// over a scroll viewer before input moves from the captured control to that viewer.
	/// </summary>
	[SerializeField] protected float scrollTolerance = 25f;

	/// <summary>
	/// When this is null, ActiveCamera falls back to Camera.main, but UpdateUI reconfigures the
	/// camera only when it is this field.
	/// </summary>
	[SerializeField] protected Camera cameraUI;
	[SerializeField] protected bool modal;
	/// <summary>
	/// When set, OnEnable runs UpdateUI at once instead of waiting for the next Update.
	/// </summary>
	[SerializeField] protected bool updateOnEnable;
	/// <summary>
	/// Modal roots skip any root with this set when they work out their own z depth.
	/// </summary>
	[SerializeField] protected bool excludeFromModalDepth;
	/// <summary>
	/// Only LateUpdate reads this, and only in play mode with a UI camera assigned.
	/// </summary>
	[SerializeField] protected bool viewportClipAdjust;
	/// <summary>
	/// When set, UpdateUI keeps the camera's current local z instead of forcing -400.
	/// </summary>
	[SerializeField] protected bool preserveCameraZ;
	/// <summary>
	/// Lets any touch count above zero latch input, and adds a ray for each indexed touch in
	/// CollectRaycastHits.
	/// </summary>
	[SerializeField] protected bool allowMultiTouch = false;

	/// <summary>
	/// This is set by Activate and Deactivate. It can differ from the GameObject's active state
	/// when those are called with setActiveState false.
	/// </summary>
	bool deactivated;

	/// <summary>
	/// Roots are listed in the order they were enabled. That order decides which root processes
	/// input first each frame.
	/// </summary>
	static List<UIRoot> activeUIRoots = new List<UIRoot>();
	/// <summary>
	/// This is the non-modal root that currently owns a touch. While it is set, other non-modal
	/// roots do not capture new controls, but modal roots still do.
	/// </summary>
	static UIRoot inputRoot = null;

	/// <summary>
	/// It starts true so that the first Update lays out the tree.
	/// </summary>
	bool requiresUpdate = true;

	//============================================================================================
	// UIRoot input handling
	//============================================================================================

	bool processInput;
	/// <summary>
	/// This plane runs through the captured control and faces along its forward axis. It gives drag
	/// and leave points even after the ray stops hitting the control.
	/// </summary>
	Plane inputPlane = new Plane();
	Vector3 inputInitialPosition = Vector3.zero;	//touch position when hit
	Vector3 inputInitialHitPoint = Vector3.zero;	//where the control was first hit
	UIElement inputControl;

	/// <summary>
	/// Each map holds a multicast TouchEventHandler per element. The maps are created on first add,
	/// and an entry is removed once its last handler is gone.
	/// </summary>
	Dictionary<UIElement, System.Delegate> onClickEvents;
	Dictionary<UIElement, System.Delegate> onReleaseEvents;
	Dictionary<UIElement, System.Delegate> onLeaveEvents;
	Dictionary<UIElement, System.Delegate> onDragEvents;

	/// <summary>
	/// This list is shared by all roots and is cleared and refilled on every ProcessInputs call.
	/// </summary>
	static List<UIRaycastHit> raycastHits = new List<UIRaycastHit>();

	public delegate void TouchEventHandler(Vector2 touchPosition);

	public event System.Action<UIRoot> onModalCancelClickEvent;
	public event System.Action<UIRoot> onModalCancelReleaseEvent;

	public static List<UIRoot> ActiveUIRoots
	{
		get {
			return activeUIRoots;
		}
	}

	/// <summary>
	/// Null handlers are skipped. Each non-null handler goes through its Add method, which turns
	/// away a handler whose declaring type is already registered.
	/// </summary>
	public void InstallTouchEventsForElement(UIElement element, TouchEventHandler onClick, TouchEventHandler onRelease, TouchEventHandler onLeave, TouchEventHandler onDrag)
	{
		if (element != null) {
            if (onClick != null) {
                AddClickEvent(element, onClick);
            }
            if (onRelease != null) {
                AddReleaseEvent(element, onRelease);
            }
            if (onLeave != null) {
                AddLeaveEvent(element, onLeave);
            }
            if (onDrag != null) {
                AddDragEvent(element, onDrag);
            }
        }
	}

	public void RemoveTouchEventsForElement(UIElement element, TouchEventHandler onClick, TouchEventHandler onRelease, TouchEventHandler onLeave, TouchEventHandler onDrag)
	{
		if (element != null) {
            if (onClick != null) {
                RemoveClickEvent(element, onClick);
            }
            if (onRelease != null) {
                RemoveReleaseEvent(element, onRelease);
            }
            if (onLeave != null) {
                RemoveLeaveEvent(element, onLeave);
            }
            if (onDrag != null) {
                RemoveDragEvent(element, onDrag);
            }
        }
	}

	/// <summary>
	/// A handler is turned away if its method comes from the same declaring type as any handler
	/// already on this element. For example, after a handler from class A is added, a second A
	/// handler, even from another instance, returns early, while a handler from class B is
	/// combined.
	/// </summary>
	public void AddClickEvent(UIElement element, TouchEventHandler del)
    {
        if (element != null) {
            if (onClickEvents == null) {
                onClickEvents = new Dictionary<UIElement, System.Delegate>();
            }

            // A null placeholder entry is stored first so that the indexer reads below can't throw
            // KeyNotFoundException.
            if (!onClickEvents.ContainsKey(element)) {
                onClickEvents.Add(element, null);
            }

            if (onClickEvents[element] != null) {
                var invocationList = onClickEvents[element].GetInvocationList();
                for (var i = 0; i < invocationList.Length; i++) {
                    if (del.Method.DeclaringType == invocationList[i].Method.DeclaringType) {
                        return;
                    }
                }
            }

            onClickEvents[element] = (TouchEventHandler)System.Delegate.Combine(onClickEvents[element], del);
        }
    }

    /// <summary>
    /// Same one-handler-per-declaring-type rule as AddClickEvent, applied to release handlers.
    /// </summary>
    public void AddReleaseEvent(UIElement element, TouchEventHandler del)
    {
        if (element != null) {
            if (onReleaseEvents == null) {
                onReleaseEvents = new Dictionary<UIElement, System.Delegate>();
            }

            if (!onReleaseEvents.ContainsKey(element)) {
                onReleaseEvents.Add(element, null);
            }

            if (onReleaseEvents[element] != null) {
                var invocationList = onReleaseEvents[element].GetInvocationList();
                for (var i = 0; i < invocationList.Length; i++) {
                    if (del.Method.DeclaringType == invocationList[i].Method.DeclaringType) {
                        return;
                    }
                }
            }

            onReleaseEvents[element] = (TouchEventHandler)System.Delegate.Combine(onReleaseEvents[element], del);
        }
    }

    /// <summary>
    /// Same one-handler-per-declaring-type rule as AddClickEvent, applied to leave handlers.
    /// </summary>
    public void AddLeaveEvent(UIElement element, TouchEventHandler del)
    {
        if (element != null) {
            if (onLeaveEvents == null) {
                onLeaveEvents = new Dictionary<UIElement, System.Delegate>();
            }

            if (!onLeaveEvents.ContainsKey(element)) {
                onLeaveEvents.Add(element, null);
            }

            if (onLeaveEvents[element] != null) {
                var invocationList = onLeaveEvents[element].GetInvocationList();
                for (var i = 0; i < invocationList.Length; i++) {
                    if (del.Method.DeclaringType == invocationList[i].Method.DeclaringType) {
                        return;
                    }
                }
            }

            onLeaveEvents[element] = (TouchEventHandler)System.Delegate.Combine(onLeaveEvents[element], del);
        }
    }

    /// <summary>
    /// Same one-handler-per-declaring-type rule as AddClickEvent, applied to drag handlers.
    /// </summary>
    public void AddDragEvent(UIElement element, TouchEventHandler del)
    {
        if (element != null) {
            if (onDragEvents == null) {
                onDragEvents = new Dictionary<UIElement, System.Delegate>();
            }

            if (!onDragEvents.ContainsKey(element)) {
                onDragEvents.Add(element, null);
            }

            if (onDragEvents[element] != null) {
                var invocationList = onDragEvents[element].GetInvocationList();
                for (var i = 0; i < invocationList.Length; i++) {
                    if (del.Method.DeclaringType == invocationList[i].Method.DeclaringType) {
                        return;
                    }
                }
            }

            onDragEvents[element] = (TouchEventHandler)System.Delegate.Combine(onDragEvents[element], del);
        }
    }

	/// <summary>
	/// Delegate.Remove takes out the last matching occurrence. When nothing is left, the key is
	/// dropped so that a later add starts fresh. Once the dictionary exists, a null element makes
	/// ContainsKey throw.
	/// </summary>
	public void RemoveClickEvent(UIElement element, TouchEventHandler del)
	{
		if (onClickEvents != null && onClickEvents.ContainsKey(element)) {
			onClickEvents[element] = (TouchEventHandler)System.Delegate.Remove(onClickEvents[element], del);
			if (onClickEvents[element] == null) {
				onClickEvents.Remove(element);
			}
		}
	}

	/// <summary>
	/// Mirrors RemoveClickEvent for release handlers.
	/// </summary>
	public void RemoveReleaseEvent(UIElement element, TouchEventHandler del)
	{
		if (onReleaseEvents != null && onReleaseEvents.ContainsKey(element)) {
			onReleaseEvents[element] = (TouchEventHandler)System.Delegate.Remove(onReleaseEvents[element], del);
			if (onReleaseEvents[element] == null) {
				onReleaseEvents.Remove(element);
			}
		}
	}

	/// <summary>
	/// Mirrors RemoveClickEvent for leave handlers.
	/// </summary>
	public void RemoveLeaveEvent(UIElement element, TouchEventHandler del)
	{
		if (onLeaveEvents != null && onLeaveEvents.ContainsKey(element)) {
			onLeaveEvents[element] = (TouchEventHandler)System.Delegate.Remove(onLeaveEvents[element], del);
			if (onLeaveEvents[element] == null) {
				onLeaveEvents.Remove(element);
			}
		}
	}

	/// <summary>
	/// Mirrors RemoveClickEvent for drag handlers.
	/// </summary>
	public void RemoveDragEvent(UIElement element, TouchEventHandler del)
	{
		if (onDragEvents != null && onDragEvents.ContainsKey(element)) {
			onDragEvents[element] = (TouchEventHandler)System.Delegate.Remove(onDragEvents[element], del);
			if (onDragEvents[element] == null) {
				onDragEvents.Remove(element);
			}
		}
	}

	/// <summary>
	/// Invokes the element's combined handlers in the order they were added, passing the position
	/// in the control's local coordinates. It does nothing when none are registered.
	/// </summary>
	void SendClickEvent(UIElement element, Vector2 touchPosition)
	{
		if (onClickEvents != null && onClickEvents.ContainsKey(element)) {
			TouchEventHandler e = (TouchEventHandler)onClickEvents[element];
			if (e != null) {
				e(touchPosition);
			}
		}
	}

	/// <summary>
	/// Same lookup-and-invoke pattern as SendClickEvent, for release handlers.
	/// </summary>
	void SendReleaseEvent(UIElement element, Vector2 touchPosition)
	{
		if (onReleaseEvents != null && onReleaseEvents.ContainsKey(element)) {
			TouchEventHandler e = (TouchEventHandler)onReleaseEvents[element];
			if (e != null) {
				e(touchPosition);
			}
		}
	}

	void SendLeaveEvent(UIElement element, Vector2 touchPosition)
	{
		if (onLeaveEvents != null && onLeaveEvents.ContainsKey(element)) {
			TouchEventHandler e = (TouchEventHandler)onLeaveEvents[element];
			if (e != null) {
				e(touchPosition);
			}
		}
	}

	void SendDragEvent(UIElement element, Vector2 touchPosition)
	{
		if (onDragEvents != null && onDragEvents.ContainsKey(element)) {
			TouchEventHandler e = (TouchEventHandler)onDragEvents[element];
			if (e != null) {
				e(touchPosition);
			}
		}
	}

	//============================================================================================
	// End of UIRoot input handling
	//============================================================================================

	public static bool IsModalActive()
	{
		// Returns true as soon as any enabled root is modal.
		for (int i = 0; i < activeUIRoots.Count; i++) {
			if (activeUIRoots[i].Modal) {
				return true;
			}
		}

		return false;
	}

	public static List<UIRoot> GetActiveModalRoots()
	{
		// Builds a new list on each call, in the order of activeUIRoots.
		List<UIRoot> modalRoots = new List<UIRoot>();

		for (int i = 0; i < activeUIRoots.Count; i++) {
			if (activeUIRoots[i].Modal) {
				modalRoots.Add(activeUIRoots[i]);
			}
		}

		return modalRoots;
	}

	public bool Deactivated
	{
		get {
			return deactivated;
		}
	}

	public int Layer
	{
		get {
			return layer;
		}
		set {
			// previousLayer is assigned after NotifyPropertyChanged, so anything that runs during
			// the notification still sees the old value through PreviousLayer.
			if (layer != value) {
				layer = value;
				NotifyPropertyChanged("Layer");
				previousLayer = layer;
			}
		}
	}

	public int PreviousLayer
	{
		get {
			return previousLayer;
		}
	}

	public Camera CameraUI
	{
		get {
			return cameraUI;
		}
		set {
			if (cameraUI != value) {
				cameraUI = value;
				NotifyPropertyChanged("CameraUI");
			}
		}
	}

	public bool Modal
	{
		get {
			return modal;
		}
		set {
			if (modal != value) {
				modal = value;
				NotifyPropertyChanged("Modal");
			}
		}
	}

	public float MinimumSize
	{
		get {
			return minimumSize;
		}
		set {
			if (minimumSize != value) {
				minimumSize = value;
				NotifyPropertyChanged("MinimumSize");
			}
		}
	}

	public float ScrollTolerance
	{
		get {
			return scrollTolerance;
		}
		set {
			if (scrollTolerance != value) {
				scrollTolerance = value;
				NotifyPropertyChanged("ScrollTolerance");
			}
		}
	}

	public bool UpdateOnEnable
	{
		get {
			return updateOnEnable;
		}
		set {
			if (updateOnEnable != value) {
				updateOnEnable = value;
				NotifyPropertyChanged("UpdateOnEnable");
			}
		}
	}

	public bool ExcludeFromModalDepth
	{
		get {
			return excludeFromModalDepth;
		}
		// Unlike most setters here, this one sends no notification; the change takes effect the
		// next time a modal root recalculates its z-index.
		set {
			excludeFromModalDepth = value;
		}
	}

	public bool AllowMultiTouch
	{
		get {
			return allowMultiTouch;
		}
		// This sends no notification, but CollectRaycastHits and ProcessInput read it on every
		// call, so the change applies on the next input pass.
		set {
			allowMultiTouch = value;
		}
	}

	public bool ViewportClipAdjust
	{
		get {
			return viewportClipAdjust;
		}
		set {
			if (viewportClipAdjust != value) {
				viewportClipAdjust = value;
				NotifyPropertyChanged("ViewportClipAdjust");
			}
		}
	}

	public bool PreserveCameraZ
	{
		get {
			return preserveCameraZ;
		}
		set {
			if (preserveCameraZ != value) {
				preserveCameraZ = value;
				NotifyPropertyChanged("PreserveCameraZ");
			}
		}
	}

	/// <summary>
	/// Write-only. Setting it true makes the next Update run UpdateUI.
	/// </summary>
	public bool RequiresUpdate
	{
		set {
			requiresUpdate = value;
		}
	}

	public UIElement InputControl
	{
		get {
			return inputControl;
		}
	}

	/// <summary>
	/// The control is replaced only while one is already captured. It also requires either a modal
	/// root or a new control whose Root is the current inputRoot. On a non-modal root, a null
	/// argument throws when Root is read.
	/// </summary>
	public void SwitchInputControl(UIElement newInputControl)
	{
		if (modal || newInputControl.Root == inputRoot) {
			if (inputControl) {
				inputControl = newInputControl;
			}
		}
	}

	/// <summary>
	/// This clears the static inputRoot no matter which root owns it.
	/// </summary>
	public void ClearInput()
	{
		processInput = false;
		inputControl = null;
		inputRoot = null;
	}

	public override string ToString()
	{
		// Formats the object's name, its transform root's name and its instance ID.
		return name + " : " + transform.root.name + " " + GetInstanceID();
	}
		
	//============================================================================================
	// UIRoot Implementation
	//============================================================================================

	LinkedList<UIElement> measureQueue = new LinkedList<UIElement>();
	/// <summary>
	/// Elements are held here until UpdateUI drains them. Each element's MeasureQueueNode or
	/// ArrangeQueueNode points at its node while it is queued.
	/// </summary>
	LinkedList<UIElement> arrangeQueue = new LinkedList<UIElement>();

	public LinkedList<UIElement> MeasureQueue
	{
		get {
			return measureQueue;
		}
	}

	public LinkedList<UIElement> ArrangeQueue
	{
		get {
			return arrangeQueue;
		}
	}

	/// <summary>
	/// -1 means unset; Awake copies the serialized layer into it.
	/// </summary>
	int previousLayer = -1;

	protected override void Awake()
	{
		base.Awake();

		// The flag bit is static on UIElement, so the Layer and Modal subscribers are registered
		// once for all UIRoot instances, and each call receives the root that changed as x.
		if ((UIElement.propertyChangedSubscriberFlags & UIElement.PropertyChangedSubscriberFlags.UIRoot) == 0) {
			new PropertyChangedSubscriber<UIRoot>("Layer").Do(x => {
				x.TraverseApplyLayer();
				previousLayer = layer;
			});

			new PropertyChangedSubscriber<UIRoot>("Modal").Do(x => {
				x.CalculateModalZIndex();
			});

			UIElement.propertyChangedSubscriberFlags |= UIElement.PropertyChangedSubscriberFlags.UIRoot;
		}

		float width = ProjectGlobals.uiReferenceWidth;
		float height = ProjectGlobals.uiReferenceHeight;

		// A NaN width or height is replaced by the ProjectGlobals reference dimensions. Sizes that
		// were set explicitly are kept.
		if (float.IsNaN(this.width)) {
			this.width = width;
		}
		if (float.IsNaN(this.height)) {
			this.height = height;
		}
		if (previousLayer == -1) {
			previousLayer = layer;
		}

		TraverseApplyLayer();
	}

	/// <summary>
	/// Adds this root to the active list at most once and recomputes only this root's modal
	/// z-index. It also clears processInput so that a latch left over from before the disable
	/// doesn't carry into new input.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		if (!activeUIRoots.Contains(this)) {
			activeUIRoots.Add(this);
		}

		CalculateModalZIndex();
		processInput = false;
		if (updateOnEnable) {
			UpdateUI();
		}
	}

	protected override void OnDisable()
	{
		// The captured control is dropped here without release or leave events, and inputRoot is
		// cleared only if this root held it.
		activeUIRoots.Remove(this);

		if (inputRoot == this) {
			inputRoot = null;
		}
		inputControl = null;

		base.OnDisable();
	}

	protected override void OnDestroy()
	{
		ResetAllEvents();

		base.OnDestroy();
	}

	public override void ResetAllEvents()
	{
		base.ResetAllEvents();
		onModalCancelClickEvent = null;
		onModalCancelReleaseEvent = null;
	}

	/// <summary>
	/// Despite the comment below, the shared ref value keeps the deepest cumulative ZIndex found in
	/// any other root rather than a sum. For example, if one root's deepest chain adds up to 3 and
	/// another's to 5, totalZ is 5 and zIndex becomes 7. A non-modal root goes back to 0.
	/// </summary>
	protected void CalculateModalZIndex()
	{
		if (modal) {
			// tally up all of the modal elements' z-indices, and add 1
			// this allows us to statically set the a modal z-index that
			// will be behind all modal elements
			int totalZ = 0;
			foreach (UIRoot root in activeUIRoots) {
				if (root != this && !root.ExcludeFromModalDepth) {
					CalculateZRange(root.transform, 0, ref totalZ);
				}
			}
			zIndex = totalZ + 2;
		}
		else {
			zIndex = 0;
		}

		InvalidateRender();
	}

	/// <summary>
	/// Walks the tree depth first, adding each UIElement's ZIndex along the path and raising max to
	/// the running total. The walk stops at any transform without a UIElement, so nothing below it
	/// is counted. Because max starts at 0, negative totals never lower it.
	/// </summary>
	private void CalculateZRange(Transform t, int current, ref int max)
	{
		var element = t.GetComponent<UIElement>();
		if (element) {
			current += element.ZIndex;
			max = Mathf.Max(current, max);

			for (int i = 0; i < t.childCount; i++) {
				var child = t.GetChild(i);
				CalculateZRange(child, current, ref max);
			}
		}
	}

	/// <summary>
	/// ORs one bit per active root. For example, roots on layers 5 and 8 give 32 | 256 = 288, and
	/// roots sharing a layer set the same bit.
	/// </summary>
	public int CalculateRootLayers()
	{
		int layers = 0;
		for (int i = 0; i < activeUIRoots.Count; i++) {
			layers = layers | (1 << activeUIRoots[i].Layer);
		}
		return layers;
	}

	/// <summary>
	/// The flag is cleared only after UpdateUI returns, so a layout pass runs once per request.
	/// </summary>
	private void Update()
	{
		if (requiresUpdate) {
			UpdateUI();
			requiresUpdate = false;
		}
	}

	/// <summary>
	/// Lays out right away instead of waiting for the next frame's Update.
	/// </summary>
	public override void ForceUpdate()
	{
		if (gameObject) {
			requiresUpdate = true;
			Update();
		}
	}

	/// <summary>
	/// Pulls the camera viewport back inside 0..1 on each axis, correcting at most one side per
	/// axis, and moves the camera by the same amount. For example, a viewport from x -0.2 to 0.8
	/// becomes 0 to 1.0 with moveBy.x 0.2. With a reference width of 1280, that 0.2 is scaled by
	/// 1280 / 1.0 into a 256-unit camera move.
	/// </summary>
	private void LateUpdate()
	{
		if (Application.isPlaying && viewportClipAdjust && cameraUI) {
			var rect = cameraUI.rect;
			var moveBy = Vector3.zero;

			if (rect.xMin < 0) {
				moveBy.x = -rect.xMin;
				rect.xMin = 0;
				rect.xMax += moveBy.x;
			}
			else if (rect.xMax > 1) {
				moveBy.x = (1 - rect.xMax);
				rect.xMax = 1;
				rect.xMin += moveBy.x;
			}

			if (rect.yMin < 0) {
				moveBy.y = -rect.yMin;
				rect.yMin = 0;
				rect.yMax += moveBy.y;
			}
			else if (rect.yMax > 1) {
				moveBy.y = (1 - rect.yMax);
				rect.yMax = 1;
				rect.yMin += moveBy.y;
			}

			cameraUI.rect = rect;

			// This turns the viewport-fraction shift into UI units by scaling with the
			// aspect-corrected size divided by the viewport size.
			Size size = UIManager.AspectCorrecUIReferenceSize();
			var invRect = new Vector2(1.0f / rect.width, 1.0f / rect.height);
			moveBy.x *= size.width * invRect.x;
			moveBy.y *= size.height * invRect.y;
			cameraUI.transform.localPosition += moveBy;
		}
	}

	private void UpdateUI()
	{
		Camera camera = ActiveCamera();
		// The camera is reconfigured only when it is this root's own cameraUI, so a Camera.main
		// fallback is left untouched.
		if (camera != null && camera == cameraUI) {
			camera.orthographic = true;
			camera.eventMask = 0;
			camera.layerCullSpherical = false;
			camera.useOcclusionCulling = false;
			camera.transparencySortMode = TransparencySortMode.Orthographic;
			if (Application.isPlaying) {
				Size size = UIManager.AspectCorrecUIReferenceSize();
				// Half the reference height makes one world unit equal one UI unit; for example, a
				// height of 720 gives an orthographic size of 360.
				camera.orthographicSize = size.height * 0.5f;
				camera.aspect = size.width / size.height;

				float cameraZ = preserveCameraZ ? camera.transform.localPosition.z : -400.0f;
				// Places the camera at (width·pivot.x, -height·pivot.y); with pivot 0.5 and a
				// 1280x720 reference, that is (640, -360).
				camera.transform.localPosition = new Vector3(size.width * renderTransform.pivot.x, size.height * -renderTransform.pivot.y, cameraZ);
			}
			else if (camera != UnityEngine.Camera.main) {
				camera.orthographicSize = height * 0.5f;
				camera.aspect = width / height;

				float cameraZ = preserveCameraZ ? camera.transform.localPosition.z : -400.0f;
				camera.transform.localPosition = new Vector3(width * renderTransform.pivot.x, height * -renderTransform.pivot.y, cameraZ);
			}
		}

		Size configSize;
		// In play mode with the UI camera, the root's minimum and maximum size are both pinned to
		// the reference size divided by DefinitionScalar. For example, 1280x720 with a scalar of 2
		// gives a fixed 640x360. Otherwise the size is unconstrained.
		if (Application.isPlaying && camera == cameraUI) {
			float modifier = 1.0f;
			Size size = UIManager.AspectCorrecUIReferenceSize();
			configSize = size;
			modifier *= (1.0f / UIManager.DefinitionScalar);

			minWidth = size.width * modifier;
			minHeight = size.height * modifier;
			maxWidth = size.width * modifier;
			maxHeight = size.height * modifier;
		}
		else {
			configSize = new Size(width, height);
			minWidth = 0;
			minHeight = 0;
			maxWidth = float.PositiveInfinity;
			maxHeight = float.PositiveInfinity;
		}

		Rect configAvailableArea = new Rect(0, 0, configSize.width, configSize.height);
		// Clipping state is reset before any element measures or arranges in this pass.
		UIClipper.ResetClippingInfo();

		// The whole tree is laid out first, and then only the elements that queued themselves are
		// processed.
		Measure(configSize);
		Arrange(configAvailableArea);

		// Two rounds let elements queued during the first arrange drain be measured and arranged
		// in the second. Anything queued during the second round waits for the next UpdateUI. The
		// while loops also pick up elements re-added during their own drain.
		for (int i = 0; i < 2; i++)
		{
			while (measureQueue.Count > 0)
			{
				UIElement element = measureQueue.First.Value;

				//remove it from the queue before the measure, 
				//because once it's measured it may be added back to the end of the queue
				LinkedListPool<UIElement>.Push(measureQueue.First);

				if (element != null)
				{
					// Clearing the node marks the element as no longer queued, so it can enqueue
					// itself again.
					element.MeasureQueueNode = null;
					element.Measure(element.PreviousConstraint);
				}
			}

			while (arrangeQueue.Count > 0)
			{
				UIElement element = arrangeQueue.First.Value;

				//remove it from the queue before the arrange 
				LinkedListPool<UIElement>.Push(arrangeQueue.First);

				if (element != null)
				{
					element.ArrangeQueueNode = null;
					// An element that has never been arranged gets a rect at the origin sized to
					// its DesiredSize; the others reuse their previous arrange rect.
					if (element.ReadFlag(UIElement.CoreFlags.NeverArranged))
					{
						Rect rect = new Rect();
						rect.width = element.DesiredSize.width;
						rect.height = element.DesiredSize.height;
						element.Arrange(rect);
					}
					else
					{
						element.Arrange(element.PreviousArrangeRect);
					}
				}
			}
		}

		Render();

		// A modal root gets a collision plane twice its render size, added if it is missing,
		// centered on the root's area.
		if (modal) {
			UICollisionPlane collisionPlane = GetComponent<UICollisionPlane>();
			if (collisionPlane == null) {
				collisionPlane = gameObject.AddComponent<UICollisionPlane>();
			}

			Vector3 size, center;
			if (modal || Child == null) {
				size = new Vector3(_renderSize.width * 2, _renderSize.height * 2, 1);
				// For example, with pivot (0, 0) and a render size of 1280x720, the center is
				// (640, -360, 1).
				center = new Vector3(_renderSize.width * (0.5f - renderTransform.pivot.x), _renderSize.height * -(0.5f - renderTransform.pivot.y), 1.0f);
			}
			else {
				size = new Vector3(Child.RenderSize.width, Child.RenderSize.height, 1);
				center = new Vector3(Child.RenderSize.width * (0.5f - Child.RenderTransform.pivot.x), Child.RenderSize.height * -(0.5f - Child.RenderTransform.pivot.y), 1.0f);
			}
			collisionPlane.Extents = size;
			collisionPlane.Center = center;
		}
	}

	/// <summary>
	/// Every root adds its hits first, so each root sees the same list sorted by ascending
	/// sortValue. Roots then process that list in activeUIRoots order.
	/// </summary>
	public static void ProcessInputs()
	{
		raycastHits.Clear();
		for (int i = 0; i < activeUIRoots.Count; i++) {
			activeUIRoots[i].CollectRaycastHits(raycastHits);
		}

		raycastHits.Sort((UIRaycastHit x, UIRaycastHit y) => { return x.sortValue.CompareTo(y.sortValue); });
		for (int i = 0; i < activeUIRoots.Count; i++) {
			activeUIRoots[i].ProcessInput(raycastHits);
		}
	}

	/// <summary>
	/// Returns true if any active root currently has a captured control.
	/// </summary>
	public static bool HasInputControl()
	{
		for (int j = 0; j < activeUIRoots.Count; j++) {
			if (activeUIRoots[j].inputControl != null) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// processInput latches on touch begin or end and stays set while a control is held, so hits
	/// are collected for later frames of a drag too. A ray is cast from the primary touch position,
	/// plus one per indexed touch when multi-touch is allowed.
	/// </summary>
	public void CollectRaycastHits(List<UIRaycastHit> hits)
	{
		Camera camera = ActiveCamera();
		if (camera != null) {
			if (InputManager.Instance.TouchBegan()) {
				processInput = true;
			}

			if (InputManager.Instance.TouchEnded()) {
				processInput = true;
			}

			if (allowMultiTouch) {
                processInput |= Input.touchCount > 0;
            }

			if (processInput) {
				Ray ray = camera.ScreenPointToRay(InputManager.Instance.TouchPosition());
				hits.AddRange(UICollisionPlaneManager.Instance.Raycast(ray, this));

				if (allowMultiTouch && InputManager.Instance.TouchCount > 0) {
                    for (int i = 0; i < InputManager.Instance.TouchCount; i++) {
                        ray = camera.ScreenPointToRay(InputManager.Instance.TouchPosition(i));
                        hits.AddRange(UICollisionPlaneManager.Instance.Raycast(ray, this));
                    }
                }
			}
		}
	}

	public void ProcessInput(List<UIRaycastHit> hits)
	{
		Camera camera = ActiveCamera();
		if (camera != null && processInput) {

			if (InputManager.Instance.TouchActive() || (allowMultiTouch & InputManager.Instance.TouchCount > 0)) {
				Ray ray = camera.ScreenPointToRay(InputManager.Instance.TouchPosition());

                // A control is already captured, so only hand-over to a scroll viewer and drag
                // events apply.
                if (inputControl) {
					float distance = 0;

					//scroll viewers should not produce leave events, as this will stop scrolling
					if (!(inputControl is UIScrollViewer)) {
						// A control whose CanRaycastThrough returns false keeps the input and
						// never hands over; elements that aren't UIControls count as passable.
						bool canRaycastThrough = true;
						UIControl controlAsUIControl = inputControl as UIControl;
						if (controlAsUIControl) {
							canRaycastThrough = controlAsUIControl.CanRaycastThrough();
						}

						if (canRaycastThrough) {
							// The scan stops at the first scroll viewer hit that belongs to this
							// root, whether or not the tolerance was exceeded.
							for (int i = 0; i < hits.Count; i++) {
								UIElement element = hits[i].element;

								//if we are hitting ourselves, or a visible control in our hierarchy
								if (element && element.GetIsVisibleInHierarchy() && UIElementBelongsToUs(element)) {
									//if we're over a scroll viewer and we've moved outside a tolerance, swap to that viewer
									UIScrollViewer e = element as UIScrollViewer;
									if (e) {
										Vector3 delta = InputManager.Instance.TouchPosition() - inputInitialPosition;

										// Movement along an axis whose scrollbar is disabled is
										// ignored. For example, with tolerance 25, a vertical-only
										// viewer ignores a horizontal swipe of 40.
										if (e.IgnoreDisabledScrollTolerance) {
											if (e.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled) {
												delta.x = 0;
											}

											if (e.VerticalScrollBarVisibility == ScrollBarVisibility.Disabled) {
												delta.y = 0;
											}
										}

										// For example, a delta of (10, 30) has a length of about
										// 31.6, which is over 25, so the viewer takes over. A
										// viewer that is already Moving takes over at any
										// distance.
										if (Math.magnitudeXY(delta) > UIUtility.AdjustForDefinition(scrollTolerance) || e.Moving) {
											//send a leave event
											if (inputPlane.Raycast(ray, out distance)) {
												SendLeaveEvent(inputControl, ConvertWorldPointToControlPoint(inputControl, ray.GetPoint(distance)));
											}

											// The old control gets a leave event, then the plane,
											// starting touch position and hit point are reset to
											// the viewer before it gets a click.
											inputPlane.SetNormalAndPosition(element.transform.forward, element.transform.position);
											inputControl = e;
											inputInitialPosition = InputManager.Instance.TouchPosition();
											inputInitialHitPoint = hits[i].point;

											SendClickEvent(inputControl, ConvertWorldPointToControlPoint(inputControl, ray.GetPoint(hits[i].distance)));
										}
										break;
									}
								}
							}
						}
					}

					// Drag is sent on every frame the touch stays active, using the point on the
					// plane, even when the touch is outside the control.
					if (inputPlane.Raycast(ray, out distance)) {
						SendDragEvent(inputControl, ConvertWorldPointToControlPoint(inputControl, ray.GetPoint(distance)));
					}
				}
				else {
					// No control is held. processInput is set again only if a control is captured,
					// so a touch that starts on nothing is ignored until the next begin or end.
					processInput = false;

					// Modal roots always try to capture; non-modal roots try only when no root
					// owns the touch.
					if (modal || inputRoot == null) {
						// Hits are sorted, and the first one inside its clip area decides the
						// result. If that element is visible and belongs to this root it is
						// captured; either way the search stops there.
						for (int i = 0; i < hits.Count; i++) {
							UIElement element = hits[i].element;
							if (IsPointInsideClippedControl(new Vector2(hits[i].point.x,hits[i].point.y), element))
							{
								if (element.GetIsVisibleInHierarchy() && UIElementBelongsToUs(element)) {
									inputPlane.SetNormalAndPosition(element.transform.forward, element.transform.position);
									processInput = true;
									inputControl = element;
									inputInitialPosition = InputManager.Instance.TouchPosition();
									inputInitialHitPoint = hits[i].point;

									// Only non-modal roots claim inputRoot, so a modal root never
									// blocks other roots from capturing.
									if (!modal) {
										inputRoot = this;
									}

									// When ProcessControlEvents is false, the control is still
									// captured, but no click is sent.
									if (UIManager.ProcessControlEvents) {
										SendClickEvent(inputControl, ConvertWorldPointToControlPoint(inputControl, hits[i].point));
									}
								}

								break;
							}
						}
					}
				}
			}
			else { 
				// The touch has ended: the held control gets either a release or a leave event,
				// and then capture is cleared.
				if (inputControl) {
					bool controlHit = false;
					Vector3 controlHitPoint = inputInitialHitPoint;
					Ray ray = camera.ScreenPointToRay(InputManager.Instance.TouchPosition());

					//if control not moved, it was a hit
					if ((inputInitialPosition - InputManager.Instance.TouchPosition()).magnitude < 5.0f) {
						controlHit = true;
					}

					// Otherwise the control must still be among this frame's hits, and its hit
					// point is used.
					if (!controlHit) {
						//find out if the control is still hit
						for (int i = 0; i < hits.Count; i++) {
							UIElement element = hits[i].element;
							if (element == inputControl) {
								controlHit = true;
								controlHitPoint = hits[i].point;
								break;
							}
						}
					}

					if (controlHit) {
						if (UIManager.ProcessControlEvents) {
							SendReleaseEvent(inputControl, ConvertWorldPointToControlPoint(inputControl, controlHitPoint));
						}
					}
					else {
						float distance = 0;
						if (inputPlane.Raycast(ray, out distance)) {
							if (UIManager.ProcessControlEvents) {
								SendLeaveEvent(inputControl, ConvertWorldPointToControlPoint(inputControl, ray.GetPoint(distance)));
							}
						}
					}

					inputControl = null;
				}
				// Any non-modal root that reaches this branch clears the shared owner, not only
				// the root that set it.
				if (!modal) {
					inputRoot = null;
				}
				processInput = false;
			}
		}
	}

    /// <summary>
    /// On a modal root, a click outside Child raises onModalCancelClickEvent. The position's y is
    /// flipped and tested as a world point by IsPointInsideControl.
    /// </summary>
    protected virtual void OnClick(Vector2 clickPosition)
    {
        if (modal && Child && !IsPointInsideControl(clickPosition, Child)) {
            if (onModalCancelClickEvent != null) {
                onModalCancelClickEvent(this);
            }
        }
    }

    /// <summary>
    /// Same as OnClick, but raises onModalCancelReleaseEvent for releases outside Child.
    /// </summary>
    protected virtual void OnRelease(Vector2 releasePosition)
    {
        if (modal && Child && !IsPointInsideControl(releasePosition, Child)) {
            if (onModalCancelReleaseEvent != null) {
                onModalCancelReleaseEvent(this);
            }
        }
    }

	//Parameters:
	//		point	 = world point
	//		control	 = control you're checking hitbox with
	private bool IsPointInsideClippedControl(Vector2 point, UIElement control)
	{
		if (!control) {
			return false;
		}

		// The stack holds the control plus every clipping ancestor, with the topmost one popped
		// first. Their world clip areas are then merged into a single polygon.
		Stack<UIElement> rectStack= new Stack<UIElement>();
		UIElement currentElement = control.Parent;

		rectStack.Push(control);

		while (currentElement)
		{
			if (currentElement.ClipContents)
			{
				rectStack.Push(currentElement);
			}
			currentElement = currentElement.Parent;
		}

		Vector2[] cumulativeClipArea = null; 
		while (rectStack.Count != 0)
		{
			cumulativeClipArea = UIClipper.MergeClipAreas(cumulativeClipArea, UIClipper.CalculateWorldSpaceClipRect(rectStack.Pop(),true));
		}

		// An empty or missing merged area counts as a miss.
		if (cumulativeClipArea == null || cumulativeClipArea.Length == 0)
		{
			return false;
		}

		// The point is tested with y negated, as (x, -y).
		if (!UIClipper.PointInPolygon(new Vector2(point.x,-point.y), cumulativeClipArea))
		{
			return false;
		}

		return true;
	}

    private bool IsPointInsideControl(Vector2 point, UIElement control)
    {
        if (!control) {
            return false;
        }

        // The point is converted to control coordinates with the origin at the control's corner
        // and y increasing downward. It is inside when 0 ≤ x < width and 0 ≤ y < height.
        Vector2 localPoint = ConvertWorldPointToControlPoint(control, new Vector3(point.x, -point.y, 0));
        if (localPoint.x >= 0 && localPoint.y >= 0 && localPoint.x < control.RenderSize.width && localPoint.y < control.RenderSize.height) {
            return true;
        }

        return false;
    }

	/// <summary>
	/// UIRootOverride wins first. Otherwise the element belongs to this root unless some other
	/// UIRoot lies on its parent chain, so an element with no UIRoot ancestor at all also counts as
	/// this root's.
	/// </summary>
	private bool UIElementBelongsToUs(UIElement element)
	{
		if (!element) {
			return false;
		}

		UIElement parent = element;
		if (element.UIRootOverride == this) {
			return true;
		}
		else {
			while (parent) {
				if ((parent is UIRoot) && parent != this) {
					return false;
				}
				parent = parent.Parent;
			}
		}

		return true;
	}

    private Vector2 ConvertWorldPointToControlPoint(UIElement control, Vector3 worldPoint)
    {
        // Moves the point into the control's local space, then offsets it by the pivot and flips
        // y. For example, with pivot (0.5, 0.5) and size 200x100, local (0, 0) becomes (100, 50)
        // and local (-100, 50) becomes (0, 0).
        Vector3 localPoint = control.transform.worldToLocalMatrix.MultiplyPoint(worldPoint);
        return new Vector2((control.RenderTransform.pivot.x * control.RenderSize.width + localPoint.x), (control.RenderTransform.pivot.y * control.RenderSize.height - localPoint.y));
    }

	//============================================================================================
	// End of UIRoot Implementation
	//============================================================================================

	private Camera ActiveCamera()
	{
		// Uses cameraUI when it is set and falls back to Camera.main otherwise; the result can
		// still be null.
		Camera camera = cameraUI;
		if (camera == null) {
			camera = Camera.main;
		}
		return camera;
	}

	public Size LimitSize(float width, float height)
	{
		// The width and height arguments do not change the result, which is always the
		// aspect-corrected reference size.
		return UIManager.AspectCorrecUIReferenceSize();
	}

	public void Activate(bool setActiveState = true)
	{
		// Acts only when the root is flagged as deactivated; with setActiveState false, only the
		// flag changes and the GameObject stays inactive.
		if (deactivated) {
			deactivated = false;
			if (setActiveState) {
				gameObject.SetActive(true);
			}
		}
	}

	public void Deactivate(bool setActiveState = true)
	{
		// Acts only once until the next Activate. With setActiveState true, the GameObject is
		// turned off, so OnDisable removes the root from the active list.
		if (deactivated == false) {
			deactivated = true;
			if (setActiveState) {
				gameObject.SetActive(false);
			}
		}
	}
}
