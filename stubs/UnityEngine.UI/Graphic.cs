// Stand-in for the uGUI graphics (UnityEngine.UI: Graphic, MaskableGraphic, Image, RawImage, Text, VertexHelper,
// the layout/canvas interfaces; UnityEngine.UIVertex): each widget holds its state (colour, material, sprite, fill,
// text, font settings); nothing is drawn, and a rebuild only fills a VertexHelper with the widget's quad.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        public static UIVertex simpleVert => new UIVertex { position = Vector3.zero, normal = Vector3.back, tangent = new Vector4(1, 0, 0, -1), color = new Color32(255, 255, 255, 255) };
    }
}

namespace UnityEngine.UI
{
    public enum CanvasUpdate { Prelayout = 0, Layout = 1, PostLayout = 2, PreRender = 3, LatePreRender = 4, MaxUpdateValue = 5 }

    public interface ICanvasElement
    {
        Transform transform { get; }
        void Rebuild(CanvasUpdate executing);
        void LayoutComplete();
        void GraphicUpdateComplete();
        bool IsDestroyed();
    }

    public interface ILayoutElement
    {
        float minWidth { get; }
        float preferredWidth { get; }
        float flexibleWidth { get; }
        float minHeight { get; }
        float preferredHeight { get; }
        float flexibleHeight { get; }
        int layoutPriority { get; }
        void CalculateLayoutInputHorizontal();
        void CalculateLayoutInputVertical();
    }

    public interface ILayoutController { void SetLayoutHorizontal(); void SetLayoutVertical(); }
    public interface ILayoutGroup : ILayoutController { }
    public interface ILayoutSelfController : ILayoutController { }
    public interface ILayoutIgnorer { bool ignoreLayout { get; } }
    public interface IMaterialModifier { Material GetModifiedMaterial(Material baseMaterial); }
    public interface IMeshModifier { void ModifyMesh(VertexHelper verts); }
    public interface IClippable { GameObject gameObject { get; } RectTransform rectTransform { get; } void RecalculateClipping(); void Cull(Rect clipRect, bool validRect); void SetClipRect(Rect value, bool validRect); }
    public interface IMaskable { void RecalculateMasking(); }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> verts = new List<UIVertex>();
        private readonly List<int> indices = new List<int>();

        public VertexHelper() { }

        /// <summary>
        /// Only positions and triangle indices are read from the mesh, and the other vertex data
        /// keep simpleVert's values; Unity's constructor also copies the mesh's colours, UVs,
        /// normals and tangents.
        /// </summary>
        public VertexHelper(Mesh m)
        {
            Vector3[] p = m.vertices;
            for (int i = 0; i < p.Length; i++) { UIVertex v = UIVertex.simpleVert; v.position = p[i]; verts.Add(v); }
            indices.AddRange(m.triangles);
        }

        public int currentVertCount => verts.Count;

        public void Clear() { verts.Clear(); indices.Clear(); }
        public void Dispose() { Clear(); }


        public void AddVert(UIVertex v) { verts.Add(v); }
        public void AddVert(Vector3 position, Color32 color, Vector2 uv0) { AddVert(position, color, uv0, Vector2.zero, Vector3.back, new Vector4(1, 0, 0, -1)); }

        public void AddVert(Vector3 position, Color32 color, Vector2 uv0, Vector2 uv1, Vector3 normal, Vector4 tangent)
        {
            verts.Add(new UIVertex { position = position, color = color, uv0 = new Vector4(uv0.x, uv0.y, 0, 0), uv1 = new Vector4(uv1.x, uv1.y, 0, 0), normal = normal, tangent = tangent });
        }

        public void AddTriangle(int idx0, int idx1, int idx2) { indices.Add(idx0); indices.Add(idx1); indices.Add(idx2); }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            if (verts == null) return;
            int start = currentVertCount;
            this.verts.AddRange(verts);
            for (int i = 0; i < verts.Count; i++) indices.Add(start + i);
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            if (stream == null) return;
            stream.Clear();
            foreach (int i in indices) stream.Add(verts[i]);
        }
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour, ICanvasElement
    {
        private static Material s_DefaultUI;
        private static Texture2D s_WhiteTexture;

        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public static Material defaultGraphicMaterial => s_DefaultUI ?? (s_DefaultUI = new Material(new Shader("UI/Default")) { name = "Default UI Material" });
        public static Texture2D s_WhiteTexture2D => s_WhiteTexture ?? (s_WhiteTexture = new Texture2D(4, 4) { name = "UnityWhite" });

        public virtual Color color { get { return m_Color; } set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public int depth => -1;
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { if (m_Material == value) return; m_Material = value; SetMaterialDirty(); } }
        public virtual Material materialForRendering => material;
        public virtual Texture mainTexture => s_WhiteTexture2D;

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public CanvasRenderer canvasRenderer
        {
            get
            {
                CanvasRenderer r = GetComponent<CanvasRenderer>();
                if (r == null && gameObject != null) r = gameObject.AddComponent<CanvasRenderer>();
                return r;
            }
        }

        public event UnityAction onDirtyLayout;
        public event UnityAction onDirtyVertices;
        public event UnityAction onDirtyMaterial;


        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); SetMaterialDirty(); }
        /// <summary>
        /// The three dirty calls only raise their events in this stub. Unity's versions also skip
        /// inactive graphics and queue a layout or graphic rebuild, which never happens here.
        /// </summary>
        public virtual void SetLayoutDirty() { onDirtyLayout?.Invoke(); }
        public virtual void SetVerticesDirty() { onDirtyVertices?.Invoke(); }
        public virtual void SetMaterialDirty() { onDirtyMaterial?.Invoke(); }

        /// <summary>
        /// The mesh is built and then dropped on every PreRender pass. Unity rebuilds only when the
        /// graphic is marked dirty, and it passes the mesh and material to the CanvasRenderer.
        /// </summary>
        public virtual void Rebuild(CanvasUpdate update)
        {
            if (update != CanvasUpdate.PreRender) return;
            using (VertexHelper vh = new VertexHelper())
            {
                OnPopulateMesh(vh);
                foreach (IMeshModifier m in GetComponents<IMeshModifier>()) m.ModifyMesh(vh);
            }
        }

        public virtual void LayoutComplete() { }
        public virtual void GraphicUpdateComplete() { }

        // The widget's rect as one quad in its colour.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            Rect r = GetPixelAdjustedRect();
            Color32 c = color;
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0f, 0f));
            vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1f, 1f));
            vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1f, 0f));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { base.OnDisable(); }
        protected override void OnRectTransformDimensionsChange() { SetVerticesDirty(); }
        protected override void OnDidApplyAnimationProperties() { SetAllDirty(); }

        public virtual void SetNativeSize() { }
        /// <summary>
        /// The point and camera are ignored, and no raycast filter is asked. Unity's version walks
        /// up the hierarchy consulting ICanvasRaycastFilter components, and leaves the
        /// raycastTarget check to GraphicRaycaster.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera) { return isActiveAndEnabled && raycastTarget; }
        public Vector2 PixelAdjustPoint(Vector2 point) { return point; }
        public Rect GetPixelAdjustedRect() { RectTransform rt = rectTransform; return rt != null ? rt.rect : new Rect(); }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true); }

        // No fade: the renderer takes the target at once.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            CanvasRenderer r = canvasRenderer;
            if (r == null || (!useRGB && !useAlpha)) return;
            Color c = r.GetColor();
            if (useRGB) { c.r = targetColor.r; c.g = targetColor.g; c.b = targetColor.b; }
            if (useAlpha) c.a = targetColor.a;
            r.SetColor(c);
        }
    }

    public abstract class MaskableGraphic : Graphic, IClippable, IMaskable, IMaterialModifier
    {



        /// <summary>
        /// Returns the base material unchanged, whereas Unity substitutes a stencil material when
        /// the graphic sits under a Mask.
        /// </summary>
        public virtual Material GetModifiedMaterial(Material baseMaterial) { return baseMaterial; }
        public virtual void RecalculateClipping() { }
        public virtual void RecalculateMasking() { }
        public virtual void Cull(Rect clipRect, bool validRect) { }
        public virtual void SetClipRect(Rect clipRect, bool validRect) { }
    }

    public class Image : MaskableGraphic, ILayoutElement
    {
        public enum Type { Simple = 0, Sliced = 1, Tiled = 2, Filled = 3 }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { if (m_Sprite == value) return; m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get { return activeSprite; } set { m_OverrideSprite = value; SetAllDirty(); } }
        private Sprite activeSprite => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
        public Type type { get { return m_Type; } set { m_Type = value; SetVerticesDirty(); } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        /// <summary>
        /// The reference is fixed at 100 here, where Unity divides by the canvas's
        /// referencePixelsPerUnit. For example, a sprite at 200 pixels per unit gives 2, so
        /// SetNativeSize halves its pixel size.
        /// </summary>
        public float pixelsPerUnit => (activeSprite != null ? activeSprite.pixelsPerUnit : 100f) / 100f;

        public override Texture mainTexture
        {
            get
            {
                Sprite s = activeSprite;
                if (s != null) return s.texture;
                return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTexture2D;
            }
        }

        public override Material material { get { return m_Material != null ? m_Material : defaultMaterial; } set { base.material = value; } }

        public override void SetNativeSize()
        {
            Sprite s = activeSprite;
            if (s == null || rectTransform == null) return;
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
            SetAllDirty();
        }

        /// <summary>
        /// Type, fillAmount and the sprite's own UVs are ignored, so every image is the plain
        /// coloured quad. Unity builds sliced, tiled or filled geometry from the sprite.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill) { base.OnPopulateMesh(toFill); }

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float preferredWidth => activeSprite != null ? activeSprite.rect.width / pixelsPerUnit : 0;
        public virtual float flexibleWidth => -1;
        public virtual float minHeight => 0;
        public virtual float preferredHeight => activeSprite != null ? activeSprite.rect.height / pixelsPerUnit : 0;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;

        public override bool Raycast(Vector2 screenPoint, Camera eventCamera) { return base.Raycast(screenPoint, eventCamera); }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] private Texture m_Texture;
        [SerializeField] private Rect m_UVRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture { get { return m_Texture; } set { if (m_Texture == value) return; m_Texture = value; SetAllDirty(); } }
        /// <summary>
        /// uvRect only feeds SetNativeSize here, and the quad keeps UVs from 0 to 1; Unity maps the
        /// UVs to this rect.
        /// </summary>
        public Rect uvRect { get { return m_UVRect; } set { m_UVRect = value; SetVerticesDirty(); } }

        public override Texture mainTexture
        {
            get
            {
                if (m_Texture != null) return m_Texture;
                return material != null && material.mainTexture != null ? material.mainTexture : s_WhiteTexture2D;
            }
        }

        /// <summary>
        /// This resize marks nothing dirty, unlike Unity's, which ends with SetAllDirty. A 256 by
        /// 128 texture with a uvRect width of 0.5 gives a size of 128 by 128.
        /// </summary>
        public override void SetNativeSize()
        {
            Texture tex = mainTexture;
            if (tex == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(tex.width * uvRect.width, tex.height * uvRect.height);
        }
    }


    public class Text : MaskableGraphic, ILayoutElement
    {
        [SerializeField] private Font m_Font;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string v = value ?? string.Empty;
                if (m_Text == v) return;
                m_Text = v;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public Font font { get { return m_Font; } set { if (m_Font == value) return; m_Font = value; SetAllDirty(); } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; SetVerticesDirty(); } }
        public FontStyle fontStyle { get { return m_FontStyle; } set { m_FontStyle = value; SetVerticesDirty(); } }
        public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; SetVerticesDirty(); } }
        public float lineSpacing { get; set; } = 1f;
        public float pixelsPerUnit => 1f;

        public override Texture mainTexture => font != null && font.material != null && font.material.mainTexture != null ? font.material.mainTexture : base.mainTexture;

        public virtual void CalculateLayoutInputHorizontal() { }
        public virtual void CalculateLayoutInputVertical() { }
        public virtual float minWidth => 0;
        public virtual float minHeight => 0;
        public virtual float flexibleWidth => -1;
        public virtual float flexibleHeight => -1;
        public virtual int layoutPriority => 0;

        // Estimated from the font size: half an em per character, one line per line break.
        public virtual float preferredWidth
        {
            get
            {
                int longest = 0;
                foreach (string line in m_Text.Split('\n')) longest = Math.Max(longest, line.Length);
                return longest * m_FontSize * 0.5f;
            }
        }

        public virtual float preferredHeight => m_Text.Split('\n').Length * m_FontSize * lineSpacing;
    }
}
