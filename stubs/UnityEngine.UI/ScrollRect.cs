// Stand-in for UnityEngine.UI.ScrollRect: holds its settings and velocity; the normalized positions are worked out
// from where the content's rect lies in the viewport, and setting one moves the content there (no inertia, no drag).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler, ICanvasElement, ILayoutElement, ILayoutGroup
    {

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public float elasticity { get; set; } = 0.1f;
        public bool inertia { get; set; } = true;
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }

        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        // The content's rect in the view's space.
        private bool Bounds(out Rect view, out Rect contentRect)
        {
            view = new Rect();
            contentRect = new Rect();
            RectTransform vr = viewRect;
            if (vr == null || m_Content == null) return false;
            view = vr.rect;
            Vector3[] corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            float xmin = float.MaxValue, ymin = float.MaxValue, xmax = float.MinValue, ymax = float.MinValue;
            foreach (Vector3 c in corners)
            {
                Vector3 l = vr.InverseTransformPoint(c);
                xmin = Math.Min(xmin, l.x); ymin = Math.Min(ymin, l.y); xmax = Math.Max(xmax, l.x); ymax = Math.Max(ymax, l.y);
            }
            contentRect = Rect.MinMaxRect(xmin, ymin, xmax, ymax);
            return true;
        }

        private static float Axis(Vector2 v, int axis) { return axis == 0 ? v.x : v.y; }

        private float GetNormalizedPosition(int axis)
        {
            if (!Bounds(out Rect view, out Rect c)) return 0f;
            float viewMin = Axis(view.min, axis), contentMin = Axis(c.min, axis);
            float hidden = Axis(c.size, axis) - Axis(view.size, axis);
            if (hidden <= 0f) return viewMin > contentMin ? 1f : 0f;
            return (viewMin - contentMin) / hidden;
        }

        private void SetNormalizedPosition(float value, int axis)
        {
            if (!Bounds(out Rect view, out Rect c)) return;
            float hidden = Axis(c.size, axis) - Axis(view.size, axis);
            float wantedMin = Axis(view.min, axis) - value * hidden;
            float delta = wantedMin - Axis(c.min, axis);
            if (Math.Abs(delta) < 0.001f) return;
            Vector3 lp = m_Content.localPosition;
            if (axis == 0) lp.x += delta; else lp.y += delta;
            m_Content.localPosition = lp;
            // Both velocity axes are zeroed and onValueChanged fires at once. Unity zeroes only
            // this axis and raises the event from its LateUpdate.
            velocity = Vector2.zero;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public void StopMovement() { velocity = Vector2.zero; }

        public virtual void OnInitializePotentialDrag(PointerEventData eventData) { velocity = Vector2.zero; }
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        /// <summary>
        /// The pointer's screen delta is added straight to anchoredPosition, with no clamp or
        /// rubber-band. Unity works from the drag start in viewport space and applies elasticity
        /// past the bounds.
        /// </summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (m_Content == null || eventData == null) return;
            Vector2 d = eventData.delta;
            if (!horizontal) d.x = 0;
            if (!vertical) d.y = 0;
            m_Content.anchoredPosition = m_Content.anchoredPosition + d;
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        /// <summary>
        /// The scroll wheel does nothing here. Unity moves the content by scrollDelta times
        /// scrollSensitivity.
        /// </summary>
        public virtual void OnScroll(PointerEventData data) { }

        public virtual void Rebuild(CanvasUpdate executing) { }
        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }
        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => -1;
        public virtual float preferredWidth => -1;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => -1;
        public virtual float preferredHeight => -1;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => -1;
        public virtual void SetLayoutHorizontal() { }
        public virtual void SetLayoutVertical() { }
    }
}
