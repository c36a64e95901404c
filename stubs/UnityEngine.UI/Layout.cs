// Stand-in for the uGUI layout, masking, effect and canvas components (UnityEngine.UI: LayoutGroup and its kinds,
// LayoutElement, ContentSizeFitter, AspectRatioFitter, LayoutRebuilder, LayoutUtility, Mask, RectMask2D,
// BaseMeshEffect, Shadow, Outline, CanvasScaler, GraphicRaycaster): they hold their settings; no layout pass (but a
// HorizontalLayoutGroup's row at a canvas update), clipping or raycast runs (rects keep the values the code gives them).
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : UIBehaviour, ILayoutElement, ILayoutGroup
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();

        public RectOffset padding { get { return m_Padding; } set { m_Padding = value ?? new RectOffset(); SetDirty(); } }
        protected RectTransform rectTransform => transform as RectTransform;

        // The active children that take part in layout.
        protected List<RectTransform> rectChildren
        {
            get
            {
                List<RectTransform> l = new List<RectTransform>();
                RectTransform rt = rectTransform;
                if (rt == null) return l;
                for (int i = 0; i < rt.childCount; i++)
                {
                    RectTransform c = rt.GetChild(i) as RectTransform;
                    if (c == null || !c.gameObject.activeInHierarchy) continue;
                    LayoutElement le = c.GetComponent<LayoutElement>();
                    if (le != null && le.ignoreLayout) continue;
                    l.Add(c);
                }
                return l;
            }
        }

        public virtual void CalculateLayoutInputHorizontal() { }
        public abstract void CalculateLayoutInputVertical();
        public virtual float minWidth => padding.horizontal;
        public virtual float preferredWidth => padding.horizontal;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => padding.vertical;
        public virtual float preferredHeight => padding.vertical;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;
        public abstract void SetLayoutHorizontal();
        public abstract void SetLayoutVertical();

        /// <summary>
        /// Empty here, so changing padding, spacing or cell size schedules nothing. Unity's version
        /// marks the group for a layout rebuild.
        /// </summary>
        protected void SetDirty() { }
        protected override void OnRectTransformDimensionsChange() { SetDirty(); }
        protected virtual void OnTransformChildrenChanged() { SetDirty(); }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
    }

    // A canvas update (Canvas.ForceUpdateCanvases) lays its children in a row from its left padding, each at its width.
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        protected override void OnEnable() { Canvas.willRenderCanvases += SetLayoutHorizontal; }
        protected override void OnDisable() { Canvas.willRenderCanvases -= SetLayoutHorizontal; }
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal()
        {
            float x = rectTransform.rect.xMin + padding.left;
            foreach (RectTransform child in rectChildren)
            {
                child.localPosition = new Vector3(x + child.rect.width * child.pivot.x, child.localPosition.y, child.localPosition.z);
                x += child.rect.width + spacing;
            }
        }
        public override void SetLayoutVertical() { }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Constraint { Flexible = 0, FixedColumnCount = 1, FixedRowCount = 2 }

        [SerializeField] protected Vector2 m_CellSize = new Vector2(100, 100);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;

        public Vector2 cellSize { get { return m_CellSize; } set { m_CellSize = value; SetDirty(); } }
        public Vector2 spacing { get { return m_Spacing; } set { m_Spacing = value; SetDirty(); } }
        public Constraint constraint { get; set; }

        public override void CalculateLayoutInputVertical() { }
        public override void SetLayoutHorizontal() { }
        public override void SetLayoutVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class LayoutElement : UIBehaviour, ILayoutElement, ILayoutIgnorer
    {
        public virtual bool ignoreLayout { get; set; }
        public virtual float minWidth { get; set; } = -1;
        public virtual float minHeight { get; set; } = -1;
        public virtual float preferredWidth { get; set; } = -1;
        public virtual float preferredHeight { get; set; } = -1;
        public virtual float flexibleWidth { get; set; } = -1;
        public virtual float flexibleHeight { get; set; } = -1;
        public virtual int layoutPriority { get; set; } = 1;
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ContentSizeFitter : UIBehaviour, ILayoutSelfController
    {

        /// <summary>
        /// Both methods do nothing, so the rect is never resized. Unity's fitter sets the size to
        /// the preferred or minimum size.
        /// </summary>
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour, ILayoutSelfController
    {

        public float aspectRatio { get; set; } = 1f;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }

    public class LayoutRebuilder
    {
        /// <summary>
        /// Both methods do nothing here. Unity recomputes or queues the layout under the given
        /// root.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : UIBehaviour, IMaterialModifier
    {
        public RectTransform rectTransform => transform as RectTransform;
        public Graphic graphic => GetComponent<Graphic>();
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return true; }
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class RectMask2D : UIBehaviour
    {
        public Vector4 padding { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
        public Rect canvasRect => rectTransform != null ? rectTransform.rect : new Rect();
        public virtual bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return true; }
    }

    [ExecuteInEditMode]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        protected Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
        public virtual void ModifyMesh(Mesh mesh) { }
    }

    public class Shadow : BaseMeshEffect
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

        public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
        /// <summary>
        /// Adds no shadow vertices, and so neither does Outline. Unity duplicates the mesh, offset
        /// by the effect distance and tinted with effectColor.
        /// </summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow
    {
    }

    [RequireComponent(typeof(Canvas))]
    [ExecuteInEditMode]
    public class CanvasScaler : UIBehaviour
    {
        public enum Unit { Centimeters = 0, Millimeters = 1, Inches = 2, Points = 3, Picas = 4 }

        public float referencePixelsPerUnit { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {


        public override Camera eventCamera
        {
            get
            {
                Canvas c = GetComponent<Canvas>();
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay) return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        /// <summary>
        /// Appends no results, so the event system never hits a UI graphic. Unity's version tests
        /// each raycast-target graphic on the canvas.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
