using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using ZALVATIA;

/// <summary>
/// The base of every element of the mesh UI: a retained-mode layout node on a GameObject, modelled on WPF.
/// Layout runs in two passes driven by UIRoot: Measure (each element reports the size it wants for a
/// constraint, through MeasureOverride) and Arrange (each element is given a rectangle in its parent, through
/// ArrangeOverride). Render then places the element's transform and rebuilds its mesh (BuildMesh) where dirty.
/// Layout space has y down, in screen units (reference units times UIManager.DefinitionScalar); Width, Height,
/// Min/Max and Margin are set in reference units. Elements that change push themselves on their UIRoot's
/// measure and arrange queues (Invalidate*), which UIRoot works off on its next update.
/// </summary>
public class UIElement : MonoBehaviour
{
	// ENUMS.

	public enum VisibilityType
	{
		Visible,
		Hidden,
		Collapsed
	}

	public enum FillDirectionType
	{
		None,
		LeftToRight,
		RightToLeft,
		TopToBottom,
		BottomToTop,
		Radial,
		RadialReverse
	}

	public enum OffsetType
	{
		Left,
		Top,
		Right,
		Bottom
	}

	public enum HorizontalAlignmentType
	{
		Left,
		Center,
		Right,
		Stretch
	}

	public enum VerticalAlignmentType
	{
		Top,
		Center,
		Bottom,
		Stretch
	}

	[Flags]
	public enum CoreFlags
	{
		None = 0,
		RenderDirty = 1 << 0,
		NeverArranged = 1 << 1,
		ActiveInHierarchy = 1 << 2,
		ClipScaleAdjust = 1 << 3,
		MeasureDirty = 1 << 4,
		ArrangeDirty = 1 << 5,
		MeshDirty = 1 << 6,
		NeverMeasured = 1 << 7
	}

	[Flags]
	public enum InvalidateFlags
	{
		None = 0,
		Measure = 1 << 0,
		Arrange = 1 << 1,
		ArrangeSelf = 1 << 2,
		Render = 1 << 3,
		RenderRecursive = 1 << 4,
		Mesh = 1 << 5,
		Size = 1 << 6,
		Layout = Measure | Arrange
	}

	/// <summary>
	/// One flag per element class: set once that class has registered its property-changed subscribers.
	/// </summary>
	[Flags]
	public enum PropertyChangedSubscriberFlags
	{
		None = 0,
		Empty = 0,
		UIElement = 1 << 0,
		UIBorder = 1 << 1,
		UIImage = 1 << 2,
		UITextBlock = 1 << 3,
		UIRoot = 1 << 4,
		UIScrollViewer = 1 << 5,
		UIDockPanel = 1 << 6,
		UIUniformGrid = 1 << 7,
		UIWrapPanel = 1 << 8,
		UIViewport3D = 1 << 9,
		UIStackPanel = 1 << 10,
		UIGrid = 1 << 11
	}

	public static PropertyChangedSubscriberFlags propertyChangedSubscriberFlags = PropertyChangedSubscriberFlags.None;

	/// <summary>
	/// The effective size limits of an element (its Width/Height within Min/Max), in screen units.
	/// </summary>
	protected struct MinMax
	{
		public float minWidth;
		public float maxWidth;
		public float minHeight;
		public float maxHeight;

		/// <summary>
		/// Width and Height (fixed, or NaN for auto) are folded into Min/Max, and Min wins over
		/// Max. Example with scalar 2, Height 100, MinHeight 20, MaxHeight 80: 200 is clamped to
		/// maxHeight 160, and minHeight becomes 160 too, so the height is fixed at 160. With Height
		/// NaN, maxHeight is 160 and minHeight stays 40. With MinHeight 50 over MaxHeight 30, both
		/// come out at 100.
		/// </summary>
		public void Calculate(UIElement element)
		{
			float scalar = UIManager.DefinitionScalar;

			float elementHeight = element.height * scalar;
			maxHeight = element.maxHeight * scalar;
			minHeight = element.minHeight * scalar;
			float h = float.IsNaN(elementHeight) ? float.PositiveInfinity : elementHeight;
			maxHeight = Mathf.Max(Mathf.Min(h, maxHeight), minHeight);
			h = float.IsNaN(elementHeight) ? 0.0f : elementHeight;
			minHeight = Mathf.Max(Mathf.Min(maxHeight, h), minHeight);

			float elementWidth = element.width * scalar;
			maxWidth = element.maxWidth * scalar;
			minWidth = element.minWidth * scalar;
			float w = float.IsNaN(elementWidth) ? float.PositiveInfinity : elementWidth;
			maxWidth = Mathf.Max(Mathf.Min(w, maxWidth), minWidth);
			w = float.IsNaN(elementWidth) ? 0.0f : elementWidth;
			minWidth = Mathf.Max(Mathf.Min(maxWidth, w), minWidth);
		}
	}

	protected static MinMax _sMM;

	// SERIALIZED STATE (reference units).

	[SerializeField] protected float width = float.NaN;
	[SerializeField] protected float height = float.NaN;
	[SerializeField] protected float minWidth = 0.0f;
	[SerializeField] protected float minHeight = 0.0f;
	[SerializeField] protected float maxWidth = float.PositiveInfinity;
	[SerializeField] protected float maxHeight = float.PositiveInfinity;
	[SerializeField] protected RectOffset margin = new RectOffset();
	[SerializeField] protected Rect marginFloat = new Rect();
	[SerializeField] protected MarginPresets marginMode = MarginPresets.Normal;
	[SerializeField] protected HorizontalAlignmentType horizontalAlignment = HorizontalAlignmentType.Stretch;
	[SerializeField] protected VerticalAlignmentType verticalAlignment = VerticalAlignmentType.Stretch;
	[SerializeField] protected VisibilityType visibility = VisibilityType.Visible;
	[SerializeField] protected int zIndex = 0;
	[SerializeField] protected UITransform renderTransform = new UITransform();
	[SerializeField] protected int row = 0;
	[SerializeField] protected int column = 0;
	[SerializeField] protected int rowSpan = 1;
	[SerializeField] protected int columnSpan = 1;
	[SerializeField] protected UIDockPanel.DockType dock = UIDockPanel.DockType.Left;
	[SerializeField] protected OffsetType horizontalOffset = OffsetType.Left;
	[SerializeField] protected OffsetType verticalOffset = OffsetType.Top;
	[SerializeField] protected float offsetX = 0.0f;
	[SerializeField] protected float offsetY = 0.0f;
	[SerializeField] protected bool contributeToMeasure = true;
	[SerializeField] protected bool clipContents = false;
	[SerializeField] protected UIClipper.ClipMethod clipMethod = UIClipper.ClipMethod.Simple;
	[SerializeField] protected bool clipScaleAdjust = false;
	[SerializeField] protected bool castShadows = false;
	[SerializeField] protected bool receiveShadows = false;
	[SerializeField] protected UIRoot uiRootOverride;

	// LAYOUT STATE (screen units).

	protected Size _renderSize = new Size();
	protected RectOffset _clipBorder = new RectOffset();
	protected UIElement parent;
	protected UIRoot root;

	private Size desiredSize = new Size();
	private Size previousConstraint = new Size();
	private Rect previousArrangeRect = new Rect();
	private Rect finalRect = new Rect();
	private Vector2 renderOffset = Vector2.zero;
	/// <summary>
	/// Everything starts dirty and never measured or arranged, so the first pass does the full
	/// work.
	/// </summary>
	private CoreFlags coreFlags = CoreFlags.NeverArranged | CoreFlags.NeverMeasured | CoreFlags.MeasureDirty | CoreFlags.ArrangeDirty | CoreFlags.RenderDirty | CoreFlags.MeshDirty;
	private UIClipper.ClipStatus previousClipStatus = UIClipper.ClipStatus.Invalid;
	private Vector2[] clipRect = new Vector2[4];
	private Transform cachedTransform;
	private LinkedListNode<UIElement> measureQueueNode;
	private LinkedListNode<UIElement> arrangeQueueNode;

	private static readonly List<UIElement> scratchChildren = new List<UIElement>(16);

	// PROPERTIES: LAYOUT INPUTS.

	public float Width
	{
		get { return width; }
		set { if (!SameFloat(width, value)) { width = value; NotifyPropertyChanged("Width"); } }
	}

	public float Height
	{
		get { return height; }
		set { if (!SameFloat(height, value)) { height = value; NotifyPropertyChanged("Height"); } }
	}

	public float MinWidth
	{
		get { return minWidth; }
		set { if (!SameFloat(minWidth, value)) { minWidth = value; NotifyPropertyChanged("MinWidth"); } }
	}

	public float MinHeight
	{
		get { return minHeight; }
		set { if (!SameFloat(minHeight, value)) { minHeight = value; NotifyPropertyChanged("MinHeight"); } }
	}

	public float MaxWidth
	{
		get { return maxWidth; }
		set { if (!SameFloat(maxWidth, value)) { maxWidth = value; NotifyPropertyChanged("MaxWidth"); } }
	}

	public float MaxHeight
	{
		get { return maxHeight; }
		set { if (!SameFloat(maxHeight, value)) { maxHeight = value; NotifyPropertyChanged("MaxHeight"); } }
	}

	/// <summary>
	/// The margin in whole reference units (MarginMode Normal).
	/// </summary>
	public RectOffset Margin
	{
		get { return margin; }
		set
		{
			RectOffset newMargin = value ?? new RectOffset();
			// The value is copied, and a null becomes an empty offset, so later edits to the
			// caller's object do not reach the layout. This setter notifies even when nothing
			// changed.
			margin = new RectOffset(newMargin.left, newMargin.right, newMargin.top, newMargin.bottom);
			NotifyPropertyChanged("Margin");
		}
	}

	/// <summary>
	/// The margin in fractional reference units (MarginMode other than Normal): x left, y top, width right, height bottom.
	/// </summary>
	public Rect MarginFloat
	{
		get { return marginFloat; }
		set { if (marginFloat != value) { marginFloat = value; NotifyPropertyChanged("MarginFloat"); } }
	}

	public MarginPresets MarginMode
	{
		get { return marginMode; }
		set { if (marginMode != value) { marginMode = value; NotifyPropertyChanged("MarginMode"); } }
	}

	public HorizontalAlignmentType HorizontalAlignment
	{
		get { return horizontalAlignment; }
		set { if (horizontalAlignment != value) { horizontalAlignment = value; NotifyPropertyChanged("HorizontalAlignment"); } }
	}

	public VerticalAlignmentType VerticalAlignment
	{
		get { return verticalAlignment; }
		set { if (verticalAlignment != value) { verticalAlignment = value; NotifyPropertyChanged("VerticalAlignment"); } }
	}

	public VisibilityType Visibility
	{
		get { return visibility; }
		set { if (visibility != value) { visibility = value; NotifyPropertyChanged("Visibility"); } }
	}

	public int ZIndex
	{
		get { return zIndex; }
		set { if (zIndex != value) { zIndex = value; NotifyPropertyChanged("ZIndex"); } }
	}

	public int Row
	{
		get { return row; }
		set { if (row != value) { row = value; NotifyPropertyChanged("Row"); } }
	}

	public int Column
	{
		get { return column; }
		set { if (column != value) { column = value; NotifyPropertyChanged("Column"); } }
	}

	public int RowSpan
	{
		get { return rowSpan; }
		set { if (rowSpan != value) { rowSpan = value; NotifyPropertyChanged("RowSpan"); } }
	}

	public int ColumnSpan
	{
		get { return columnSpan; }
		set { if (columnSpan != value) { columnSpan = value; NotifyPropertyChanged("ColumnSpan"); } }
	}

	/// <summary>
	/// The edge a UIDockPanel docks this element to.
	/// </summary>
	public UIDockPanel.DockType Dock
	{
		get { return dock; }
		set { if (dock != value) { dock = value; NotifyPropertyChanged("Dock"); } }
	}

	/// <summary>
	/// The edge a UICanvas measures OffsetX from.
	/// </summary>
	public OffsetType HorizontalOffset
	{
		get { return horizontalOffset; }
		set { if (horizontalOffset != value) { horizontalOffset = value; NotifyPropertyChanged("HorizontalOffset"); } }
	}

	/// <summary>
	/// The edge a UICanvas measures OffsetY from.
	/// </summary>
	public OffsetType VerticalOffset
	{
		get { return verticalOffset; }
		set { if (verticalOffset != value) { verticalOffset = value; NotifyPropertyChanged("VerticalOffset"); } }
	}

	public float OffsetX
	{
		get { return offsetX; }
		set { if (offsetX != value) { offsetX = value; NotifyPropertyChanged("OffsetX"); } }
	}

	public float OffsetY
	{
		get { return offsetY; }
		set { if (offsetY != value) { offsetY = value; NotifyPropertyChanged("OffsetY"); } }
	}

	/// <summary>
	/// Whether the element's desired size counts in its parent's measure (false: it is measured as empty).
	/// </summary>
	public bool ContributeToMeasure
	{
		get { return contributeToMeasure; }
		set { if (contributeToMeasure != value) { contributeToMeasure = value; NotifyPropertyChanged("ContributeToMeasure"); } }
	}

	/// <summary>
	/// Whether the element clips its descendants to its rectangle (less ClipBorder).
	/// </summary>
	public bool ClipContents
	{
		get { return clipContents; }
		set { if (clipContents != value) { clipContents = value; NotifyPropertyChanged("ClipContents"); } }
	}

	public UIClipper.ClipMethod ClipMethod
	{
		get { return clipMethod; }
		set { if (clipMethod != value) { clipMethod = value; NotifyPropertyChanged("ClipMethod"); } }
	}

	/// <summary>
	/// The inset of the clip rectangle from the element's edges, in screen units.
	/// </summary>
	public RectOffset ClipBorder
	{
		get { return _clipBorder; }
		// No layout input changes, so the notification is skipped and only this element and those
		// below it are redrawn.
		set { _clipBorder = value ?? new RectOffset(); InvalidateRecursive(InvalidateFlags.Render | InvalidateFlags.Mesh, false); }
	}

	/// <summary>
	/// The four corners of the clip area (top-left, top-right, bottom-right, bottom-left), filled by UIClipper.
	/// </summary>
	public Vector2[] ClipRect
	{
		get { return clipRect; }
	}

	public bool CastShadows
	{
		get { return castShadows; }
		set { if (castShadows != value) { castShadows = value; NotifyPropertyChanged("CastShadows"); } }
	}

	public bool ReceiveShadows
	{
		get { return receiveShadows; }
		set { if (receiveShadows != value) { receiveShadows = value; NotifyPropertyChanged("ReceiveShadows"); } }
	}

	/// <summary>
	/// A UIRoot that takes this element's input although it is not under it.
	/// </summary>
	public UIRoot UIRootOverride
	{
		get { return uiRootOverride; }
		set { uiRootOverride = value; }
	}

	// PROPERTIES: RENDER TRANSFORM.

	public UITransform RenderTransform
	{
		get { return renderTransform; }
	}

	public float Angle
	{
		get { return renderTransform.angle; }
		set { if (renderTransform.angle != value) { renderTransform.angle = value; NotifyPropertyChanged("Angle"); } }
	}

	public Vector3 Rotation
	{
		get { return renderTransform.rotation; }
		set { if (renderTransform.rotation != value) { renderTransform.rotation = value; NotifyPropertyChanged("Rotation"); } }
	}

	public Vector2 Scale
	{
		get { return renderTransform.scale; }
		set { if (renderTransform.scale != value) { renderTransform.scale = value; NotifyPropertyChanged("Scale"); } }
	}

	/// <summary>
	/// An extra offset of the rendered element from its arranged place, in screen units (y down).
	/// </summary>
	public Vector2 Offset
	{
		get { return renderTransform.offset; }
		set { if (renderTransform.offset != value) { renderTransform.offset = value; NotifyPropertyChanged("Offset"); } }
	}

	public Vector2 Pivot
	{
		get { return renderTransform.pivot; }
		set { if (renderTransform.pivot != value) { renderTransform.pivot = value; NotifyPropertyChanged("Pivot"); } }
	}

	// PROPERTIES: LAYOUT RESULTS.

	public Size DesiredSize
	{
		get { return desiredSize; }
	}

	public Size RenderSize
	{
		get { return _renderSize; }
	}

	/// <summary>
	/// The element's top-left corner in its parent, in screen units (y down), set by Arrange or by the parent panel.
	/// </summary>
	public Vector2 RenderOffset
	{
		get { return renderOffset; }
		set
		{
			if (renderOffset != value)
			{
				renderOffset = value;
				SetFlag(CoreFlags.RenderDirty, true);
			}
		}
	}

	/// <summary>
	/// The rectangle the parent last arranged this element in.
	/// </summary>
	public Rect FinalRect
	{
		get { return finalRect; }
		set { finalRect = value; }
	}

	public Size PreviousConstraint
	{
		get { return previousConstraint; }
	}

	public Rect PreviousArrangeRect
	{
		get { return previousArrangeRect; }
	}

	public LinkedListNode<UIElement> MeasureQueueNode
	{
		get { return measureQueueNode; }
		set { measureQueueNode = value; }
	}

	public LinkedListNode<UIElement> ArrangeQueueNode
	{
		get { return arrangeQueueNode; }
		set { arrangeQueueNode = value; }
	}

	// PROPERTIES: TREE.

	public UIElement Parent
	{
		get { return parent; }
	}

	public UIRoot Root
	{
		get { return root; }
	}

	/// <summary>
	/// The nearest UIElements under this one in the transform hierarchy.
	/// </summary>
	public virtual UIElement[] Children
	{
		get
		{
			// The shared list is cleared before and after, and each call returns a new array, so
			// callers may keep the result. CollectChildElements never reads Children.
			scratchChildren.Clear();
			CollectChildElements(CachedTransform, scratchChildren);
			UIElement[] result = scratchChildren.ToArray();
			scratchChildren.Clear();
			return result;
		}
	}

	public Transform CachedTransform
	{
		get
		{
			if (cachedTransform == null)
			{
				cachedTransform = transform;
			}
			return cachedTransform;
		}
	}

	// UNITY INTERFACE.

	protected virtual void Awake()
	{
		cachedTransform = transform;

		// The static flag makes these subscribers register once for all elements; each subscriber
		// acts on the element passed to it.
		if ((propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIElement) == 0)
		{
			foreach (string property in new string[] { "Width", "Height", "MinWidth", "MinHeight", "MaxWidth", "MaxHeight", "Margin", "MarginFloat", "MarginMode", "ContributeToMeasure" })
			{
				// Size inputs measure the element and its parent again, placement inputs only
				// arrange, and transform inputs only redraw. The redraw is recursive because the
				// children hang off this transform.
				new PropertyChangedSubscriber<UIElement>(property).Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Size));
			}
			foreach (string property in new string[] { "HorizontalAlignment", "VerticalAlignment", "Row", "Column", "RowSpan", "ColumnSpan", "Dock", "HorizontalOffset", "VerticalOffset", "OffsetX", "OffsetY" })
			{
				new PropertyChangedSubscriber<UIElement>(property).Do(x => x.Invalidate(InvalidateFlags.ArrangeSelf | InvalidateFlags.Size));
			}
			foreach (string property in new string[] { "Angle", "Rotation", "Scale", "Offset", "Pivot" })
			{
				new PropertyChangedSubscriber<UIElement>(property).Do(x => x.InvalidateRecursive(InvalidateFlags.Render, false));
			}
			new PropertyChangedSubscriber<UIElement>("ZIndex").Do(x => x.InvalidateRecursive(InvalidateFlags.Render, false));
			// Visibility changes both the size (Collapsed measures as empty) and what is drawn
			// below.
			new PropertyChangedSubscriber<UIElement>("Visibility").Do(x =>
			{
				x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Size);
				x.InvalidateRecursive(InvalidateFlags.Render | InvalidateFlags.Mesh, false);
			});
			foreach (string property in new string[] { "ClipContents", "ClipMethod" })
			{
				new PropertyChangedSubscriber<UIElement>(property).Do(x => x.InvalidateRecursive(InvalidateFlags.Render | InvalidateFlags.Mesh, false));
			}
			propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIElement;
		}

		SetFlag(CoreFlags.ClipScaleAdjust, clipScaleAdjust);
	}

	protected virtual void OnEnable()
	{
		// ActiveInHierarchy is set before anything else, because LayoutRoot only looks for a root
		// while it is set.
		SetFlag(CoreFlags.ActiveInHierarchy, true);
		RefreshParentChildRelationships();

		SetFlag(CoreFlags.RenderDirty | CoreFlags.MeshDirty, true);
		// On a first enable, NeverMeasured is still set, so these calls reach the parent or
		// request an update instead of queuing.
		InvalidateMeasure();
		InvalidateArrange();
		if (parent != null)
		{
			parent.InvalidateMeasure();
		}
	}

	protected virtual void OnDisable()
	{
		SetFlag(CoreFlags.ActiveInHierarchy, false);
		// A disabled element leaves the queues so the root does not lay it out. The parent
		// measures again because its children may have changed.
		RemoveFromQueues();
		if (parent != null)
		{
			parent.InvalidateMeasure();
		}
	}

	protected virtual void OnDestroy()
	{
		RemoveFromQueues();
		ResetAllEvents();
	}

	protected virtual void OnTransformParentChanged()
	{
		// Hierarchy changes made while inactive are picked up by OnEnable instead.
		if (ReadFlag(CoreFlags.ActiveInHierarchy))
		{
			RefreshParentChildRelationships();
			InvalidateMeasure();
		}
	}

	protected virtual void OnTransformChildrenChanged()
	{
		if (ReadFlag(CoreFlags.ActiveInHierarchy))
		{
			RefreshChildren();
			InvalidateMeasure();
		}
	}

	// OVERRIDABLES.

	/// <summary>
	/// The size the element wants within the constraint (margins already taken off). Default: the largest child.
	/// </summary>
	protected virtual Size MeasureOverride(Size constraint)
	{
		Size result = new Size();
		UIElement[] elements = Children;
		for (int i = 0; i < elements.Length; i++)
		{
			UIElement child = elements[i];
			if (child == null)
			{
				continue;
			}
			child.Measure(constraint);
			result.width = Mathf.Max(result.width, child.DesiredSize.width);
			result.height = Mathf.Max(result.height, child.DesiredSize.height);
		}
		return result;
	}

	/// <summary>
	/// Arranges the children within the final size and returns the size used. Default: every child fills it.
	/// </summary>
	protected virtual Size ArrangeOverride(Size finalSize)
	{
		UIElement[] elements = Children;
		Rect childRect = new Rect(0, 0, finalSize.width, finalSize.height);
		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i] != null)
			{
				elements[i].Arrange(childRect);
			}
		}
		return finalSize;
	}

	/// <summary>
	/// Whether the element draws a mesh of its own.
	/// </summary>
	protected virtual bool HasMesh()
	{
		return false;
	}

	/// <summary>
	/// Rebuilds the element's mesh for its render size, given how much of it the clip area cuts away.
	/// </summary>
	protected virtual void BuildMesh(UIClipper.ClipStatus clipStatus)
	{
	}

	/// <summary>
	/// Places the element's transform from its arranged offset, size and render transform, when render-dirty.
	/// </summary>
	protected virtual void RenderOverride()
	{
		if (!ReadFlag(CoreFlags.RenderDirty))
		{
			return;
		}

		Transform t = CachedTransform;
		Vector2 pivot = renderTransform.pivot;

		float parentPivotX = 0.0f;
		float parentPivotY = 0.0f;
		// The parent's pivot is only taken off when the parent element's transform is the direct
		// transform parent. Through an intermediate GameObject, the origin is that object's.
		if (parent != null && parent.CachedTransform == t.parent)
		{
			parentPivotX = parent.renderTransform.pivot.x * parent._renderSize.width;
			parentPivotY = parent.renderTransform.pivot.y * parent._renderSize.height;
		}

		// The transform origin sits at the element's pivot and is placed relative to the parent's
		// pivot, so both are corrected for here. The y axis is negated because layout runs y down.
		// Example: renderOffset (10, 20), pivot (0.5, 0.5), size 100 x 40 and parent pivot (0, 0)
		// give a local position of (60, -40).
		float x = renderOffset.x + renderTransform.offset.x + pivot.x * _renderSize.width - parentPivotX;
		float y = renderOffset.y + renderTransform.offset.y + pivot.y * _renderSize.height - parentPivotY;
		// A higher ZIndex gives a lower local z; a UIRoot keeps the z it was given.
		float z = (this is UIRoot) ? t.localPosition.z : -zIndex;

		t.localPosition = new Vector3(x, -y, z);
		t.localRotation = Quaternion.Euler(renderTransform.rotation.x, renderTransform.rotation.y, renderTransform.rotation.z + renderTransform.angle);
		t.localScale = new Vector3(renderTransform.scale.x, renderTransform.scale.y, 1.0f);
	}

	/// <summary>
	/// Makes the element a child of this one (in the transform hierarchy) and lays it out.
	/// </summary>
	public virtual void AddChild(UIElement childToAdd)
	{
		if (childToAdd == null || childToAdd == this)
		{
			return;
		}
		// With worldPositionStays false, the child is placed by layout rather than kept where it
		// was. It also takes this element's layer.
		childToAdd.CachedTransform.SetParent(CachedTransform, false);
		childToAdd.gameObject.layer = gameObject.layer;
		RefreshParentChildRelationships();
		InvalidateMeasure();
		InvalidateRender();
	}

	/// <summary>
	/// Removes the child element from this one and destroys its GameObject.
	/// </summary>
	public void DestroyChild(UIElement childToDestroy)
	{
		if (childToDestroy == null)
		{
			return;
		}
		// The child leaves the queues first, so the root does not lay out a destroyed element.
		childToDestroy.RemoveFromQueues();
		GameObject childObject = childToDestroy.gameObject;
		// Destroy only takes effect at the end of the frame, so the child is unparented first.
		// That drops it out of Children before RefreshParentChildRelationships runs.
		// DestroyImmediate covers edit mode, where Destroy cannot be used.
		childObject.transform.SetParent(null, false);
		if (Application.isPlaying)
		{
			UnityEngine.Object.Destroy(childObject);
		}
		else
		{
			UnityEngine.Object.DestroyImmediate(childObject);
		}
		RefreshParentChildRelationships();
		InvalidateMeasure();
	}

	/// <summary>
	/// Forces the element to run its update now (for elements that animate in Update).
	/// </summary>
	public virtual void ForceUpdate()
	{
	}

	/// <summary>
	/// Finds this element's parent element and root again, and those of every element below it.
	/// </summary>
	public virtual void RefreshParentChildRelationships()
	{
		cachedTransform = transform;
		parent = UIUtility.FindParentElement(CachedTransform.parent != null ? CachedTransform.parent.gameObject : null);
		root = FindRoot();
		RefreshChildren();

		UIElement[] elements = Children;
		for (int i = 0; i < elements.Length; i++)
		{
			if (elements[i] != null && elements[i].gameObject.activeInHierarchy)
			{
				// Inactive children are refreshed when they are enabled.
				elements[i].RefreshParentChildRelationships();
			}
		}
	}

	/// <summary>
	/// Drops every listener of the element's events.
	/// </summary>
	public virtual void ResetAllEvents()
	{
	}

	/// <summary>
	/// Whether a touch that starts on this element may pass on to the elements under it.
	/// </summary>
	public virtual bool CanRaycastThrough()
	{
		return true;
	}

	/// <summary>
	/// Refreshes the cached children (panels and decorators keep theirs).
	/// </summary>
	protected virtual void RefreshChildren()
	{
	}

	protected virtual void OnCastShadowsChanged(bool cast)
	{
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer != null)
		{
			meshRenderer.shadowCastingMode = cast ? ShadowCastingMode.On : ShadowCastingMode.Off;
		}
	}

	protected virtual void OnReceiveShadowsChanged(bool receive)
	{
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		if (meshRenderer != null)
		{
			meshRenderer.receiveShadows = receive;
		}
	}

	// PROPERTY CHANGES.

	/// <summary>
	/// Runs the subscribers registered for the property on this element's class and its base classes.
	/// </summary>
	protected void NotifyPropertyChanged(string propertyName)
	{
		PropertyChangedRegistry.Notify(this, propertyName);
	}

	// FLAGS.

	public bool ReadFlag(CoreFlags flag)
	{
		return (coreFlags & flag) != 0;
	}

	protected void SetFlag(CoreFlags flag, bool value)
	{
		if (value)
		{
			coreFlags |= flag;
		}
		else
		{
			coreFlags &= ~flag;
		}
	}

	// INVALIDATION.

	public void Invalidate(InvalidateFlags flags)
	{
		if ((flags & InvalidateFlags.Measure) != 0)
		{
			InvalidateMeasure();
		}
		if ((flags & (InvalidateFlags.Arrange | InvalidateFlags.ArrangeSelf)) != 0)
		{
			InvalidateArrange();
		}
		// Size also makes the parent measure and arrange again, since the element's share of the
		// parent's space may change.
		if ((flags & InvalidateFlags.Size) != 0 && parent != null)
		{
			parent.InvalidateMeasure();
			parent.InvalidateArrange();
		}
		if ((flags & InvalidateFlags.RenderRecursive) != 0)
		{
			InvalidateRecursive(InvalidateFlags.Render, false);
		}
		else if ((flags & InvalidateFlags.Render) != 0)
		{
			InvalidateRender();
		}
		if ((flags & InvalidateFlags.Mesh) != 0)
		{
			InvalidateMesh();
		}
	}

	/// <summary>
	/// Invalidates this element and every element below it.
	/// </summary>
	public void InvalidateRecursive(InvalidateFlags flags, bool includeInactive)
	{
		// RenderRecursive is stripped for this call only, or Invalidate would start a second
		// recursion over the same subtree. The children get the flags unchanged and strip it
		// themselves.
		Invalidate(flags & ~InvalidateFlags.RenderRecursive);
		UIElement[] elements = Children;
		for (int i = 0; i < elements.Length; i++)
		{
			UIElement child = elements[i];
			if (child != null && (includeInactive || child.gameObject.activeInHierarchy))
			{
				child.InvalidateRecursive(flags, includeInactive);
			}
		}
	}

	public void InvalidateMeasure()
	{
		SetFlag(CoreFlags.MeasureDirty | CoreFlags.ArrangeDirty, true);
		// An element that was never measured stays off the queue. The call climbs until it reaches
		// a measured ancestor, or a parentless one that only requests an update.
		if (ReadFlag(CoreFlags.NeverMeasured))
		{
			// never measured: its parent's measure will reach it
			if (parent != null && parent != this)
			{
				parent.InvalidateMeasure();
			}
			else
			{
				RequestRootUpdate();
			}
			return;
		}
		UIRoot r = LayoutRoot;
		// A non-null node marks the element as already queued, so repeated invalidations queue it
		// only once.
		if (r != null && measureQueueNode == null)
		{
			measureQueueNode = LinkedListPool<UIElement>.AddLast(r.MeasureQueue, this);
		}
		RequestRootUpdate();
	}

	public void InvalidateArrange()
	{
		SetFlag(CoreFlags.ArrangeDirty, true);
		UIRoot r = LayoutRoot;
		// An element that was never measured is not queued for arrange; it is arranged through its
		// parent's pass.
		if (r != null && arrangeQueueNode == null && !ReadFlag(CoreFlags.NeverMeasured))
		{
			arrangeQueueNode = LinkedListPool<UIElement>.AddLast(r.ArrangeQueue, this);
		}
		RequestRootUpdate();
	}

	public void InvalidateRender()
	{
		SetFlag(CoreFlags.RenderDirty, true);
		RequestRootUpdate();
	}

	public void InvalidateMesh()
	{
		SetFlag(CoreFlags.MeshDirty, true);
		RequestRootUpdate();
	}

	// LAYOUT.

	/// <summary>
	/// Works out DesiredSize for the available size (margins included), through MeasureOverride.
	/// </summary>
	public void Measure(Size availableSize)
	{
		// Leaving the queue first keeps the root from measuring this element again in the same
		// pass.
		if (measureQueueNode != null)
		{
			LinkedListPool<UIElement>.Push(measureQueueNode);
			measureQueueNode = null;
		}

		bool neverMeasured = ReadFlag(CoreFlags.NeverMeasured);
		// Measuring is skipped only for an element that was measured before, is not dirty and gets
		// the same constraint. SameSize treats NaN as equal to NaN.
		if (!neverMeasured && !ReadFlag(CoreFlags.MeasureDirty) && SameSize(availableSize, previousConstraint))
		{
			return;
		}

		previousConstraint = availableSize;
		SetFlag(CoreFlags.MeasureDirty | CoreFlags.NeverMeasured, false);

		Size oldDesiredSize = desiredSize;
		Size newDesiredSize;

		if (visibility == VisibilityType.Collapsed)
		{
			newDesiredSize = new Size();
		}
		else
		{
			RefreshChildren();

			Size marginSize = AdjustedMarginSize();
			Size frameworkAvailable = new Size(
				Mathf.Max(availableSize.width - marginSize.width, 0.0f),
				Mathf.Max(availableSize.height - marginSize.height, 0.0f));

			MinMax mm = new MinMax();
			mm.Calculate(this);

			// The constraint handed to MeasureOverride is clamped into Min/Max, so a MinWidth
			// larger than the space offered still reaches the override.
			frameworkAvailable.width = Mathf.Max(mm.minWidth, Mathf.Min(frameworkAvailable.width, mm.maxWidth));
			frameworkAvailable.height = Mathf.Max(mm.minHeight, Mathf.Min(frameworkAvailable.height, mm.maxHeight));

			Size desired = MeasureOverride(frameworkAvailable);
			// An infinite or NaN result counts as zero rather than spreading up the tree.
			if (float.IsNaN(desired.width) || float.IsInfinity(desired.width))
			{
				desired.width = 0.0f;
			}
			if (float.IsNaN(desired.height) || float.IsInfinity(desired.height))
			{
				desired.height = 0.0f;
			}

			desired.width = Mathf.Min(Mathf.Max(desired.width, mm.minWidth), mm.maxWidth);
			desired.height = Mathf.Min(Mathf.Max(desired.height, mm.minHeight), mm.maxHeight);

			// Margins are added back and the result is capped to the available size. Example:
			// available 300 x 200, margins that come to 20 x 20, Width 100 at scalar 1, and an
			// override that wants 120 x 50. The override is given 100 x 180, its result is clamped
			// to 100 x 50, and DesiredSize is 120 x 70.
			newDesiredSize = new Size(
				Mathf.Max(0.0f, Mathf.Min(desired.width + marginSize.width, availableSize.width)),
				Mathf.Max(0.0f, Mathf.Min(desired.height + marginSize.height, availableSize.height)));

			// MeasureOverride has still run, so the children are measured; only the reported size
			// is dropped.
			if (!contributeToMeasure)
			{
				newDesiredSize = new Size();
			}
		}

		desiredSize = newDesiredSize;

		// A new measure always calls for a new arrange, whether or not the size changed.
		SetFlag(CoreFlags.ArrangeDirty, true);
		InvalidateArrange();

		// The parent is told only of a changed size, and not on the first measure, which comes
		// from the parent's own pass.
		if (!neverMeasured && !SameSize(oldDesiredSize, newDesiredSize) && parent != null && parent != this)
		{
			parent.InvalidateMeasure();
		}
	}

	/// <summary>
	/// Places the element in the rectangle of its parent (margins included), through ArrangeOverride; sets
	/// RenderSize, RenderOffset and FinalRect.
	/// </summary>
	public void Arrange(Rect finalRectangle)
	{
		if (arrangeQueueNode != null)
		{
			LinkedListPool<UIElement>.Push(arrangeQueueNode);
			arrangeQueueNode = null;
		}

		if (ReadFlag(CoreFlags.MeasureDirty) || ReadFlag(CoreFlags.NeverMeasured))
		{
			// An element that was never measured uses the rectangle's size as its constraint;
			// otherwise it uses its last constraint.
			Measure(ReadFlag(CoreFlags.NeverMeasured) ? new Size(finalRectangle.width, finalRectangle.height) : previousConstraint);
		}

		bool neverArranged = ReadFlag(CoreFlags.NeverArranged);
		if (!neverArranged && !ReadFlag(CoreFlags.ArrangeDirty) && finalRectangle == previousArrangeRect)
		{
			return;
		}

		previousArrangeRect = finalRectangle;
		finalRect = finalRectangle;
		SetFlag(CoreFlags.ArrangeDirty | CoreFlags.NeverArranged, false);

		Size oldRenderSize = _renderSize;
		Vector2 oldRenderOffset = renderOffset;

		if (visibility == VisibilityType.Collapsed)
		{
			_renderSize = new Size();
			// A collapsed element keeps its position with a zero size.
			renderOffset = new Vector2(finalRectangle.x, finalRectangle.y);
		}
		else
		{
			RefreshChildren();

			Size marginSize = AdjustedMarginSize();
			Size arrangeSize = new Size(
				Mathf.Max(0.0f, finalRectangle.width - marginSize.width),
				Mathf.Max(0.0f, finalRectangle.height - marginSize.height));

			Size unclippedDesired = new Size(
				Mathf.Max(0.0f, desiredSize.width - marginSize.width),
				Mathf.Max(0.0f, desiredSize.height - marginSize.height));

			// An element gets at least its desired size even when the parent offers less.
			// ComputeAlignmentOffset then places the larger ink left/top.
			if (arrangeSize.width < unclippedDesired.width)
			{
				arrangeSize.width = unclippedDesired.width;
			}
			if (arrangeSize.height < unclippedDesired.height)
			{
				arrangeSize.height = unclippedDesired.height;
			}

			// Only Stretch takes the space offered. Any other alignment gets exactly the desired
			// size and is positioned by ComputeAlignmentOffset.
			if (horizontalAlignment != HorizontalAlignmentType.Stretch)
			{
				arrangeSize.width = unclippedDesired.width;
			}
			if (verticalAlignment != VerticalAlignmentType.Stretch)
			{
				arrangeSize.height = unclippedDesired.height;
			}

			MinMax mm = new MinMax();
			mm.Calculate(this);

			// The arrange size never drops below the desired size, since the cap is the larger of
			// desired and Max. Example: desired 120, MaxWidth 100, offered 300 with Stretch: 300
			// is capped to 120.
			arrangeSize.width = Mathf.Min(arrangeSize.width, Mathf.Max(unclippedDesired.width, mm.maxWidth));
			arrangeSize.height = Mathf.Min(arrangeSize.height, Mathf.Max(unclippedDesired.height, mm.maxHeight));

			Size inkSize = ArrangeOverride(arrangeSize);
			_renderSize = inkSize;

			// The ink is placed by its size capped at Max, while RenderSize keeps the uncapped
			// size.
			Size clippedInkSize = new Size(Mathf.Min(inkSize.width, mm.maxWidth), Mathf.Min(inkSize.height, mm.maxHeight));
			Size clientSize = new Size(
				Mathf.Max(0.0f, finalRectangle.width - marginSize.width),
				Mathf.Max(0.0f, finalRectangle.height - marginSize.height));

			Vector2 offset = ComputeAlignmentOffset(clientSize, clippedInkSize);
			offset.x += finalRectangle.x + AdjustedMarginLeft();
			offset.y += finalRectangle.y + AdjustedMarginTop();
			renderOffset = offset;
		}

		if (!SameSize(oldRenderSize, _renderSize))
		{
			// a new size moves the children (they hang off the pivot) and changes the mesh
			InvalidateRecursive(InvalidateFlags.Render, false);
			InvalidateMesh();
		}
		else if (oldRenderOffset != renderOffset)
		{
			InvalidateRender();
		}
	}

	/// <summary>
	/// Places the transforms and rebuilds the meshes of this element and those below it that are dirty,
	/// clipping them to the clip areas above them.
	/// </summary>
	public void Render()
	{
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		// RenderOverride leaves RenderDirty set, so the collision plane and the clip checks below
		// still see it.
		RenderOverride();
		if (ReadFlag(CoreFlags.RenderDirty))
		{
			FitCollisionPlane();
		}

		UIClipper.ClipStatus clipStatus = UIClipper.ClipStatus.None;
		if (UIClipper.NeedsClipping())
		{
			clipStatus = UIClipper.CalculateClipStatus(this, UIClipper.GetClipPolygon());
		}

		bool renderDirty = ReadFlag(CoreFlags.RenderDirty);
		if (HasMesh())
		{
			// With a Partial status, the mesh is rebuilt whenever the element moved, not just when
			// the status changes, because the clip edge then crosses it elsewhere.
			bool clipChanged = clipStatus != previousClipStatus || (renderDirty && clipStatus == UIClipper.ClipStatus.Partial);
			if (ReadFlag(CoreFlags.MeshDirty) || clipChanged)
			{
				SetFlag(CoreFlags.MeshDirty, false);
				BuildMesh(clipStatus);
			}
		}
		else
		{
			SetFlag(CoreFlags.MeshDirty, false);
		}
		previousClipStatus = clipStatus;
		SetFlag(CoreFlags.RenderDirty, false);

		bool pushedClip = false;
		// The clip is pushed after this element's own mesh is built, so it clips only the
		// descendants. It is merged with the ancestors' area and popped after the children.
		if (clipContents && visibility == VisibilityType.Visible)
		{
			Vector2[] worldClip = UIClipper.CalculateWorldSpaceClipRect(this, true);
			Vector2[] merged = UIClipper.MergeClipAreas(UIClipper.GetClipPolygon(), (Vector2[])worldClip.Clone());
			UIClipper.PushClippingInfo(merged, clipMethod);
			pushedClip = true;
		}

		UIElement[] elements = Children;
		for (int i = 0; i < elements.Length; i++)
		{
			UIElement child = elements[i];
			// Nested UIRoots are not rendered from here.
			if (child != null && !(child is UIRoot))
			{
				if (renderDirty && UIClipper.NeedsClipping())
				{
					// the clip area moved with this element: the children's clipping must be worked out again
					child.SetFlag(CoreFlags.RenderDirty, true);
				}
				child.Render();
			}
		}

		if (pushedClip)
		{
			UIClipper.PopClippingInfo();
		}
	}

	/// <summary>
	/// Fits the object's collision plane, if it has one (a control's touch area), to the element's render size.
	/// </summary>
	private void FitCollisionPlane()
	{
		UICollisionPlane collisionPlane = GetComponent<UICollisionPlane>();
		if (collisionPlane != null)
		{
			collisionPlane.Extents = new Vector2(_renderSize.width, _renderSize.height);
			// The plane is centred on the rectangle, measured from the pivot with y up. Example:
			// pivot (0, 0) and size 100 x 40 give a centre of (50, -20).
			collisionPlane.Center = new Vector3(_renderSize.width * (0.5f - renderTransform.pivot.x), _renderSize.height * -(0.5f - renderTransform.pivot.y), 0.0f);
		}
	}

	// QUERIES.

	/// <summary>
	/// Whether this element and every element above it are active and Visible.
	/// </summary>
	public bool GetIsVisibleInHierarchy()
	{
		if (!gameObject.activeInHierarchy)
		{
			return false;
		}
		for (UIElement e = this; e != null; e = e.parent)
		{
			if (e.visibility != VisibilityType.Visible)
			{
				return false;
			}
			// The walk stops at an element that is its own parent.
			if (e.parent == e)
			{
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// Puts this element and everything under it on its UIRoot's layer.
	/// </summary>
	public void TraverseApplyLayer()
	{
		UIRoot layerRoot = this as UIRoot;
		if (layerRoot == null)
		{
			layerRoot = root;
		}
		if (layerRoot != null)
		{
			Helper.SetLayer(gameObject, layerRoot.Layer);
		}
	}

	/// <summary>
	/// Lets this element grow to fill the scroll viewer's viewport, and no wider (or taller) where it can't scroll.
	/// </summary>
	public void SetMinMaxFromScrollViewport(UIScrollViewer scrollViewer)
	{
		if (scrollViewer == null)
		{
			return;
		}
		float scalar = UIManager.DefinitionScalar;
		Size viewport = scrollViewer.ViewportSize;
		// ViewportSize is in screen units and Min/Max are in reference units, hence the division.
		// Max is pinned only on an axis whose scroll bar is Disabled.
		MinWidth = viewport.width / scalar;
		MinHeight = viewport.height / scalar;
		if (scrollViewer.HorizontalScrollBarVisibility == UIScrollViewer.ScrollBarVisibilityType.Disabled)
		{
			MaxWidth = viewport.width / scalar;
		}
		if (scrollViewer.VerticalScrollBarVisibility == UIScrollViewer.ScrollBarVisibilityType.Disabled)
		{
			MaxHeight = viewport.height / scalar;
		}
	}

	// MESH HELPERS.

	/// <summary>
	/// Shears the vertices by the skew angles (degrees): x by y along skew.x, y by x along skew.y.
	/// </summary>
	protected void SkewVertices(Vector2 skew, List<Vector3> vertices)
	{
		if (vertices == null)
		{
			return;
		}
		float tanX = Mathf.Tan(skew.x * Mathf.Deg2Rad);
		float tanY = Mathf.Tan(skew.y * Mathf.Deg2Rad);
		for (int i = 0; i < vertices.Count; i++)
		{
			Vector3 v = vertices[i];
			// Example: skew.x of 45 gives a tan of 1, so (0, 10) becomes (10, 10).
			vertices[i] = new Vector3(v.x + v.y * tanX, v.y + v.x * tanY, v.z);
		}
	}

	protected void SkewVertices(Vector2 skew, Vector3[] vertices)
	{
		if (vertices == null)
		{
			return;
		}
		float tanX = Mathf.Tan(skew.x * Mathf.Deg2Rad);
		float tanY = Mathf.Tan(skew.y * Mathf.Deg2Rad);
		for (int i = 0; i < vertices.Length; i++)
		{
			Vector3 v = vertices[i];
			vertices[i] = new Vector3(v.x + v.y * tanX, v.y + v.x * tanY, v.z);
		}
	}

	// SIZE HELPERS.

	public static Size RectOffsetToSize(RectOffset offset)
	{
		if (offset == null)
		{
			return new Size();
		}
		return new Size(offset.left + offset.right, offset.top + offset.bottom);
	}

	/// <summary>
	/// The size a fractional margin takes up (x left + width right, y top + height bottom).
	/// </summary>
	public static Size RectToSize(Rect rect)
	{
		return new Size(rect.x + rect.width, rect.y + rect.height);
	}

	/// <summary>
	/// Where an ink of the given size sits within the client size, by the element's alignments.
	/// </summary>
	protected Vector2 ComputeAlignmentOffset(Size clientSize, Size inkSize)
	{
		Vector2 offset = Vector2.zero;

		HorizontalAlignmentType ha = horizontalAlignment;
		VerticalAlignmentType va = verticalAlignment;

		// Stretch with an ink bigger than the client falls back to left/top. Otherwise Stretch
		// centres, which for an ink the size of the client gives 0. Example: client 200 and ink
		// 120 give 40 for Center and 80 for Right.
		if (ha == HorizontalAlignmentType.Stretch && inkSize.width > clientSize.width)
		{
			ha = HorizontalAlignmentType.Left;
		}
		if (va == VerticalAlignmentType.Stretch && inkSize.height > clientSize.height)
		{
			va = VerticalAlignmentType.Top;
		}

		if (ha == HorizontalAlignmentType.Center || ha == HorizontalAlignmentType.Stretch)
		{
			offset.x = (clientSize.width - inkSize.width) * 0.5f;
		}
		else if (ha == HorizontalAlignmentType.Right)
		{
			offset.x = clientSize.width - inkSize.width;
		}

		if (va == VerticalAlignmentType.Center || va == VerticalAlignmentType.Stretch)
		{
			offset.y = (clientSize.height - inkSize.height) * 0.5f;
		}
		else if (va == VerticalAlignmentType.Bottom)
		{
			offset.y = clientSize.height - inkSize.height;
		}

		return offset;
	}

	// PRIVATE.

	private UIRoot LayoutRoot
	{
		get
		{
			// The root is looked up lazily, and only while the element is active.
			if (root == null && ReadFlag(CoreFlags.ActiveInHierarchy))
			{
				root = FindRoot();
			}
			return root;
		}
	}

	private void RequestRootUpdate()
	{
		UIRoot r = LayoutRoot;
		if (r != null)
		{
			r.RequiresUpdate = true;
		}
	}

	private UIRoot FindRoot()
	{
		UIRoot self = this as UIRoot;
		if (self != null)
		{
			return self;
		}
		// The search passes over GameObjects that are not elements; a UIRoot is its own root.
		for (Transform t = CachedTransform.parent; t != null; t = t.parent)
		{
			UIRoot r = t.GetComponent<UIRoot>();
			if (r != null)
			{
				return r;
			}
		}
		return null;
	}

	private void RemoveFromQueues()
	{
		if (measureQueueNode != null)
		{
			LinkedListPool<UIElement>.Push(measureQueueNode);
			measureQueueNode = null;
		}
		if (arrangeQueueNode != null)
		{
			LinkedListPool<UIElement>.Push(arrangeQueueNode);
			arrangeQueueNode = null;
		}
	}

	private Size AdjustedMarginSize()
	{
		Size size = (marginMode == MarginPresets.Normal) ? RectOffsetToSize(margin) : RectToSize(marginFloat);
		return UIUtility.AdjustForDefinition(size);
	}

	private float AdjustedMarginLeft()
	{
		return UIUtility.AdjustForDefinition(marginMode == MarginPresets.Normal ? (float)(margin != null ? margin.left : 0) : marginFloat.x);
	}

	private float AdjustedMarginTop()
	{
		return UIUtility.AdjustForDefinition(marginMode == MarginPresets.Normal ? (float)(margin != null ? margin.top : 0) : marginFloat.y);
	}

	/// <summary>
	/// The nearest UIElements under the transform, looking through GameObjects that hold none.
	/// </summary>
	protected static void CollectChildElements(Transform parentTransform, List<UIElement> result)
	{
		if (parentTransform == null)
		{
			return;
		}
		for (int i = 0; i < parentTransform.childCount; i++)
		{
			Transform child = parentTransform.GetChild(i);
			// Inactive children are skipped along with everything under them. A GameObject without
			// a UIElement is looked through, and finding an element stops the descent, so only the
			// nearest elements are returned.
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			UIElement element = child.GetComponent<UIElement>();
			if (element != null)
			{
				result.Add(element);
			}
			else
			{
				CollectChildElements(child, result);
			}
		}
	}

	private static bool SameFloat(float a, float b)
	{
		// NaN never equals itself, so without this check, setting a NaN Width (auto) again would
		// notify every time.
		return a == b || (float.IsNaN(a) && float.IsNaN(b));
	}

	private static bool SameSize(Size a, Size b)
	{
		return SameFloat(a.width, b.width) && SameFloat(a.height, b.height);
	}
}
