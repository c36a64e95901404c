/*
 * A single-child scroll container: measuring and arranging lay the child out on a larger canvas
 * and decide which scroll bars show, and BuildMesh draws either nine-sliced scroll bars or, when
 * the child is a paginated UIStackPanel, a row of page dots. Touch input flows from OnClick/OnDrag
 * and the per-frame Update into targetPos. UpdateViewPosition clamps targetPos through ClampPos
 * and eases currentPos toward it. Assigning the result to ScrollPosition raises a property change,
 * and InvalidateScrollPosition then moves the child via ApplyScrollPositionToChild. The fields
 * hasFocus, mouseCaptured, velocity, targetPos and currentPos are shared by all of these paths.
 * UpdateViewExtents must refresh panelMin/panelMax and the view size before any clamp uses them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The scrolled content is the base class's Child. Scrolling never re-runs layout: it only shifts
/// the child's FinalRect and RenderOffset, and the child is still measured with unbounded size on
/// each axis whose scroll bar is not Disabled.
/// </summary>
public sealed class UIScrollViewer : UIControl
{
    [SerializeField]
    protected string verticalBackground = string.Empty;
    [SerializeField]
    protected string verticalSlider = string.Empty;
    [SerializeField]
    protected string horizontalBackground = string.Empty;
    [SerializeField]
    protected string horizontalSlider = string.Empty;
    [SerializeField]
    protected string pageIndicator = string.Empty;
    [SerializeField]
    protected UIAtlas atlas;
    [SerializeField]
    protected float verticalBackgroundAdjust;
    [SerializeField]
    protected float verticalSliderAdjust;
    [SerializeField]
    protected float horizontalBackgroundAdjust;
    [SerializeField]
    protected float horizontalSliderAdjust;
    [SerializeField]
    protected float pageIndicatorAdjust;
    [SerializeField]
    protected bool snapToNearestChild;

    [SerializeField]
    protected bool detectSwipeSnap;

    [SerializeField]
    protected SnapLocationType snapLocation;

    [SerializeField]
    protected bool ignoreDisabledScrollTolerance;

    [SerializeField]
    protected bool resetScrollOnEnable = true;
    [SerializeField]
    protected float dragPushDistance = 50.0f;
    [SerializeField]
    protected float dragPushSpeed = 500.0f;

    /// <summary>
    /// NaN means "no limit" for all four limits. ClampPos turns NaN into 0 for a minimum and
    /// float.MaxValue for a maximum, so the content extent alone bounds the scroll.
    /// </summary>
    [SerializeField]
    protected float verticalLimitMin = float.NaN;
    [SerializeField]
    protected float verticalLimitMax = float.NaN;
    [SerializeField]
    protected float horizontalLimitMin = float.NaN;
    [SerializeField]
    protected float horizontalLimitMax = float.NaN;

    enum ScrollBarTypes
    {
        VertBkg,
        VertSld,
        HorzBkg,
        HorzSld,
        NumScrollBarTypes
    }

    public enum ScrollBarVisibilityType
    {
        Disabled,
        Auto,
        Hidden,
        Visible
    }

    public enum ScrollBarLocationType
    {
        Bottom,
        Top
    }

    public enum SnapLocationType
    {
        VerticalTop,
        VerticalCenter,
        VerticalBottom,

        HorizontalLeft,
        HorizontalCenter,
        HorizontalRight
    }

    [SerializeField]
    protected ScrollBarVisibilityType verticalScrollBarVisibility = ScrollBarVisibilityType.Visible;
    [SerializeField]
    protected ScrollBarVisibilityType horizontalScrollBarVisibility = ScrollBarVisibilityType.Auto;
    [SerializeField]
    protected ScrollBarLocationType horizontalScrollBarLocation = ScrollBarLocationType.Top;

    /// <summary>
    /// Filled in MeasureOverride from the serialized settings, and used by ArrangeOverride,
    /// BuildMesh and InvalidateScrollPosition. Auto becomes Visible only when the child overruns
    /// the viewport; Hidden and Disabled always become Collapsed.
    /// </summary>
    UIElement.VisibilityType computedHorizontalScrollBarVisibility;
    UIElement.VisibilityType computedVerticalScrollBarVisibility;

    /// <summary>
    /// Scratch buffers shared by every instance. The scroll-bar branch of BuildMesh clears them and
    /// refills them on each build, so they hold nothing between calls.
    /// </summary>
    static List<Vector3> meshVertices = new List<Vector3>();
    static List<Color> meshColours = new List<Color>();
    static List<Vector2> meshUVs = new List<Vector2>();
    static List<int> meshTriangles = new List<int>();

    UIBorderDrawer borderDrawer = null;

    Mesh mesh = null;
    MeshFilter meshFilter = null;
    MeshRenderer meshRenderer = null;

    //helper variables for scroll position
    private Size viewportSize = new Size();
    private Size extentSize = new Size();
    /// <summary>
    /// Horizontal scroll grows positive as content moves left (the child x is -scrollPosition.x).
    /// Vertical scroll runs from 0 down to negative values as content moves up, matching panelMin.y
    /// = -extent height.
    /// </summary>
    private Vector2 scrollPosition = Vector2.zero;
    /// <summary>
    /// Snapshot taken by OnClick. OnRelease compares against it to detect a quick swipe, and OnDrag
    /// uses the start point to decide pass-through.
    /// </summary>
    private Vector2 startingInputPos = Vector2.zero;
    private System.DateTime startInputTime = System.DateTime.Now;
    private Vector2 startingScrollPos = Vector2.zero;

    /// <summary>
    /// Scroll bar thicknesses in pixels, computed by RecalculateScrollBarSizes. Each
    /// ScrollBarWidth/Height is the larger of the background and slider sprite sizes, and stays 0
    /// without an atlas.
    /// </summary>
    private float verticalBackgroundWidth, verticalSliderWidth, verticalScrollBarWidth;
    private float horizontalBackgroundHeight, horizontalSliderHeight, horizontalScrollBarHeight;
    public Size ViewportSize { get { return viewportSize; } }
    public Size ExtentSize { get { return extentSize; } }
    // allow scroll viewer to override the extent size of the child for rendering and hit testing
    public Size ExtentSizeOverride { get; set; }
    /// <summary>
    /// When true, ArrangeOverride, UpdateViewExtents and the slider geometry use ExtentSizeOverride
    /// instead of the child's desired size.
    /// </summary>
    public bool ExtentSizeOverrideValid { get; set; }
    public bool ResetScrollOnEnable { get { return resetScrollOnEnable; } set { resetScrollOnEnable = value; } }
    public bool SnapToNearestChild { get { return snapToNearestChild; } set { snapToNearestChild = value; } }
    public bool DetectSwipeSnap { get { return detectSwipeSnap; } set { detectSwipeSnap = value; } }
    public bool HasFocus { get { return hasFocus; } }
    public SnapLocationType SnapLocation { get { return snapLocation; } set { if (snapLocation != value) { snapLocation = value; NotifyPropertyChanged("SnapLocation"); } } }

    /// <summary>
    /// Child constraint remembered from the last measure that had an enabled axis. When both bars
    /// are Disabled it is reused, so the child keeps the size it had while scrollable; zero
    /// components are first seeded from the incoming constraint.
    /// </summary>
    Size prevChildConstraint = new Size();
    /// <summary>
    /// Scroll bounds rebuilt by UpdateViewExtents: x spans 0 to the extent width, y spans minus the
    /// extent height to 0. ClampPos reads these values.
    /// </summary>
    Vector2 panelMin = Vector2.zero, panelMax = Vector2.zero;
    /// <summary>
    /// currentPos is what is displayed and is written to ScrollPosition each update. targetPos is
    /// where input, inertia, snapping or SetTargetPosition want to go. currentPos eases toward the
    /// clamped targetPos.
    /// </summary>
    private Vector3 currentPos = Vector3.zero;
    private Vector3 targetPos = Vector3.zero;
    /// <summary>
    /// Inertia in UI units per second. It is set from touch velocity while dragging and decays in
    /// UpdateViewPosition once focus is lost; Moving and GetIsMoving test its magnitude.
    /// </summary>
    Vector3 velocity = Vector3.zero;
    public UIElement nearestChildElement = null;
    public int nearestChildIndex;
    /// <summary>
    /// Selects the alternate vertical clamp branch in ClampPos. Nothing here sets it, so it must be
    /// assigned from outside.
    /// </summary>
    public bool contentIsTopAligned;

    /// <summary>
    /// Set by a non-immediate SetTargetPosition so currentPos eases to the target even when no
    /// clamping happened. BeginMouseCapture clears it.
    /// </summary>
    bool forceInterp;
    float viewWidth;
    float viewHeight;
    /// <summary>
    /// Fraction of the remaining gap currentPos covers per target frame. BeginMouseCapture sets 0.9
    /// for tight finger tracking, and EndMouseCapture restores 0.1 for a soft settle.
    /// </summary>
    float damping = 0.1f;

    public ScrollBarVisibilityType HorizontalScrollBarVisibility
    {
        get { return horizontalScrollBarVisibility; }
        set
        {
            if (horizontalScrollBarVisibility != value)
            {
                horizontalScrollBarVisibility = value;
                NotifyPropertyChanged("HorizontalScrollBarVisibility");
            }
        }
    }

    public ScrollBarLocationType HorizontalScrollBarLocation
    {
        get { return horizontalScrollBarLocation; }
        set
        {
            if (horizontalScrollBarLocation != value)
            {
                horizontalScrollBarLocation = value;
                NotifyPropertyChanged("HorizontalScrollBarLocation");
            }
        }
    }

    public ScrollBarVisibilityType VerticalScrollBarVisibility
    {
        get { return verticalScrollBarVisibility; }
        set
        {
            if (verticalScrollBarVisibility != value)
            {
                verticalScrollBarVisibility = value;
                NotifyPropertyChanged("VerticalScrollBarVisibility");
            }
        }
    }

    /// <summary>
    /// Mouse capture positions are in UI units (after ScaleMousePosition). mouseCaptureDragDelta is
    /// the total drag since capture began. ClampPos uses it as a rubber-band allowance, and
    /// EndMouseCapture zeroes it.
    /// </summary>
    Vector3 mouseCaptureStartPos = Vector3.zero;
    Vector3 mouseCapturePrevPos = Vector3.zero;
    Vector3 mouseCaptureDragDelta = Vector3.zero;
    bool mouseCaptured = false;
    bool hasFocus = false;
    /// <summary>
    /// When an axis is not constrained, Update passes -2048 instead of 0 as that axis's shrink to
    /// Helper.ShrinkRect before testing whether the touch starts capture.
    /// </summary>
    bool constrainMouseCaptureX = true;
    bool constrainMouseCaptureY = true;

    /// <summary>
    /// True from OnClick until the first drag longer than 10 units. That drag decides whether the
    /// gesture is handed to an enclosing scroll viewer.
    /// </summary>
    bool checkPassThrough = false;

    Material material = null;

    public UIAtlas Atlas
    {
        get { return atlas; }
        set
        {
            if (atlas != value)
            {
                atlas = value;
                NotifyPropertyChanged("Atlas");
            }
        }
    }

    public string VerticalBackground
    {
        get { return verticalBackground; }
        set
        {
            if (verticalBackground != value)
            {
                verticalBackground = value;
                NotifyPropertyChanged("VerticalBackground");
            }
        }
    }

    public float VerticalBackgroundAdjust
    {
        get { return verticalBackgroundAdjust; }
        set
        {
            if (verticalBackgroundAdjust != value)
            {
                verticalBackgroundAdjust = value;
                NotifyPropertyChanged("VerticalBackgroundAdjust");
            }
        }
    }

    public string VerticalSlider
    {
        get { return verticalSlider; }
        set
        {
            if (verticalSlider != value)
            {
                verticalSlider = value;
                NotifyPropertyChanged("VerticalSlider");
            }
        }
    }

    public float VerticalSliderAdjust
    {
        get { return verticalSliderAdjust; }
        set
        {
            if (verticalSliderAdjust != value)
            {
                verticalSliderAdjust = value;
                NotifyPropertyChanged("VerticalSliderAdjust");
            }
        }
    }

    public string HorizontalBackground
    {
        get { return horizontalBackground; }
        set
        {
            if (horizontalBackground != value)
            {
                horizontalBackground = value;
                NotifyPropertyChanged("HorizontalBackground");
            }
        }
    }

    public float HorizontalBackgroundAdjust
    {
        get { return horizontalBackgroundAdjust; }
        set
        {
            if (horizontalBackgroundAdjust != value)
            {
                horizontalBackgroundAdjust = value;
                NotifyPropertyChanged("HorizontalBackgroundAdjust");
            }
        }
    }

    public string HorizontalSlider
    {
        get { return horizontalSlider; }
        set
        {
            if (horizontalSlider != value)
            {
                horizontalSlider = value;
                NotifyPropertyChanged("HorizontalSlider");
            }
        }
    }

    public float HorizontalSliderAdjust
    {
        get { return horizontalSliderAdjust; }
        set
        {
            if (horizontalSliderAdjust != value)
            {
                horizontalSliderAdjust = value;
                NotifyPropertyChanged("HorizontalSliderAdjust");
            }
        }
    }

    public string PageIndicator
    {
        get { return pageIndicator; }
        set
        {
            if (pageIndicator != value)
            {
                pageIndicator = value;
                NotifyPropertyChanged("PageIndicator");
            }
        }
    }

    public float PageIndicatorAdjust
    {
        get { return pageIndicatorAdjust; }
        set
        {
            if (pageIndicatorAdjust != value)
            {
                pageIndicatorAdjust = value;
                NotifyPropertyChanged("PageIndicatorAdjust");
            }
        }
    }

    public float DragPushDistance
    {
        get { return dragPushDistance; }
        set
        {
            if (dragPushDistance != value)
            {
                dragPushDistance = value;
                NotifyPropertyChanged("DragPushDistance");
            }
        }
    }

    public float DragPushSpeed
    {
        get { return dragPushSpeed; }
        set
        {
            if (dragPushSpeed != value)
            {
                dragPushSpeed = value;
                NotifyPropertyChanged("DragPushSpeed");
            }
        }
    }

    /// <summary>
    /// Every change raises "ScrollPosition", which the Awake subscriber routes to
    /// InvalidateScrollPosition. Setting the same value does nothing.
    /// </summary>
    public Vector2 ScrollPosition
    {
        get { return scrollPosition; }
        set
        {
            if (scrollPosition != value)
            {
                scrollPosition = value;
                NotifyPropertyChanged("ScrollPosition");
            }
        }
    }

    public float VerticalLimitMin
    {
        get { return verticalLimitMin; }
        set
        {
            if (verticalLimitMin != value)
            {
                verticalLimitMin = value;
                NotifyPropertyChanged("VerticalLimitMin");
            }
        }
    }

    public float VerticalLimitMax
    {
        get { return verticalLimitMax; }
        set
        {
            if (verticalLimitMax != value)
            {
                verticalLimitMax = value;
                NotifyPropertyChanged("VerticalLimitMax");
            }
        }
    }

    public float HorizontalLimitMin
    {
        get { return horizontalLimitMin; }
        set
        {
            if (horizontalLimitMin != value)
            {
                horizontalLimitMin = value;
                NotifyPropertyChanged("HorizontalLimitMin");
            }
        }
    }

    public float HorizontalLimitMax
    {
        get { return horizontalLimitMax; }
        set
        {
            if (horizontalLimitMax != value)
            {
                horizontalLimitMax = value;
                NotifyPropertyChanged("HorizontalLimitMax");
            }
        }
    }

    public bool IgnoreDisabledScrollTolerance
    {
        get { return ignoreDisabledScrollTolerance; }
        set { ignoreDisabledScrollTolerance = value; }
    }

    /// <summary>
    /// Bar thickness depends only on sprite sizes: vertical bars take sprite widths and horizontal
    /// bars take sprite heights. A missing atlas or sprite name leaves that size at 0, so the bar
    /// reserves no space.
    /// </summary>
    protected void RecalculateScrollBarSizes()
    {
        verticalBackgroundWidth = 0.0f;
        verticalSliderWidth = 0.0f;
        verticalScrollBarWidth = 0.0f;
        horizontalBackgroundHeight = 0.0f;
        horizontalSliderHeight = 0.0f;
        horizontalScrollBarHeight = 0.0f;

        if (atlas)
        {
            UIAtlas.SpriteUVs uvs;

            uvs = atlas.GetNamedSpriteUVs(verticalBackground);
            if (uvs != null)
            {
                Size atlasSize = atlas.GetSizeInPixels(uvs);
                verticalBackgroundWidth = atlasSize.width;
            }

            uvs = atlas.GetNamedSpriteUVs(verticalSlider);
            if (uvs != null)
            {
                Size atlasSize = atlas.GetSizeInPixels(uvs);
                verticalSliderWidth = atlasSize.width;
            }

            uvs = atlas.GetNamedSpriteUVs(horizontalBackground);
            if (uvs != null)
            {
                Size atlasSize = atlas.GetSizeInPixels(uvs);
                horizontalBackgroundHeight = atlasSize.height;
            }

            uvs = atlas.GetNamedSpriteUVs(horizontalSlider);
            if (uvs != null)
            {
                Size atlasSize = atlas.GetSizeInPixels(uvs);
                horizontalSliderHeight = atlasSize.height;
            }

            verticalScrollBarWidth = Math.Max(verticalBackgroundWidth, verticalSliderWidth);
            horizontalScrollBarHeight = Math.Max(horizontalBackgroundHeight, horizontalSliderHeight);
        }

        InvalidateRender();
    }

    /// <summary>
    /// The mesh only needs rebuilding when something drawn depends on scroll position: a visible
    /// bar's thumb, or the page dots (any non-empty pageIndicator name). The child is moved in
    /// every case.
    /// </summary>
    protected void InvalidateScrollPosition()
    {
        if (atlas)
        {
            if (computedHorizontalScrollBarVisibility == VisibilityType.Visible ||
                computedVerticalScrollBarVisibility == VisibilityType.Visible ||
                pageIndicator != string.Empty)
            {
                Invalidate(InvalidateFlags.Render | InvalidateFlags.Mesh);
            }
        }

        ApplyScrollPositionToChild();
    }

    /// <summary>
    /// Uses a fixed threshold of 50 units per second; GetIsMoving lets callers pick their own
    /// threshold.
    /// </summary>
    public bool Moving { get { if(velocity.magnitude > 50.0f) return true; return false; } }

    public bool GetIsMoving(float tolerance)
    {
        if (velocity.magnitude > tolerance) return true;

        return false;
    }

    public void ResetVelocity()
    {
        velocity = Vector3.zero;
    }

    protected override void Awake()
    {
        base.Awake();
        // Handlers are registered once per type, guarded by a static flag bit, not once per
        // instance. Each handler receives the instance that raised the change as x.
        if ((UIElement.propertyChangedSubscriberFlags & PropertyChangedSubscriberFlags.UIScrollViewer) == 0)
        {
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("HorizontalScrollBarVisibility").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("HorizontalScrollBarLocation").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Arrange | InvalidateFlags.Mesh));
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("VerticalScrollBarVisibility").Do(x => x.Invalidate(InvalidateFlags.Measure | InvalidateFlags.Mesh));
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("Atlas").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("VerticalBackground").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("VerticalBackgroundAdjust").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("VerticalSlider").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("VerticalSliderAdjust").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("HorizontalBackground").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("HorizontalBackgroundAdjust").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("HorizontalSlider").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("HorizontalSliderAdjust").Do(x => x.RecalculateScrollBarSizes());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("PageIndicator").Do(x => x.Invalidate(InvalidateFlags.Mesh));
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("PageIndicatorAdjust").Do(x => x.Invalidate(InvalidateFlags.Mesh));
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("ScrollPosition").Do(x => x.InvalidateScrollPosition());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("Scale").Do(x => x.InvalidateScrollPosition());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("SnapLocation").Do(x => x.Invalidate(InvalidateFlags.Arrange));
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("VerticalLimitMin").Do(x => x.UpdateViewPosition());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("VerticalLimitMax").Do(x => x.UpdateViewPosition());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("HorizontalLimitMin").Do(x => x.UpdateViewPosition());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("HorizontalLimitMax").Do(x => x.UpdateViewPosition());
            new ZALVATIA.PropertyChangedSubscriber<UIScrollViewer>("Visibility").Do(x => x.VisibilityChanged());

            UIElement.propertyChangedSubscriberFlags |= PropertyChangedSubscriberFlags.UIScrollViewer;
        }

        // Runs after the subscribers exist, so the bar sizes are valid before the first measure.
        RecalculateScrollBarSizes();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Scroll state is reset only when no root is set yet and resetScrollOnEnable is on.
        // Otherwise the previous position survives a disable/enable cycle.
        if (root == null && resetScrollOnEnable) { currentPos = Vector3.zero; targetPos = Vector3.zero; }

        // Clearing focus and capture prevents a touch that was in progress when the object was
        // disabled from driving the view after re-enabling.
        hasFocus = false;
        mouseCaptured = false;

        if (root != null)
        {
            root.InstallTouchEventsForElement(this, OnClick, OnRelease, OnLeave, OnDrag);
        }
    }
    protected override void OnDisable()
    {
        base.OnDisable();

        if (root != null)
        {
            root.RemoveTouchEventsForElement(this, OnClick, OnRelease, OnLeave, OnDrag);
        }
    }

    /// <summary>
    /// The mesh was created by this component in BuildMesh, so it is destroyed here; the border
    /// drawer also gets its own teardown.
    /// </summary>
    protected override void OnDestroy()
    {
        if (mesh)
        {
            Destroy(mesh);
        }
        if (borderDrawer != null)
        {
            borderDrawer.OnDestroy();
        }
        base.OnDestroy();
    }

    /// <summary>
    /// Stops inertia and pins the target to where the view is, so becoming visible again does not
    /// resume an old fling.
    /// </summary>
    protected void VisibilityChanged()
    {
        velocity = Vector3.zero;
        targetPos = currentPos;
    }

    /// <summary>
    /// Per-frame driver. It refreshes extents, ends capture when touch 0 ends, begins capture once
    /// a focused touch lies inside the render rect, and runs inertia and settling only while
    /// unfocused. Drag movement itself arrives through OnDrag.
    /// </summary>
    protected void Update()
    {
        UpdateViewExtents();

        if (mouseCaptured)
        {
            if (ZALVATIA.InputManager.Instance.TouchEnded(0))
            {
                EndMouseCapture(Vector2.zero);
            }
        }
        else if (hasFocus)
        {
            // The render rect's height can be negative, so its absolute value is taken before the
            // Contains test.
            Rect rect = UIUtility.CalculateRenderRect(this);
            rect.height = Math.Abs(rect.height);
            float xshrink = 0.0f, yshrink = 0.0f;
            if (!constrainMouseCaptureX) xshrink = -2048;
            if (!constrainMouseCaptureY) yshrink = -2048;
            rect = Helper.ShrinkRect(rect, xshrink, yshrink);

            Vector3 start = ZALVATIA.InputManager.Instance.TouchPosition(0);
            // Touch positions have y measured from the bottom of the screen; flipping makes y grow
            // downward like the render rect before both are scaled.
            start.y = Screen.height - start.y;
            Vector3 adjustedStart = ScaleMousePosition(start);

            if (rect.Contains(adjustedStart))
            {
                BeginMouseCapture(Vector2.zero);
            }
        }

        // While focused, OnDrag drives UpdateViewPosition instead, so this call would duplicate
        // movement.
        if (!hasFocus && GetIsVisibleInHierarchy())
        {
            UpdateViewPosition();
        }
    }

    public override void ForceUpdate()
    {
        if (gameObject)
            Update();
    }

    /// <summary>
    /// The root may change when parents change, so touch handlers are installed again on it when
    /// the object is active.
    /// </summary>
    public override void RefreshParentChildRelationships()
    {
        base.RefreshParentChildRelationships();

        if (root != null && gameObject.activeInHierarchy)
        {
            root.InstallTouchEventsForElement(this, OnClick, OnRelease, OnLeave, OnDrag);
        }
    }

    public void SetChildMinMaxForViewport(UIElement child)
    {
        if (child != null)
        {
            child.SetMinMaxFromScrollViewport(this);
        }
    }

    /// <summary>
    /// Focus set here blocks inertia in Update until release. The start position, time and scroll
    /// are recorded for swipe paging in OnRelease.
    /// </summary>
    protected override void OnClick(Vector2 clickPosition)
    {
        base.OnClick(clickPosition);

        hasFocus = true;
        checkPassThrough = true;
        startingInputPos = clickPosition;
        startInputTime = System.DateTime.Now;
        startingScrollPos = scrollPosition;
    }

    /// <summary>
    /// A quick horizontal swipe on a paginated stack panel moves exactly one page. The move happens
    /// when the release comes within 0.5 s and the finger travelled at least 25 units times
    /// DefinitionScalar. Vertical snap locations never page here.
    /// </summary>
    protected override void OnRelease(Vector2 releasePosition)
    {
        base.OnRelease(releasePosition);

        if (SnapToNearestChild && detectSwipeSnap)
        {
            var stackPanel = Child as UIStackPanel;
            if (stackPanel && stackPanel.Paginate)
            {
                float duration = 0.5f;
                float threshold = 25;
                if (System.DateTime.Now - startInputTime < TimeSpan.FromSeconds(duration))
                {
                    switch (snapLocation)
                    {
                        case SnapLocationType.VerticalBottom:
                        case SnapLocationType.VerticalCenter:
                        case SnapLocationType.VerticalTop:
                            break;
                        case SnapLocationType.HorizontalLeft:
                        case SnapLocationType.HorizontalCenter:
                        case SnapLocationType.HorizontalRight:
                            {
                                float offset = releasePosition.x - startingInputPos.x;
                                if (Math.Abs(offset) >= threshold * ZALVATIA.UIManager.DefinitionScalar)
                                {
                                    float stackWidth = FinalRect.width;
                                    // The start page is rounded from the scroll x at touch-down.
                                    // Example: a width of 400 and a start x of 800 give page 2. A
                                    // leftward swipe (negative offset) targets page 3 at x 1200. A
                                    // page past either end is later bounded by ClampPos.
                                    int fn = Mathf.RoundToInt(startingScrollPos.x / stackWidth);
                                    int page = offset < 0 ? fn + 1 : fn - 1;
                                    SetTargetPosition(new Vector3(page * stackWidth, scrollPosition.y, 0));
                                }
                            }
                            break;
                    }
                }
            }
        }
        hasFocus = false;
    }

    /// <summary>
    /// Drag handling first decides whether the gesture belongs to this viewer. If it does not, the
    /// touch is passed to the next scroll viewer under the finger; otherwise the view follows the
    /// drag.
    /// </summary>
    protected override void OnDrag(Vector2 dragPosition)
    {
        base.OnDrag(dragPosition);

        if (checkPassThrough)
        {
            Vector2 delta = dragPosition - startingInputPos;
            bool passthrough = false;
            if (delta.magnitude > 10.0f)
            {
                // The angle is measured from straight down, so 45 to 135 degrees (or -135 to -45)
                // means mostly sideways. Example: a delta of (20, 5) gives about 104 degrees,
                // which is horizontal. A gesture along a Disabled axis passes through.
                float angle = Mathf.Atan2(delta.x, -delta.y) * Mathf.Rad2Deg;
                if (angle > 45.0f && angle < 135.0f || angle > -135.0f && angle < -45.0f)
                {
                    if (horizontalScrollBarVisibility == ScrollBarVisibilityType.Disabled)
                        passthrough = true;
                }
                else
                {
                    if (verticalScrollBarVisibility == ScrollBarVisibilityType.Disabled)
                        passthrough = true;
                }
                checkPassThrough = false;
            }

            if (passthrough)
            {
                bool gotUs = false;

                if (root && root.CameraUI)
                {
                    Ray ray = root.CameraUI.ScreenPointToRay(ZALVATIA.InputManager.Instance.TouchPosition(0));
                    UIRaycastHit[] hits = MonoSingletonAuto<UICollisionPlaneManager>.Instance.Raycast(ray, root.CalculateRootLayers());
                    // Hits are sorted near to far. Only a scroll viewer hit after this one counts,
                    // meaning one behind it such as an enclosing viewer; it receives a synthetic
                    // click and takes input control.
                    Array.Sort(hits, (x, y) => { return x.distance.CompareTo(y.distance); });
                    for (int i = 0; i < hits.Length; ++i)
                    {
                        UIElement elm = hits[i].element;
                        if (gotUs)
                        {
                            UIScrollViewer parentScrollViewer = elm as UIScrollViewer;
                            if (parentScrollViewer)
                            {
                                EndMouseCapture(Vector2.zero);
                                parentScrollViewer.OnClick(dragPosition);
                                root.SwitchInputControl(parentScrollViewer);
                                break;
                            }
                        }
                        if (elm == this)
                            gotUs = true;
                    }
                }
            }
            else
            {
                UpdateViewPosition();
            }
        }
        else
        {
            UpdateViewPosition();
        }
    }

    /// <summary>
    /// Measurement picks bar visibility and gives the child unbounded room on each scrollable axis.
    /// For Auto bars the child is measured, checked for overrun, and re-measured with the bar's
    /// space removed. The result is the child size plus bar space, capped at the constraint.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        ScrollBarVisibilityType verticalScrollBarVisibility = this.verticalScrollBarVisibility;
        ScrollBarVisibilityType horizontalScrollBarVisibility = this.horizontalScrollBarVisibility;

        if (Child == null)
            return new Size();

        Size desiredSize = new Size();
        bool vsbAuto = verticalScrollBarVisibility == ScrollBarVisibilityType.Auto;
        bool hsbAuto = horizontalScrollBarVisibility == ScrollBarVisibilityType.Auto;
        bool vsbDisabled = verticalScrollBarVisibility == ScrollBarVisibilityType.Disabled;
        bool hsbDisabled = horizontalScrollBarVisibility == ScrollBarVisibilityType.Disabled;

        // Only Visible starts as visible. Auto may turn visible below, and Hidden scrolls without
        // drawing a bar.
        VisibilityType vsb = ((this.verticalScrollBarVisibility == ScrollBarVisibilityType.Visible) ? VisibilityType.Visible : VisibilityType.Collapsed);
        VisibilityType hsb = ((this.horizontalScrollBarVisibility == ScrollBarVisibilityType.Visible) ? VisibilityType.Visible : VisibilityType.Collapsed);

        computedHorizontalScrollBarVisibility = hsb;
        computedVerticalScrollBarVisibility = vsb;

        Size childConstraint = constraint;
        if (hsbDisabled && vsbDisabled)
        {
            // With both axes Disabled the child is measured at the last scrollable constraint
            // rather than the current one. The two zero checks seed that constraint the first
            // time.
            if (prevChildConstraint.width == 0) prevChildConstraint.width = constraint.width;
            if (prevChildConstraint.height == 0) prevChildConstraint.height = constraint.height;
            childConstraint = prevChildConstraint;
        }
        else
        {
            // Hidden also counts as scrollable here, so only Disabled keeps the child bound to the
            // viewport on that axis.
            if (!hsbDisabled) childConstraint.width = float.PositiveInfinity;
            if (!vsbDisabled) childConstraint.height = float.PositiveInfinity;
            prevChildConstraint = childConstraint;
        }

        // With no Auto bar the final visibility is already known, so bar space is removed before
        // the only measure. Subtracting from an infinite side leaves it infinite.
        if (!hsbAuto && !vsbAuto)
        {
            if (computedHorizontalScrollBarVisibility == VisibilityType.Visible)
                childConstraint.height -= horizontalScrollBarHeight;
            if (computedVerticalScrollBarVisibility == VisibilityType.Visible)
                childConstraint.width -= verticalScrollBarWidth;
        }

        Child.Measure(childConstraint);

        if (hsbAuto || vsbAuto)
        {
            // calculate the ability for the child to overrun the viewport size
            _sMM.Calculate(this);

            // Overrun compares the child's desired size against the smaller of the incoming
            // constraint and the maxWidth/maxHeight that _sMM.Calculate(this) just filled in.
            bool horizontalOverrun = hsbAuto && (Child.DesiredSize.width > Math.Min(constraint.width, _sMM.maxWidth));
            bool verticalOverrun = vsbAuto && (Child.DesiredSize.height > Math.Min(constraint.height, _sMM.maxHeight));

            if (horizontalOverrun) computedHorizontalScrollBarVisibility = VisibilityType.Visible;
            if (verticalOverrun) computedVerticalScrollBarVisibility = VisibilityType.Visible;

            if (computedHorizontalScrollBarVisibility == VisibilityType.Visible)
                childConstraint.height -= horizontalScrollBarHeight;
            if (computedVerticalScrollBarVisibility == VisibilityType.Visible)
                childConstraint.width -= verticalScrollBarWidth;

            if (horizontalOverrun || verticalOverrun)
            {
                Child.InvalidateMeasure();
                Child.Measure(childConstraint);
            }

            // if we are showing both scroll bars only after considering the constrained size then see if we can remove the horizontal one
            // due to the vertical one being introduced
            if (hsbAuto && vsbAuto && horizontalOverrun != verticalOverrun)
            {
                // Only the axis that did not overrun in the first pass is re-tested. A newly
                // visible bar can shrink the room on the other axis, and at most one extra bar is
                // turned on, horizontal first.
                bool horizontalOverrunResized = !horizontalOverrun && (Child.DesiredSize.width > Math.Min(constraint.width, _sMM.maxWidth));
                bool verticalOverrunResized = !verticalOverrun && (Child.DesiredSize.height > Math.Min(constraint.height, _sMM.maxHeight));

                if (horizontalOverrunResized) computedHorizontalScrollBarVisibility = VisibilityType.Visible;
                else if (verticalOverrunResized) computedVerticalScrollBarVisibility = VisibilityType.Visible;

                if (horizontalOverrunResized || verticalOverrunResized)
                {
                    Child.InvalidateMeasure();
                    Child.Measure(childConstraint);
                }
            }
        }

        // Example: a child 300 wide with a visible 12-pixel vertical bar asks for 312, but never
        // more than constraint.width.
        float horizontalScrollBarAddedSpace = (computedHorizontalScrollBarVisibility == VisibilityType.Visible) ? horizontalScrollBarHeight : 0.0f;
        float verticalScrollBarAddedSpace = (computedVerticalScrollBarVisibility == VisibilityType.Visible) ? verticalScrollBarWidth : 0.0f;
        desiredSize.width = Math.Min(Child.DesiredSize.width + verticalScrollBarAddedSpace, constraint.width);
        desiredSize.height = Math.Min(Child.DesiredSize.height + horizontalScrollBarAddedSpace, constraint.height);

        return desiredSize;
    }

    /// <summary>
    /// Places the child at minus the horizontal scroll and plus the vertical scroll. The child is
    /// at least as large as the viewport, with bar space carved out. A Top horizontal bar pushes
    /// the child down by its height. The matching edges are clipped through _clipBorder.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        if (Child != null)
        {
            Rect finalRect = new Rect(0, 0, Child.DesiredSize.width, Child.DesiredSize.height);
            Size childArrangeSize = arrangeSize;
            // x is subtracted and y is added because horizontal scroll is positive while vertical
            // scroll is negative (see ClampPos).
            finalRect.x -= scrollPosition.x;
            finalRect.y += scrollPosition.y;
            finalRect.width = Math.Max(finalRect.width, arrangeSize.width);
            finalRect.height = Math.Max(finalRect.height, arrangeSize.height);
            if (computedHorizontalScrollBarVisibility == VisibilityType.Visible)
            {
                if (horizontalScrollBarLocation == ScrollBarLocationType.Top)
                {
                    finalRect.y += horizontalScrollBarHeight;
                }
                finalRect.height -= horizontalScrollBarHeight;
                childArrangeSize.height -= horizontalScrollBarHeight;
            }
            if (computedVerticalScrollBarVisibility == VisibilityType.Visible)
            {
                finalRect.width -= verticalScrollBarWidth;
                childArrangeSize.width -= verticalScrollBarWidth;
            }

            // viewportSize is what UpdateViewExtents reads as viewWidth/viewHeight for clamping.
            viewportSize = childArrangeSize;
            Child.Arrange(finalRect);
            extentSize = Child.DesiredSize;

            // The clip border hides content under the bars: top or bottom for the horizontal bar
            // depending on its location, and right for the vertical bar, which is always drawn on
            // the right. Sizes are truncated to whole pixels.
            if (computedHorizontalScrollBarVisibility == VisibilityType.Visible)
            {
                if (horizontalScrollBarLocation == ScrollBarLocationType.Top)
                {
                    _clipBorder.top = (int)horizontalScrollBarHeight;
                    _clipBorder.bottom = 0;
                }
                else
                {
                    _clipBorder.top = 0;
                    _clipBorder.bottom = (int)horizontalScrollBarHeight;
                }
            }
            else
            {
                _clipBorder.top = 0;
                _clipBorder.bottom = 0;
            }
            if (computedVerticalScrollBarVisibility == VisibilityType.Visible)
            {
                _clipBorder.right = (int)verticalScrollBarWidth;
            }
            else
            {
                _clipBorder.right = 0;
            }

            Invalidate(InvalidateFlags.RenderRecursive);
        }

        // The override is applied even without a child, so callers can set the scroll extent
        // independently of layout.
        if (ExtentSizeOverrideValid)
            extentSize = ExtentSizeOverride;

        return arrangeSize;
    }

    /// <summary>
    /// Two mutually exclusive meshes. A paginated UIStackPanel child gets a row of page dots, and
    /// every other child gets up to four nine-sliced scroll bar pieces. Both reuse one dynamic
    /// Mesh, MeshFilter and MeshRenderer, which are created or fetched on first use.
    /// </summary>
    protected override void BuildMesh(UIClipper.ClipStatus clipStatus)
    {
        if (Child == null)
        {
            return;
        }

        var stackPanel = Child as UIStackPanel;
        if (stackPanel && stackPanel.Paginate)
        {
            if (mesh == null)
            {
                mesh = new Mesh();
                mesh.MarkDynamic();
            }
            if (meshFilter == null)
            {
                meshFilter = gameObject.GetComponent<MeshFilter>();
                if (!meshFilter)
                    meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (!meshRenderer)
                    meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }
            if (atlas != null)
            {
                Material atlasMaterial = atlas.GetActiveMaterial(true);

                // Quad corner order is top-left, top-right, bottom-left, bottom-right, matching
                // quadTriangles below. A missing pageIndicator sprite leaves width and height at
                // 0, giving zero-size dots.
                Vector2[] meshUVs = new Vector2[4];

                UIElement[] gChildren = stackPanel.Children;
                int cnt = gChildren.Length;

                float width = 0.0f;
                float height = 0.0f;
                UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(pageIndicator);
                if (uvs != null)
                {
                    meshUVs[0] = new Vector2(uvs.left, uvs.top);
                    meshUVs[1] = new Vector2(uvs.right, uvs.top);
                    meshUVs[2] = new Vector2(uvs.left, uvs.bottom);
                    meshUVs[3] = new Vector2(uvs.right, uvs.bottom);
                    width = uvs.sourceWidth;
                    height = uvs.sourceHeight;
                }

                // Dots are one sprite wide with one sprite-width gap, so n dots need (2n - 1)
                // widths. Example: 5 dots of width 10 need 90, so the row starts 45 left of the
                // centre and each dot steps 20.
                float widthtotal = (float)(cnt + (cnt - 1)) * width;
                float left = -renderTransform.pivot.x * _renderSize.width;
                float top = -renderTransform.pivot.y * _renderSize.height;
                float right = left + _renderSize.width;
                float bottom = top + _renderSize.height;
                left = (left + right) / 2 - widthtotal / 2;
                // The row sits at the bottom of the render area, raised by pageIndicatorAdjust
                // after definition scaling.
                top = (bottom - height) - UIUtility.AdjustForDefinition(pageIndicatorAdjust);

                mesh.Clear();

                //flip
                top = -top;
                bottom = -bottom;

                // V is flipped because y was negated above, keeping the sprite upright after the
                // flip.
                meshUVs[0].y = 1.0f - meshUVs[0].y;
                meshUVs[1].y = 1.0f - meshUVs[1].y;
                meshUVs[2].y = 1.0f - meshUVs[2].y;
                meshUVs[3].y = 1.0f - meshUVs[3].y;

                Vector2[] meshUVs2 = new Vector2[cnt * 4];
                Vector3[] meshVertices2 = new Vector3[cnt * 4];
                Color[] meshColours2 = new Color[cnt * 4];
                int[] meshTriangles2 = new int[cnt * 6];
                int[] quadTriangles = { 0, 1, 2, 2, 1, 3 };

                float cntpos = 0;

                // cntpos is the target page as a fractional index. Example: an extent width of
                // 2000, 5 dots and target x 800 give 2.0. Vertical panels use -targetPos.y because
                // vertical scroll is negative.
                if (stackPanel.Orientation == UIStackPanel.OrientationType.Horizontal)
                    cntpos = (targetPos.x / extentSize.width) * cnt;
                else
                    cntpos = ((-targetPos.y) / extentSize.height) * cnt;

                for (int n = 0; n < cnt; ++n)
                {
                    // The distance from the current page, clamped to [0, 1], becomes transparency.
                    // Dot 2 at cntpos 2.0 is fully opaque, dots one or more pages away drop to
                    // alpha 0.5, and dots between pages blend.
                    float alpha = Mathf.Clamp(Mathf.Abs(n - cntpos), 0f, 1f);

                    for (int i = 0; i < 4; ++i)
                    {
                        meshUVs2[n * 4 + i] = meshUVs[i];
                    }

                    // A z of -20 puts the dots in front of content drawn at z 0 along the negative
                    // axis.
                    meshVertices2[n * 4] = new Vector3(left, top, -20);
                    meshVertices2[n * 4 + 1] = new Vector3(left + width, top, -20);
                    meshVertices2[n * 4 + 2] = new Vector3(left, top - height, -20);
                    meshVertices2[n * 4 + 3] = new Vector3(left + width, top - height, -20);

                    meshColours2[n * 4] = new Color(1f, 1f, 1f, 1f - alpha * 0.5f);
                    meshColours2[n * 4 + 1] = new Color(1f, 1f, 1f, 1f - alpha * 0.5f);
                    meshColours2[n * 4 + 2] = new Color(1f, 1f, 1f, 1f - alpha * 0.5f);
                    meshColours2[n * 4 + 3] = new Color(1f, 1f, 1f, 1f - alpha * 0.5f);

                    for (int i = 0; i < 6; ++i)
                    {
                        meshTriangles2[n * 6 + i] = quadTriangles[i] + n * 4;
                    }

                    left += width * 2;
                }

                mesh.vertices = meshVertices2;
                mesh.uv = meshUVs2;
                mesh.colors = meshColours2;
                mesh.triangles = meshTriangles2;
                meshFilter.mesh = mesh;

                // The atlas material is copied only when absent or when the atlas material's name
                // changes. The copy swaps VERTEX_COLOUR_OFF for VERTEX_COLOUR_ON so the per-vertex
                // alpha fades the dots.
                if (atlasMaterial)
                {
                    if (material == null || material.name != atlasMaterial.name)
                    {
                        material = new Material(atlasMaterial);
                        List<string> keywords = new List<string>(material.shaderKeywords);
                        keywords.Remove("VERTEX_COLOUR_OFF");
                        keywords.AddUnique("VERTEX_COLOUR_ON");
                        material.shaderKeywords = keywords.ToArray();
                    }
                }
                meshRenderer.sharedMaterial = material;
            }
        }
        else
        {
            // Scroll bar branch: each visible bar draws a background along the whole edge and a
            // slider whose length and offset come from the viewport-to-content ratio. Each piece
            // is produced by the border drawer into its own dataOUT slot, then merged.
            if (borderDrawer == null)
            {
                borderDrawer = new UIBorderDrawer();
            }
            Size renderSize = RenderSize;

            if (mesh == null)
            {
                mesh = new Mesh();
                mesh.MarkDynamic();
            }
            if (meshFilter == null)
            {
                meshFilter = gameObject.GetComponent<MeshFilter>();
                if (!meshFilter)
                    meshFilter = gameObject.AddComponent<MeshFilter>();
            }
            if (meshRenderer == null)
            {
                meshRenderer = gameObject.GetComponent<MeshRenderer>();
                if (!meshRenderer)
                    meshRenderer = gameObject.AddComponent<MeshRenderer>();
            }

            float x, y, left, top, width, height;
            UIBorderDrawer.DataIN dataIN = new UIBorderDrawer.DataIN();
            UIBorderDrawer.DataOUT[] dataOUT = new UIBorderDrawer.DataOUT[(int)ScrollBarTypes.NumScrollBarTypes];
            for (int i = 0; i < (int)ScrollBarTypes.NumScrollBarTypes; ++i)
            {
                dataOUT[i] = new UIBorderDrawer.DataOUT();
            }

            meshVertices.Clear();
            meshColours.Clear();
            meshUVs.Clear();
            meshTriangles.Clear();

            dataIN.atlas = atlas;
            dataIN.colour = Color.white;
            dataIN.fill = true;
            dataIN.material = atlas ? atlas.GetActiveMaterial(true) : null;
            dataIN.type = UIBorder.BorderType.NineSlice;

            // renderSize becomes the viewport without bars. Bar placement still uses the full
            // RenderSize, so bars sit on the outer edge.
            if (computedVerticalScrollBarVisibility == VisibilityType.Visible)
            {
                renderSize.width -= verticalScrollBarWidth;
            }
            if (computedHorizontalScrollBarVisibility == VisibilityType.Visible)
            {
                renderSize.height -= horizontalScrollBarHeight;
            }

            if (computedVerticalScrollBarVisibility == VisibilityType.Visible && atlas)
            {
                UIAtlas.SpriteInfo atlasSprite = atlas.GetNamedSpriteInfo(verticalBackground);
                UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(verticalBackground);
                if (uvs != null)
                {
                    RectOffset borderSize = atlas.GetBorderSizeInPixels(atlasSprite, uvs);
                    Size atlasSize = atlas.GetSizeInPixels(uvs);
                    Size renderSize2 = new Size(renderSize.width, renderSize.height - 2 * VerticalBackgroundAdjust);
                    //use pivot to decide left or right
                    left = -RenderTransform.pivot.x * RenderSize.width + RenderSize.width - atlasSize.width;
                    // VerticalBackgroundAdjust insets the background from both the top and bottom
                    // edges by the same amount.
                    top = -RenderTransform.pivot.y * RenderSize.height + VerticalBackgroundAdjust;
                    width = atlasSize.width;
                    height = renderSize2.height;
                    dataIN.border = new RectOffset(borderSize.left, borderSize.right, borderSize.top, borderSize.bottom);
                    dataIN.outer = new Rect(left, top, width, height);
                    dataIN.atlasSprite = verticalBackground;
                    borderDrawer.BuildMesh(this, clipStatus, dataIN, ref dataOUT[(int)ScrollBarTypes.HorzBkg]);
                }
            }
            if (computedVerticalScrollBarVisibility == VisibilityType.Visible && atlas)
            {
                UIAtlas.SpriteInfo atlasSprite = atlas.GetNamedSpriteInfo(verticalBackground);
                UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(verticalSlider);
                if (uvs != null)
                {
                    RectOffset borderSize = atlas.GetBorderSizeInPixels(atlasSprite, uvs);
                    Size atlasSize = atlas.GetSizeInPixels(uvs);
                    // The slider track is the bar height minus the background's border top and
                    // bottom (dataIN.border still holds the background's border here), widened by
                    // twice the slider-minus-background adjust.
                    Size renderSize2 = new Size(renderSize.width, renderSize.height - (dataIN.border.top + dataIN.border.bottom - 2 * (VerticalSliderAdjust - VerticalBackgroundAdjust)));
                    // y is the scrolled fraction and x the visible fraction. Example: a child 1000
                    // high, a view 400 and scrollPosition.y -300 give y 0.3 and x 0.4. The thumb
                    // starts 30% down the track and is 40% of its length.
                    y = Math.Max(0.0f, Math.Min(Child.DesiredSize.height - renderSize.height, Math.Max(-scrollPosition.y, 0.0f))) / Math.Max(renderSize.height, Child.DesiredSize.height);
                    x = renderSize.height / Math.Max(renderSize.height, Child.DesiredSize.height);
                    if (ExtentSizeOverrideValid)
                    {
                        if (ZALVATIA.UIManager.DefinitionScalar == 2.0f)
                            y = Math.Max(0.0f, Math.Min((Child.DesiredSize.height - renderSize.height - renderSize2.height) / ZALVATIA.UIManager.DefinitionScalar, Math.Max(-scrollPosition.y, 0.0f))) / Math.Max(renderSize.height, Child.DesiredSize.height);
                        y = UIUtility.AdjustForDefinition(y);
                    }
                    //use pivot to decide left or right
                    left = -RenderTransform.pivot.x * RenderSize.width + RenderSize.width - atlasSize.width;
                    top = -RenderTransform.pivot.y * RenderSize.height + renderSize2.height * y + dataIN.border.top - VerticalSliderAdjust + VerticalBackgroundAdjust;
                    width = atlasSize.width;
                    height = renderSize2.height * x;
                    if (ExtentSizeOverrideValid)
                    {
                        height = UIUtility.AdjustForDefinition(height);
                    }
                    dataIN.border = new RectOffset(borderSize.left, borderSize.right, borderSize.top, borderSize.bottom);
                    dataIN.outer = new Rect(left, top, width, height);
                    dataIN.atlasSprite = verticalSlider;
                    borderDrawer.BuildMesh(this, clipStatus, dataIN, ref dataOUT[(int)ScrollBarTypes.HorzSld]);
                }
            }

            // The horizontal bar mirrors the vertical one. It is inset left and right by
            // horizontalBackgroundAdjust and placed at the top or bottom edge per
            // horizontalScrollBarLocation.
            if (computedHorizontalScrollBarVisibility == VisibilityType.Visible && atlas)
            {
                UIAtlas.SpriteInfo atlasSprite = atlas.GetNamedSpriteInfo(horizontalBackground);
                UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(horizontalBackground);
                if (uvs != null)
                {
                    RectOffset borderSize = atlas.GetBorderSizeInPixels(atlasSprite, uvs);
                    Size atlasSize = atlas.GetSizeInPixels(uvs);
                    Size renderSize2 = new Size(renderSize.width - 2 * horizontalBackgroundAdjust, renderSize.height);
                    //use pivot to decide left or right
                    left = -RenderTransform.pivot.x * RenderSize.width - horizontalBackgroundAdjust;
                    if (horizontalScrollBarLocation == ScrollBarLocationType.Top)
                    {
                        top = -RenderTransform.pivot.y * RenderSize.height;
                    }
                    else
                    {
                        top = -RenderTransform.pivot.y * RenderSize.height + RenderSize.height - atlasSize.height;
                    }
                    width = renderSize2.width;
                    height = atlasSize.height;
                    dataIN.border = new RectOffset(borderSize.left, borderSize.right, borderSize.top, borderSize.bottom);
                    dataIN.outer = new Rect(left, top, width, height);
                    dataIN.atlasSprite = horizontalBackground;
                    borderDrawer.BuildMesh(this, clipStatus, dataIN, ref dataOUT[(int)ScrollBarTypes.VertBkg]);
                }
            }
            if (computedHorizontalScrollBarVisibility == VisibilityType.Visible && atlas)
            {
                UIAtlas.SpriteInfo atlasSprite = atlas.GetNamedSpriteInfo(horizontalBackground);
                UIAtlas.SpriteUVs uvs = atlas.GetNamedSpriteUVs(horizontalSlider);
                if (uvs != null)
                {
                    RectOffset borderSize = atlas.GetBorderSizeInPixels(atlasSprite, uvs);
                    Size atlasSize = atlas.GetSizeInPixels(uvs);
                    Size renderSize2 = new Size(renderSize.width - (dataIN.border.left + dataIN.border.right - 2 * (HorizontalSliderAdjust - HorizontalBackgroundAdjust)), renderSize.height);
                    x = renderSize.width / Math.Max(renderSize.width, Child.DesiredSize.width);
                    // Example: a child 1000 wide, a view 400 and scroll x 300 give y 0.3 (thumb
                    // offset fraction) and x 0.4 (thumb length fraction).
                    y = Math.Max(0.0f, Math.Min(Child.DesiredSize.width - renderSize.width, Math.Max(scrollPosition.x, 0.0f))) / Math.Max(renderSize.width, Child.DesiredSize.width);
                    if (ExtentSizeOverrideValid)
                    {
                        y = UIUtility.AdjustForDefinition(y);
                    }
                    //use pivot to decide left or right
                    left = -RenderTransform.pivot.x * RenderSize.width + renderSize2.width * y + dataIN.border.left - HorizontalSliderAdjust + HorizontalBackgroundAdjust;
                    if (horizontalScrollBarLocation == ScrollBarLocationType.Top)
                    {
                        top = -RenderTransform.pivot.y * RenderSize.height;
                    }
                    else
                    {
                        top = -RenderTransform.pivot.y * RenderSize.height + RenderSize.height - atlasSize.height;
                    }
                    width = renderSize2.width * x;
                    height = atlasSize.height;
                    if (ExtentSizeOverrideValid)
                    {
                        width = UIUtility.AdjustForDefinition(width);
                    }
                    dataIN.border = new RectOffset(borderSize.left, borderSize.right, borderSize.top, borderSize.bottom);
                    dataIN.outer = new Rect(left, top, width, height);
                    dataIN.atlasSprite = horizontalSlider;
                    borderDrawer.BuildMesh(this, clipStatus, dataIN, ref dataOUT[(int)ScrollBarTypes.VertSld]);
                }
            }

            // Pieces are concatenated in slot order; each piece's triangle indices are shifted by
            // the vertices already appended. Example: if the first piece has 16 vertices, the next
            // piece's index 0 becomes 16. Shifting mutates the dataOUT lists in place.
            int pastIndex = 0;
            for (int i = 0; i < (int)ScrollBarTypes.NumScrollBarTypes; ++i)
            {
                if (dataOUT[i].meshVertices != null)
                {
                    for (int n = 0; n < dataOUT[i].meshTriangles.Count; ++n)
                    {
                        dataOUT[i].meshTriangles[n] += pastIndex;
                    }
                    meshVertices.AddRange(dataOUT[i].meshVertices);
                    meshColours.AddRange(dataOUT[i].meshColours);
                    meshUVs.AddRange(dataOUT[i].meshUVs);
                    meshTriangles.AddRange(dataOUT[i].meshTriangles);
                    pastIndex += dataOUT[i].meshVertices.Count;
                }
            }

            mesh.Clear();
            mesh.SetVertices(meshVertices);
            mesh.SetUVs(0, meshUVs);
            mesh.SetColors(meshColours);
            mesh.SetTriangles(meshTriangles, 0);

            meshRenderer.sharedMaterial = dataIN.material;
            meshFilter.mesh = mesh;
        }
    }

    public bool ConstrainMouseCaptureX
    {
        set { constrainMouseCaptureX = value; }
    }

    public bool ConstrainMouseCaptureY
    {
        set { constrainMouseCaptureY = value; }
    }

    /// <summary>
    /// Converts screen pixels to UI units by the ratio of the root's minimum size to the screen,
    /// then applies definition scaling. Example: MinWidth 1024 on a 2048-pixel-wide screen halves x
    /// before scaling.
    /// </summary>
    Vector3 ScaleMousePosition(Vector3 pos)
    {
        Vector3 adjusted = new Vector3(
            UIUtility.AdjustForDefinition(pos.x * (root.MinWidth / Screen.width)),
            UIUtility.AdjustForDefinition(pos.y * (root.MinHeight / Screen.height)),
            pos.z);
        return adjusted;
    }

    /// <summary>
    /// Starting the target from the displayed ScrollPosition means the drag continues from what the
    /// user sees, with no inertia carried over.
    /// </summary>
    void BeginMouseCapture(Vector2 pos)
    {
        mouseCaptureStartPos = mouseCapturePrevPos = ScaleMousePosition(ZALVATIA.InputManager.Instance.TouchPosition(0));
        mouseCaptured = true;
        hasFocus = true;
        forceInterp = false;
        damping = 0.9f;
        velocity = Vector3.zero;

        targetPos.x = ScrollPosition.x;
        targetPos.y = ScrollPosition.y;
        targetPos.z = 0.0f;
    }

    /// <summary>
    /// Zeroing the drag delta removes ClampPos's rubber-band allowance, so any overshoot past the
    /// edges eases back with the softer 0.1 damping.
    /// </summary>
    void EndMouseCapture(Vector2 pos)
    {
        mouseCaptured = false;
        hasFocus = false;
        mouseCaptureDragDelta = Vector3.zero;
        damping = 0.1f;
    }

    /// <summary>
    /// The target moves against the finger by the per-frame delta, and velocity is the negated
    /// touch velocity so inertia continues the same way after release. A Disabled axis is filtered
    /// out later in UpdateViewPosition.
    /// </summary>
    void UpdateMouseCapture()
    {
        if (horizontalScrollBarVisibility != ScrollBarVisibilityType.Disabled ||
            verticalScrollBarVisibility != ScrollBarVisibilityType.Disabled)
        {
            Vector3 curr = ScaleMousePosition(ZALVATIA.InputManager.Instance.TouchPosition(0));
            Vector3 delta = curr - mouseCapturePrevPos;
            mouseCapturePrevPos = curr;
            mouseCaptureDragDelta = curr - mouseCaptureStartPos;
            targetPos -= delta;
            velocity = -ZALVATIA.InputManager.Instance.TouchVelocity(0);
        }
    }

    /// <summary>
    /// One step of scrolling. It applies drag input or inertia to targetPos, clamps it, and eases
    /// or snaps currentPos toward the result. It then publishes currentPos through ScrollPosition
    /// and optionally retargets to the nearest child.
    /// </summary>
    void UpdateViewPosition()
    {
        if (mouseCaptured)
        {
            UpdateMouseCapture();
        }

        if (!hasFocus)
        {
            targetPos = targetPos + velocity * Time.deltaTime;
            // Inertia decays by 10% per target frame, independent of frame rate: the exponent is
            // elapsed time times frames per second. The rate is targetFrameRate when set,
            // otherwise 1 / smoothDeltaTime. At 60 fps and dt 1/60 the exponent is 1, so 10% is
            // lost per frame.
            velocity = Vector3.Lerp(velocity, Vector3.zero, 1 - (float)Math.Pow(1f - 0.1f, Time.deltaTime * ((Application.targetFrameRate > 0) ? Application.targetFrameRate : 1f / Time.smoothDeltaTime)));
        }

        Vector3 newTarget = ClampPos(targetPos);
        // A Disabled axis holds its current scroll regardless of input or clamping.
        if (horizontalScrollBarVisibility == ScrollBarVisibilityType.Disabled) newTarget.x = scrollPosition.x;
        if (verticalScrollBarVisibility == ScrollBarVisibilityType.Disabled) newTarget.y = scrollPosition.y;
        // Easing happens only when clamping moved an enabled axis (springing back from overshoot)
        // or a programmatic move forced it. Example: at 60 fps with damping 0.1, a 100-unit gap
        // closes by 10 units this frame. Otherwise currentPos jumps straight to the target.
        if (newTarget.x != targetPos.x && horizontalScrollBarVisibility != ScrollBarVisibilityType.Disabled ||
            newTarget.y != targetPos.y && verticalScrollBarVisibility != ScrollBarVisibilityType.Disabled ||
            forceInterp)
        {
            currentPos += (newTarget - currentPos) * (1f - (float)Math.Pow(1f - damping, Time.deltaTime * ((Application.targetFrameRate > 0) ? Application.targetFrameRate : 1f / Time.smoothDeltaTime)));
        }
        else
        {
            currentPos = newTarget;
        }

        ScrollPosition = currentPos;

        if (snapToNearestChild)
        {
            // Snapping retargets only when not captured, so the view never fights the finger.
            FindNearestChildElement(!mouseCaptured);
        }
    }

    /// <summary>
    /// Repositions the child for the current scroll without a layout pass. It rebuilds the
    /// FinalRect origin and the RenderOffset (alignment within the rect after margins, plus the
    /// rect origin and left/top margin), then invalidates rendering.
    /// </summary>
    void ApplyScrollPositionToChild()
    {
        if (Child != null)
        {
            Rect finalRect = Child.FinalRect;
            Size margin = new Size();
            Size alignmentOffsetSize = new Size();

            finalRect.x = -scrollPosition.x;
            finalRect.y = scrollPosition.y;

            if (Child.MarginMode == MarginPresets.Normal)
                UIUtility.AdjustForDefinition(RectOffsetToSize(Child.Margin), ref margin);
            else
                UIUtility.AdjustForDefinition(RectToSize(Child.MarginFloat), ref margin);

            alignmentOffsetSize.width = Math.Max(0.0f, finalRect.width - margin.width);
            alignmentOffsetSize.height = Math.Max(0.0f, finalRect.height - margin.height);

            Vector2 alignmentOffset = ComputeAlignmentOffset(alignmentOffsetSize, Child.RenderSize);
            if (Child.MarginMode == MarginPresets.Normal)
            {
                alignmentOffset.x += finalRect.x + UIUtility.AdjustForDefinition(Child.Margin.left);
                alignmentOffset.y += finalRect.y + UIUtility.AdjustForDefinition(Child.Margin.top);
            }
            else
            {
                alignmentOffset.x += finalRect.x + UIUtility.AdjustForDefinition(Child.MarginFloat.xMin);
                alignmentOffset.y += finalRect.y + UIUtility.AdjustForDefinition(Child.MarginFloat.yMin);
            }
            Child.FinalRect = finalRect;
            Child.RenderOffset = new Vector2(alignmentOffset.x, alignmentOffset.y);

            InvalidateFlags invalidateFlags = InvalidateFlags.Render;
            // If this element or any ancestor clips its contents, the whole child subtree is
            // re-rendered so the clipping is recomputed; otherwise a plain render invalidation is
            // enough.
            for (UIElement p = this; p; p = p.Parent)
            {
                if (p.ClipContents)
                {
                    invalidateFlags = InvalidateFlags.RenderRecursive;
                    break;
                }
            }
            Child.Invalidate(invalidateFlags);
        }
    }

    /// <summary>
    /// Bounds a target to the scroll range plus a rubber-band allowance equal to the current drag
    /// distance. The allowance is capped at half the view width, and at half the view height, or a
    /// quarter when the content fits in the view. Example: an extent 1000, a view 400 and no drag
    /// limit y to -600..0 and x to 0..600.
    /// </summary>
    Vector3 ClampPos(Vector3 targetPos)
    {
        float mouseOffsetX = Math.Abs(mouseCaptureDragDelta.x);
        float mouseOffsetY = Math.Abs(mouseCaptureDragDelta.y);

        if (mouseOffsetX > viewWidth / 2.0f) mouseOffsetX = viewWidth / 2.0f;

        float clippedViewHeight = viewHeight / 2.0f;
        if (Math.Abs(panelMax.y - panelMin.y) <= viewHeight)
            clippedViewHeight = viewHeight / 4.0f;
        if (mouseOffsetY > clippedViewHeight) mouseOffsetY = clippedViewHeight;
        Vector3 newTarget = targetPos;
        // Vertical limits are negated to match negative vertical scroll. NaN limits become 0 and
        // float.MaxValue so they never bind.
        float limitMin = -(Single.IsNaN(verticalLimitMin) ? 0.0f : verticalLimitMin);
        float limitMax = -(Single.IsNaN(verticalLimitMax) ? Single.MaxValue : verticalLimitMax);
        float hLimitMin = Single.IsNaN(horizontalLimitMin) ? 0.0f : horizontalLimitMin;
        float hLimitMax = Single.IsNaN(horizontalLimitMax) ? Single.MaxValue : horizontalLimitMax;

        // The right bound keeps the view's right edge at the content end, or at the view width
        // when the content is narrower. The left bound is the larger of 0 and horizontalLimitMin.
        if (newTarget.x > Math.Min(hLimitMax, Math.Max(viewWidth, panelMax.x)) + mouseOffsetX - viewWidth)
        {
            newTarget.x = Math.Min(hLimitMax, Math.Max(viewWidth, panelMax.x)) + mouseOffsetX - viewWidth;
        }
        if (newTarget.x < Math.Max(hLimitMin, panelMin.x) - mouseOffsetX)
        {
            newTarget.x = Math.Max(hLimitMin, panelMin.x) - mouseOffsetX;
        }

        if (contentIsTopAligned)
        {
            if (newTarget.y < Math.Max(limitMin, panelMin.y) + viewHeight - mouseOffsetY)
            {
                newTarget.y = Math.Max(limitMin, panelMin.y) + viewHeight - mouseOffsetY;
            }
            if (newTarget.y > Math.Min(limitMax, panelMax.y) + mouseOffsetY)
            {
                newTarget.y = Math.Min(limitMax, panelMax.y) + mouseOffsetY;
            }
        }
        else
        {
            limitMax = panelMin.y - limitMax;
            limitMin = panelMin.y - limitMin;
            // In the default branch the upper bound is 0 (top of the content) and the lower bound
            // is -extent + viewHeight. Each bound is widened by the drag allowance.
            if (newTarget.y > Math.Min(limitMax, panelMax.y) + mouseOffsetY)
            {
                newTarget.y = Math.Min(limitMax, panelMax.y) + mouseOffsetY;
            }
            if (newTarget.y < Math.Max(limitMin, panelMin.y) + viewHeight - mouseOffsetY)
            {
                newTarget.y = Math.Max(limitMin, panelMin.y) + viewHeight - mouseOffsetY;
            }
        }

        return newTarget;
    }

    /// <summary>
    /// Returns how far the scroll x sits from the nearest child's left edge, in child widths.
    /// Example: scroll 450, child offset 400, width 100 and a scalar of 1 give 0.5. It returns 0
    /// when there is no nearest child.
    /// </summary>
    public float nearestChildDistance()
    {
        if (nearestChildElement)
        {
            return (scrollPosition.x - nearestChildElement.RenderOffset.x) / (nearestChildElement.Width * ZALVATIA.UIManager.DefinitionScalar);
        }
        return 0f;
    }

    /// <summary>
    /// After the normal (eased) retarget, currentPos is overwritten with the target so the view
    /// jumps there instead of animating.
    /// </summary>
    public void SetFocusPosition(Vector3 pos)
    {
        SetTargetPosition(pos);
        currentPos = targetPos;
    }

    /// <summary>
    /// Shifts the position back by half the slack between the view and the item so the item is
    /// centred. Example: a view 400 wide, an item at x 1000 and 100 wide give x 850.
    /// </summary>
    public void SetFocusPositionCentred(Vector3 pos, Vector3 size)
    {
        pos.x -= viewWidth * 0.5f - size.x * 0.5f;
        pos.y -= viewHeight * 0.5f - size.y * 0.5f;
        SetFocusPosition(pos);
    }

    public Vector3 GetTargetPosition()
    {
        return targetPos;
    }

    public Vector3 GetCurrentPosition()
    {
        return currentPos;
    }

    public void SetTargetPosition(Vector3 pos, bool immediate = false)
    {
        // need to do this first to verify since if called immediately after an updatelayout in client code, we may not have valid values
        // and the amount we'll move on each side will get clamped to the previous boundaries
        UpdateViewExtents();

        targetPos = pos;
        // A non-immediate call forces easing even when the target is within limits. An immediate
        // call places currentPos at the clamped target and leaves the following update to publish
        // it.
        forceInterp = !immediate;
        if (immediate)
        {
            currentPos = ClampPos(targetPos);
        }

        UpdateViewPosition();
    }

    /// <summary>
    /// panelMin.y is never shallower than one view height. Example: content 300 high in a 400 view
    /// gives panelMin.y -400, which makes the clamped vertical range exactly 0.
    /// </summary>
    private void UpdateViewExtents()
    {
        panelMin.x = 0.0f;
        panelMax.x = ExtentSizeOverrideValid ? ExtentSizeOverride.width : ExtentSize.width;
        panelMin.y = ExtentSizeOverrideValid ? -ExtentSizeOverride.height : -ExtentSize.height;
        panelMax.y = 0.0f;
        if (Math.Abs(panelMin.y) < viewHeight)
        {
            panelMin.y = -viewHeight;
        }

        viewWidth = ViewportSize.width;
        viewHeight = ViewportSize.height;
    }

    /// <summary>
    /// Picks the active, non-collapsed stack-panel child whose anchor point (top, centre or bottom,
    /// or left, centre or right per snapLocation) is closest to the same anchor of the viewport.
    /// When allowed, it retargets the scroll so that child lines up.
    /// </summary>
    private void FindNearestChildElement(bool setTargetPos)
    {
        UIStackPanel child = GetComponentInChildren<UIStackPanel>();
        if (child)
        {
            nearestChildElement = null;
            float closestDistance = System.Single.MaxValue;
            // Vertical scroll is negated so it grows downward like the children's RenderOffset,
            // letting distances be compared directly.
            Vector2 scrollPos = scrollPosition;
            scrollPos.y = -scrollPos.y;
            UIElement[] children = child.Children;

            Vector2 nearestChildPoint = Vector2.zero;
            switch (snapLocation)
            {
                case SnapLocationType.VerticalTop:
                    nearestChildPoint.y = 0.0f;
                    break;
                case SnapLocationType.VerticalCenter:
                    nearestChildPoint.y = RenderSize.height / 2.0f;
                    break;
                case SnapLocationType.VerticalBottom:
                    nearestChildPoint.y = RenderSize.height;
                    break;
                case SnapLocationType.HorizontalLeft:
                    nearestChildPoint.x = 0.0f;
                    break;
                case SnapLocationType.HorizontalCenter:
                    nearestChildPoint.x = RenderSize.width / 2.0f;
                    break;
                case SnapLocationType.HorizontalRight:
                    nearestChildPoint.x = RenderSize.width;
                    break;
            }

            foreach (var c in children)
            {
                if (!c.gameObject.activeSelf || c.Visibility == VisibilityType.Collapsed)
                    continue;

                Vector2 childPoint = Vector2.zero;
                switch (snapLocation)
                {
                    case SnapLocationType.VerticalTop:
                        childPoint.y = 0.0f;
                        break;
                    case SnapLocationType.VerticalCenter:
                        childPoint.y = c.RenderSize.height / 2.0f;
                        break;
                    case SnapLocationType.VerticalBottom:
                        childPoint.y = c.RenderSize.height;
                        break;
                    case SnapLocationType.HorizontalLeft:
                        childPoint.x = 0.0f;
                        break;
                    case SnapLocationType.HorizontalCenter:
                        childPoint.x = c.RenderSize.width / 2.0f;
                        break;
                    case SnapLocationType.HorizontalRight:
                        childPoint.x = c.RenderSize.width;
                        break;
                }

                // The distance is Euclidean between the viewport anchor in content space and the
                // child's anchor. Ties keep the earlier child in panel order.
                float distance = (scrollPos + nearestChildPoint - (c.RenderOffset + childPoint)).magnitude;

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    nearestChildElement = c;
                }
            }

            if (setTargetPos && nearestChildElement)
            {
                // Snapping waits until the remaining travel to the current target is under half
                // the nearest child's size along the panel's orientation, so a long fling is not
                // cut short.
                float mouseDelta = (scrollPosition - new Vector2(targetPos.x, targetPos.y)).magnitude;
                float nearTolerance = 0;
                if (child.Orientation == UIStackPanel.OrientationType.Vertical)
                {
                    nearTolerance = nearestChildElement.RenderSize.height;
                }
                else
                {
                    nearTolerance = nearestChildElement.RenderSize.width;
                }
                if (mouseDelta < nearTolerance / 2)
                {
                    targetPos = nearestChildElement.RenderOffset;
                    switch (snapLocation)
                    {
                        case SnapLocationType.VerticalTop:
                            break;
                        case SnapLocationType.VerticalCenter:
                            // Centering subtracts half the slack. Example: a view 400, a child 100
                            // high at y 500 give 350, stored as -350 after the flip below.
                            targetPos.y -= (RenderSize.height - nearestChildElement.RenderSize.height) / 2.0f;
                            break;
                        case SnapLocationType.VerticalBottom:
                            targetPos.y -= RenderSize.height - nearestChildElement.RenderSize.height;
                            break;
                        case SnapLocationType.HorizontalLeft:
                            break;
                        case SnapLocationType.HorizontalCenter:
                            targetPos.x -= (RenderSize.width - nearestChildElement.RenderSize.width) / 2.0f;
                            break;
                        case SnapLocationType.HorizontalRight:
                            targetPos.x -= RenderSize.width - nearestChildElement.RenderSize.width;
                            break;
                    }
                    // Converts back to the negative vertical scroll convention used by targetPos
                    // and ClampPos.
                    targetPos.y = -targetPos.y;
                }
            }
        }
    }
}
