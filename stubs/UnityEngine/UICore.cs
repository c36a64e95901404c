// Stand-in for the UnityEngine side of the UI (RectTransform, RectTransformUtility, Canvas, CanvasGroup,
// CanvasRenderer, LayoutRebuilder's engine hooks) plus Gizmos and GUI: RectTransform values are plain held values
// laid out as the engine does (anchors, pivot, sizeDelta against the parent rect; anchoredPosition is the
// localPosition less the anchor point); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// RectTransform works out its rect and anchoredPosition from its parent RectTransform's rect
    /// each time they are read, so changing anchors or resizing a parent moves its children with no
    /// rebuild step. The other types mostly hold the values they are given, and their drawing calls
    /// return without effect.
    /// </summary>
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }

        private Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 m_SizeDelta = new Vector2(100f, 100f);
        private Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal override void CopyStateFrom(Transform other)
        {
            base.CopyStateFrom(other);
            if (other is RectTransform r)
            {
                m_AnchorMin = r.m_AnchorMin;
                m_AnchorMax = r.m_AnchorMax;
                m_SizeDelta = r.m_SizeDelta;
                m_Pivot = r.m_Pivot;
            }
        }

        // Each setter keeps anchoredPosition where it was, as the engine does.
        public Vector2 anchorMin { get { return m_AnchorMin; } set { Vector2 p = anchoredPosition; m_AnchorMin = value; anchoredPosition = p; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Vector2 p = anchoredPosition; m_AnchorMax = value; anchoredPosition = p; } }
        public Vector2 pivot { get { return m_Pivot; } set { Vector2 p = anchoredPosition; m_Pivot = value; anchoredPosition = p; } }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { Vector2 p = anchoredPosition; m_SizeDelta = value; anchoredPosition = p; } }

        private Rect ParentRect()
        {
            RectTransform p = parent as RectTransform;
            return p != null ? p.rect : new Rect(0, 0, 0, 0);
        }

        private Vector2 AnchorPoint()
        {
            Rect pr = ParentRect();
            return new Vector2(pr.xMin + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                pr.yMin + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
        }

        public Vector2 anchoredPosition
        {
            get { Vector3 lp = localPosition; Vector2 a = AnchorPoint(); return new Vector2(lp.x - a.x, lp.y - a.y); }
            set { Vector2 a = AnchorPoint(); localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 p = anchoredPosition; return new Vector3(p.x, p.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); Vector3 lp = localPosition; localPosition = new Vector3(lp.x, lp.y, value.z); }
        }

        public Vector2 offsetMin
        {
            get { Vector2 p = anchoredPosition; return new Vector2(p.x - m_SizeDelta.x * m_Pivot.x, p.y - m_SizeDelta.y * m_Pivot.y); }
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta = m_SizeDelta - d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * (1f - m_Pivot.x), d.y * (1f - m_Pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { Vector2 p = anchoredPosition; return new Vector2(p.x + m_SizeDelta.x * (1f - m_Pivot.x), p.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta = m_SizeDelta + d;
                anchoredPosition = anchoredPosition + new Vector2(d.x * m_Pivot.x, d.y * m_Pivot.y);
            }
        }

        // The rect in this transform's own space (its pivot at the origin). A root canvas in screen space spans the screen.
        public Rect rect
        {
            get
            {
                Vector2 size;
                Canvas canvas = parent as RectTransform == null ? GetComponent<Canvas>() : null;
                if (canvas != null && canvas.renderMode != RenderMode.WorldSpace)
                {
                    float f = canvas.scaleFactor > 0 ? canvas.scaleFactor : 1f;
                    size = new Vector2(Screen.width / f, Screen.height / f);
                }
                else
                {
                    Rect pr = ParentRect();
                    size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
                }
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect();
            int i = (int)axis;
            Vector2 sd = m_SizeDelta;
            if (i == 0) sd.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
            else sd.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
            sizeDelta = sd;
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            Vector3 s = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(s.x, s.y);
        }

        public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
        {
            if (cam != null) return cam.ScreenPointToRay(screenPos);
            return new Ray(new Vector3(screenPos.x, screenPos.y, -100f), Vector3.forward);
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null) return false;
            Ray ray = ScreenPointToRay(cam, screenPoint);
            Plane plane = new Plane(rect.rotation * Vector3.back, rect.position);
            float along = Vector3.Dot(ray.direction, plane.normal);
            if (Math.Abs(along) < 1e-8f) return false;
            float dist = -plane.GetDistanceToPoint(ray.origin) / along;
            worldPoint = ray.GetPoint(dist);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 world)) return false;
            Vector3 l = rect.InverseTransformPoint(world);
            localPoint = new Vector2(l.x, l.y);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 local) && rect.rect.Contains(local);
        }

        /// <summary>
        /// Returns the point unchanged; Unity snaps it to the pixel grid when the canvas is pixel
        /// perfect.
        /// </summary>
        public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) { return point; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public static event WillRenderCanvases willRenderCanvases;
        public delegate void WillRenderCanvases();

        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float referencePixelsPerUnit { get; set; } = 100f;
        public bool overridePixelPerfect { get; set; }
        public int targetDisplay { get; set; }

        public Rect pixelRect
        {
            get
            {
                if (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null) return worldCamera.pixelRect;
                return new Rect(0, 0, Screen.width, Screen.height);
            }
        }

        public static void ForceUpdateCanvases() { if (willRenderCanvases != null) willRenderCanvases(); }
    }

    // Its alpha, interactable and blocksRaycasts reach the widgets below it (Selectable.IsInteractable).
    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) { return blocksRaycasts; }
    }

    public class CanvasRenderer : Component
    {
        private Color color = Color.white;
        private readonly List<Material> materials = new List<Material>();

        public int materialCount { get { return materials.Count; } set { while (materials.Count < value) materials.Add(null); while (materials.Count > value) materials.RemoveAt(materials.Count - 1); } }

        public void SetColor(Color color) { this.color = color; }
        public Color GetColor() { return color; }
        public void SetAlpha(float alpha) { color.a = alpha; }

        public void SetMaterial(Material material, int index) { materialCount = Math.Max(materialCount, index + 1); materials[index] = material; }
        /// <summary>
        /// The texture is dropped, and SetTexture and Clear have empty bodies because nothing is
        /// rendered; in Unity they set the texture and clear the renderer's mesh.
        /// </summary>
        public void SetMaterial(Material material, Texture texture) { SetMaterial(material, 0); }
        public Material GetMaterial() { return materials.Count > 0 ? materials[0] : null; }
        public Material GetMaterial(int index) { return index < materials.Count ? materials[index] : null; }
        public void SetTexture(Texture texture) { }
        public void Clear() { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// Empty bodies: Unity draws these in the editor's Scene view, here they do nothing.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only name and fontSize; Unity's copy constructor copies every setting of the
        /// style, so font, fontStyle, alignment and richText start at their defaults here.
        /// </summary>
        public GUIStyle(GUIStyle other) { if (other != null) { name = other.name; fontSize = other.fontSize; } }

        public string name { get; set; } = "";
        public int fontSize { get; set; }
        public Font font { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool richText { get; set; } = true;

        /// <summary>
        /// Builds a new blank style that carries the name; Unity instead looks the name up in the
        /// current GUI skin.
        /// </summary>
        public static implicit operator GUIStyle(string str) { return new GUIStyle { name = str ?? "" }; }
    }

    // Immediate-mode GUI: there is no OnGUI pass, so these draw nothing.
    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Color backgroundColor { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void Label(Rect position, string text) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
        public static void Box(Rect position, string text) { }
        public static void Box(Rect position, string text, GUIStyle style) { }
        /// <summary>
        /// Never reports a click, so code behind a GUI.Button never runs here; in Unity it returns
        /// true on the frame the button is clicked.
        /// </summary>
        public static bool Button(Rect position, string text) { return false; }
        public static bool Button(Rect position, string text, GUIStyle style) { return false; }
    }

    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, UpperRight = 2, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5, LowerLeft = 6, LowerCenter = 7, LowerRight = 8 }
}
