using UnityEngine;

/// <summary>
/// Panel that enables children to be dragged around
/// </summary>
public class UIDragControl : UIControl
{
	public enum DragAxisType
	{
		X,
		Y,
		XY
	}
	
	[SerializeField]
	private DragAxisType dragAxis = DragAxisType.XY;
	[SerializeField]
	private UIElement dragRootElement;
	[SerializeField]
	private int dragZOffset;
	/// <summary>
	/// Whether to reset onto or off this UIElement upon button release
	/// </summary>
	[SerializeField]
	private bool releaseReset = true;
	[SerializeField]
	private ZALVATIA.EasingFunctions.EaseType releaseEaseType = ZALVATIA.EasingFunctions.EaseType.QuadEaseInOut;
	[SerializeField]
	private float releaseDuration = 0.5f;
	[SerializeField]
	private bool constrainToDragParent = true;
	
	private ZALVATIA.EaseValue releaseEaseValue = new ZALVATIA.EaseValue();
	private float releaseTimer;
	private Vector2 releaseOffset = Vector2.zero;
	private Vector2 dragStartPosition = Vector2.zero;
    private Vector2 previousDragPosition = Vector2.zero;
    private float totalDragDistance;
	private int oldZIndex;

	/// <summary>
	/// The static constructor runs once per type, so the ReleaseEaseType subscriber is registered
	/// once for all drag controls.
	/// </summary>
	static UIDragControl()
	{
		new ZALVATIA.PropertyChangedSubscriber<UIDragControl>("ReleaseEaseType").Do((UIDragControl x) => { x.UpdateEaseType(); });
	}

	public DragAxisType DragAxis
	{
		get { return dragAxis; }
		set
		{
			if (dragAxis != value)
			{
				dragAxis = value;
				NotifyPropertyChanged("DragAxis");
			}
		}
	}
	
	public UIElement DragRootElement
	{
		get { return dragRootElement; }
		set
		{
			if (dragRootElement != value)
			{
				dragRootElement = value;
				NotifyPropertyChanged("DragRootElement");
			}
		}
	}
	
	public int DragZOffset
	{
		get { return dragZOffset; }
		set
		{
			if (dragZOffset != value)
			{
				dragZOffset = value;
				NotifyPropertyChanged("DragZOffset");
			}
		}
	}
	
	/// <summary>
	/// Whether to reset onto or off this UIElement upon button release
	/// </summary>
	public bool ReleaseReset
	{
		get { return releaseReset; }
		set
		{
			if (releaseReset != value)
			{
				releaseReset = value;
				NotifyPropertyChanged("ReleaseReset");
			}
		}
	}
	
	public ZALVATIA.EasingFunctions.EaseType ReleaseEaseType
	{
		get { return releaseEaseType; }
		set
		{
			if (releaseEaseType != value)
			{
				releaseEaseType = value;
				NotifyPropertyChanged("ReleaseEaseType");
			}
		}
	}
	
	public float ReleaseDuration
	{
		get { return releaseDuration; }
		set
		{
			if (releaseDuration != value)
			{
				releaseDuration = value;
				NotifyPropertyChanged("ReleaseDuration");
			}
		}
	}
	
	public bool ConstrainToDragParent
	{
		get { return constrainToDragParent; }
		set
		{
			if (constrainToDragParent != value)
			{
				constrainToDragParent = value;
				NotifyPropertyChanged("ConstrainToDragParent");
			}
		}
	}
	
	/// <summary>
	/// Gets the target to apply any drag offsets to - the UIElement specified, or this element
	/// </summary>
	public UIElement DragTarget
	{
		get			
		{
			// Unity's bool conversion treats a destroyed element as false, so this falls back to
			// this element in that case too.
			if (dragRootElement)
			{
				return dragRootElement;
			}
			else
			{
				return this;
			}
		}
	}
	
	/// <summary>
	/// Set the release offset. This avoids giving the property a public getter.
	/// </summary>
	public Vector2 ReleaseOffset
	{
		// Update lerps from this value to zero, so setting it while a release ease runs moves the
		// start point of that ease.
		set { releaseOffset = value; }
	}
	
	/// <summary>
	/// Both axes are divided by the parent size minus the handle size, so the value spans the
	/// handle's travel range. y is inverted. An axis stays 0 when the parent isn't larger than the
	/// handle.
	/// </summary>
	public Vector2 NormalisedPosition
	{
		get 
		{
			UIElement	dragParent 	    = null;
			Vector2 	normalisedPosition = Vector2.zero;
			if (constrainToDragParent)
			{
				dragParent = DragTarget.Parent;
			}
			else
			{
				dragParent = Root;
			}
			if (dragParent)
			{
				Vector2	handlePosition = Vector2.zero;
				Vector2 	parentPosition = Vector2.zero;
				Size	handleSize	  = RenderSize;
				Size	parentSize	  = dragParent.RenderSize;
				
				handlePosition.x = this.transform.position.x - (RenderTransform.pivot.x * handleSize.width);
				handlePosition.y = this.transform.position.y - (RenderTransform.pivot.y * handleSize.height);
				
				parentSize.width  -= handleSize.width;
				parentSize.height -= handleSize.height;
				
				parentPosition.x = dragParent.transform.position.x - (handleSize.width / 2) - (dragParent.RenderTransform.pivot.x * parentSize.width);
				parentPosition.y = dragParent.transform.position.y - (handleSize.height / 2) - (dragParent.RenderTransform.pivot.y * parentSize.height);
				
				if (parentSize.width > 0)
				{
					normalisedPosition.x = (handlePosition.x - parentPosition.x) / parentSize.width;
				}
				if (parentSize.height > 0)
				{
					normalisedPosition.y = 1 - ((handlePosition.y - parentPosition.y) / parentSize.height);
				}
			}
			return normalisedPosition;
		}
		set 
		{
			UIElement	dragParent 	   = null;
			Vector2 	normalisedPosition = Vector2.zero;
			if (constrainToDragParent)
			{
				dragParent = DragTarget.Parent;
			}
			else
			{
				dragParent = Root;
			}
			
			if (dragParent)
			{
				Vector2	handlePosition = Vector2.zero;
				Vector2 	parentPosition = Vector2.zero;
				Size	handleSize	  = RenderSize;
				Size	parentSize	  = dragParent.RenderSize;
				
				handlePosition.x = this.transform.position.x - (RenderTransform.pivot.x * handleSize.width);
				handlePosition.y = this.transform.position.y - (RenderTransform.pivot.y * handleSize.height);
				
				parentSize.width  -= handleSize.width;
				parentSize.height -= handleSize.height;
				
				parentPosition.x = dragParent.transform.position.x - (handleSize.width / 2) - (dragParent.RenderTransform.pivot.x * parentSize.width);
				parentPosition.y = dragParent.transform.position.y - (handleSize.height / 2) - (dragParent.RenderTransform.pivot.y * parentSize.height);
				
				if (parentSize.width > 0)
				{
					normalisedPosition.x = (handlePosition.x - parentPosition.x) / parentSize.width;
				}
				if (parentSize.height > 0)
				{
					normalisedPosition.y = 1 - ((handlePosition.y - parentPosition.y) / parentSize.height);
				}
				
				// The current normalised position is computed exactly as in the getter, and the
				// difference is scaled back to units. With a span of 200, moving from 0.25 to 0.75
				// gives -100, so Offset grows by 100.
				Vector2 normalisedDelta = new Vector2(normalisedPosition.x - value.x, normalisedPosition.y - value.y);
				normalisedDelta.x *= parentSize.width;
				normalisedDelta.y *= parentSize.height;
				
				DragTarget.Offset -= normalisedDelta;
			}	
		}
	}
	
	/// <summary>
	/// Whether this element allows mouse events to pass through
	/// </summary>
	public override bool CanRaycastThrough()
	{
		return false;
	}
	
	protected override void Awake()
	{
		base.Awake();

		UpdateEaseType();
	}
	
	/// <summary>
	/// Calls OnEnable
	/// </summary>
	protected override void OnEnable()
	{
		// call base class
		base.OnEnable();
		// install the events
		if (root != null)
		{
			// The same four handlers must be passed to RemoveTouchEventsForElement in OnDisable.
			root.InstallTouchEventsForElement(this, OnClick, OnRelease, OnLeave, OnDrag);
		}
	}
	
	/// <summary>
	/// Calls OnDisable
	/// </summary>
	protected override void OnDisable()
	{
		// call base class
		base.OnDisable();
		// remove the events
		if (root != null)
		{
			root.RemoveTouchEventsForElement(this, OnClick, OnRelease, OnLeave, OnDrag);
		}
	}
	
	/// <summary>
	/// Checks whether we have a release offset then slowly makes that offset disappear
	/// </summary>
	protected virtual void Update()
	{
		UIElement dragElement = DragTarget;
		// perform release time updates
		if (releaseTimer > 0)
		{
			// Clamping to zero lets the equality check below run exactly once, restoring the
			// z-order. The final t then reaches the end, so the offset settles at zero.
			releaseTimer = ZALVATIA.Math.Max(0, releaseTimer - Time.deltaTime);
			if (releaseTimer == 0)
			{
				dragElement.ZIndex = oldZIndex;
			}
			// calculate the eased t 
			float t = releaseEaseValue.Calculate(releaseDuration - releaseTimer, releaseDuration);
			dragElement.Offset = Vector2.Lerp(releaseOffset, Vector2.zero, t);
			dragElement.InvalidateRecursive(InvalidateFlags.Render, false);
		}
	}
	
	/// <summary>
	/// Forces the update to occur. Use for Unit Tests.
	/// </summary>
	public override void ForceUpdate()
	{
		if(gameObject)
		{
			Update();
		}
	}
	
	/**
	 * Commonly done override. Call the parent function as well.
	 */
	protected override void OnClick(Vector2 clickPosition)
	{
		base.OnClick(clickPosition);
		
		UIElement dragElement = DragTarget;
		// The current drag offset is subtracted so that grabbing a moved element continues from
		// where it is instead of snapping back. This conversion must match the one in OnDrag,
		// including the sign flip on y.
		dragStartPosition.x = clickPosition.x + this.transform.position.x - (this.RenderTransform.pivot.x * RenderSize.width) - dragElement.Offset.x;
		dragStartPosition.y = clickPosition.y - this.transform.position.y - (this.RenderTransform.pivot.y * RenderSize.height) - dragElement.Offset.y;
		// A grab during a release ease cancels it and restores the z-order first. Otherwise
		// oldZIndex would record the raised value and the offset would stack.
		if (releaseTimer > 0)
		{
			dragElement.ZIndex = oldZIndex;
			releaseTimer = 0;
		}
		oldZIndex = dragElement.ZIndex;
		dragElement.ZIndex += dragZOffset;
        previousDragPosition = clickPosition;
        totalDragDistance = 0;
	}
	
	/**
	 * Commonly done override. Call the parent function as well (not doing so may disable crucial functionality).
	 */
	protected override void OnDrag(Vector2 dragPosition)
	{
		base.OnDrag(dragPosition);

        // This accumulates path length, not net displacement, so back-and-forth movement still
        // adds up.
        Vector2 d = dragPosition - previousDragPosition;
        previousDragPosition = dragPosition;

        totalDragDistance += d.magnitude;

        dragPosition.x += this.transform.position.x - (this.RenderTransform.pivot.x * RenderSize.width);
		dragPosition.y += -this.transform.position.y - (this.RenderTransform.pivot.y * RenderSize.height);
		
		Vector2 dragOffset = dragPosition - dragStartPosition;
		switch (dragAxis)
		{
			case DragAxisType.X:
				dragOffset.y = 0;
				break;
			case DragAxisType.Y:
				dragOffset.x = 0;
				break;
			default:
				break;
		}

		UIElement dragTarget = DragTarget;
		if (constrainToDragParent)
		{
			UIElement dragParent = dragTarget.Parent;
			
			if (dragParent)
			{
				// constrain to left/right
				dragOffset.x -= ZALVATIA.Math.Min(0, dragTarget.RenderOffset.x + dragOffset.x);
				// Same for the right edge. In a parent 300 wide, with RenderOffset.x 250, width 40
				// and dragOffset.x 20, the offset is cut to 10.
				dragOffset.x += ZALVATIA.Math.Min(0, (dragParent.RenderSize.width - (dragTarget.RenderOffset.x + dragTarget.RenderSize.width + dragOffset.x)));
				
				// constrain to top/bottom
				dragOffset.y -= ZALVATIA.Math.Min(0, dragTarget.RenderOffset.y + dragOffset.y);
				dragOffset.y += ZALVATIA.Math.Min(0, (dragParent.RenderSize.height - (dragTarget.RenderOffset.y + dragTarget.RenderSize.height + dragOffset.y)));
			}
		}

		// apply any scrolling based on the scroll viewer dragging
		for (UIElement element = dragTarget; element != null; element = element.Parent)
		{
			UIScrollViewer scrollViewer = element as UIScrollViewer;
			if (scrollViewer != null)
			{
				Vector2 prepos = scrollViewer.ScrollPosition;
				float dragPushDistance = UIUtility.AdjustForDefinition(scrollViewer.DragPushDistance);
				float dragPushSpeed = UIUtility.AdjustForDefinition(scrollViewer.DragPushSpeed);
				Vector2 delta = Vector2.zero;
				// pan left
				if (dragTarget.RenderOffset.x + dragOffset.x < -prepos.x + dragPushDistance)
				{
					float dist = ZALVATIA.Math.Abs(-prepos.x + dragPushDistance - (dragTarget.RenderOffset.x + dragOffset.x));
					// a is the depth into the push zone as a fraction of its width, squared so
					// speed ramps up. For example, 20 into a 40 zone gives a quarter of
					// DragPushSpeed per second.
					float a	  = ZALVATIA.Math.Min(dist, dragPushDistance) / dragPushDistance;
					delta.x   = Time.deltaTime * a * a * dragPushSpeed;
				}
				// pan right
				if (dragTarget.RenderOffset.x + dragTarget.RenderSize.width + dragOffset.x > -prepos.x + element.RenderSize.width - dragPushDistance)
				{
					float dist = ZALVATIA.Math.Abs(-prepos.x + element.RenderSize.width - dragPushDistance - (dragTarget.RenderOffset.x + dragTarget.RenderSize.width + dragOffset.x));
					float a    = ZALVATIA.Math.Min(dist, dragPushDistance) / dragPushDistance;
					// The right check runs after the left one, so when both zones apply, this
					// value wins. Down overrides up the same way.
					delta.x    = -Time.deltaTime * a * a * dragPushSpeed;
				}
				// pan up
				if (dragTarget.RenderOffset.y + dragOffset.y < -prepos.y + dragPushDistance)
				{
					float dist = ZALVATIA.Math.Abs(-prepos.y + dragPushDistance - (dragTarget.RenderOffset.y + dragOffset.y));
					float a    = ZALVATIA.Math.Min(dist, dragPushDistance) / dragPushDistance;
					delta.y    =  Time.deltaTime * a * a * dragPushSpeed;
				}
				// pan down
				if(dragTarget.RenderOffset.y + dragTarget.RenderSize.height + dragOffset.y > -prepos.y + element.RenderSize.height - dragPushDistance)
				{
					float dist = ZALVATIA.Math.Abs(-prepos.y + element.RenderSize.height - dragPushDistance - (dragTarget.RenderOffset.y + dragTarget.RenderSize.height + dragOffset.y));
					float a    = ZALVATIA.Math.Min(dist, dragPushDistance) / dragPushDistance;
					delta.y    = -Time.deltaTime * a * a * dragPushSpeed;
				}
				// pan if outside bounds
				if (prepos.x > 0)
				{
					delta.x -= prepos.x;
				}
				else if (prepos.x < -(scrollViewer.ExtentSize.width - scrollViewer.ViewportSize.width))
				{
					delta.x -= prepos.x + (scrollViewer.ExtentSize.width - scrollViewer.ViewportSize.width);
				}
				if (prepos.y > 0)
				{
					delta.y -= prepos.y;
				}
				else if (prepos.y < -(scrollViewer.ExtentSize.height - scrollViewer.ViewportSize.height))
				{
					delta.y -= prepos.y + (scrollViewer.ExtentSize.height - scrollViewer.ViewportSize.height);
				}
				// update the scroll view and the position of the dragged element
				prepos += delta;
				// Shifting the start by the scroll delta changes the offset computed on later drag
				// events, so the element keeps up with the scrolled content.
				dragStartPosition += delta;
				scrollViewer.SetTargetPosition(new Vector3(prepos.x, prepos.y, 0), true);
				break;
			}
		}
		dragTarget.Offset = dragOffset;
		dragTarget.InvalidateRecursive(InvalidateFlags.Render, false);
	}
	
	/**
	 * Commonly done override. Call the parent function as well (not doing so may disable crucial functionality).
	 */
	protected override void OnRelease(Vector2 releasePosition)
	{
		base.OnRelease(releasePosition);
		// Without an ease, the z-order is restored at once; otherwise Update restores it when the
		// timer reaches zero.
		if (!releaseReset || releaseDuration <= 0)
		{
			DragTarget.ZIndex = oldZIndex;
		}
		
		// we need to apply an offset to make the UI not jump back in place quickly
		if (releaseReset)
		{
			// The offset at release becomes the start of the ease that Update runs back to zero
			// over releaseDuration.
			releaseOffset = DragTarget.Offset;
			releaseTimer = releaseDuration; 
		}
	}
	
	/**
	 * Commonly done override. Call the parent function as well (not doing so may disable crucial functionality).
	 */
	protected override void OnLeave(Vector2 releasePosition)
	{
		base.OnLeave(releasePosition);
		// Leaving ends the drag exactly as a release does, so both paths must stay in step.
		if (!releaseReset || releaseDuration <= 0)
		{
			DragTarget.ZIndex = oldZIndex;
		}
		
		// we need to apply an offset to make the UI not jump back in place quickly
		if (releaseReset)
		{
			releaseOffset = DragTarget.Offset;
			releaseTimer = releaseDuration; 
		}
	}
	
	private void UpdateEaseType()
	{
		releaseEaseValue.SetType(releaseEaseType);
	}
}
