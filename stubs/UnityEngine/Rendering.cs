// Stand-in for UnityEngine's rendering assets and renderers (Texture, Texture2D, Sprite, Material, Shader, Mesh,
// MeshFilter, Renderer and kin, Font): blank placeholders that hold what they are given; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
    public enum SpriteMeshType { FullRect = 0, Tight = 1 }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32(Color c)
        {
            return new Color32((byte)Mathf.Round(Mathf.Clamp01(c.r) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.g) * 255f),
                (byte)Mathf.Round(Mathf.Clamp01(c.b) * 255f), (byte)Mathf.Round(Mathf.Clamp01(c.a) * 255f));
        }

        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        public override string ToString() { return $"RGBA({r}, {g}, {b}, {a})"; }
    }

    public class Texture : Object
    {
        protected int w = 4;
        protected int h = 4;

        public virtual int width { get { return w; } set { w = value; } }
        public virtual int height { get { return h; } set { h = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        /// <summary>
        /// Gives the instance ID wrapped as a pointer, not a handle to a GPU texture as in Unity.
        /// </summary>
        public IntPtr GetNativeTexturePtr() { return new IntPtr(GetInstanceID()); }
    }

    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D() : this(4, 4) { }
        public Texture2D(int width, int height) { w = width; h = height; format = TextureFormat.RGBA32; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height) { format = textureFormat; }

        public TextureFormat format { get; private set; }
        /// <summary>
        /// Always true here, even after Apply with makeNoLongerReadable; in Unity it depends on the
        /// import settings and on that call.
        /// </summary>
        public bool isReadable => true;


        private Color[] Pixels()
        {
            if (pixels == null || pixels.Length != w * h) pixels = new Color[w * h];
            return pixels;
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= w || y >= h) return;
            Pixels()[y * w + x] = color;
        }


        public void SetPixels(Color[] colors)
        {
            Color[] p = Pixels();
            Array.Copy(colors, p, Math.Min(colors.Length, p.Length));
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    if (j * blockWidth + i < colors.Length) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>
        /// No upload happens and the pixels stay only in this array, whereas Unity copies them to
        /// the GPU here.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        public bool Resize(int width, int height) { w = width; h = height; pixels = null; return true; }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { this.format = format; return Resize(width, height); }

        /// <summary>
        /// Does nothing here; Unity copies pixels from the active render target into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        // Reads the size from a PNG or JPEG header; the pixels stay blank.
        public bool LoadImage(byte[] data) { return LoadImage(data, false); }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                Resize(BigEndian(data, 16), BigEndian(data, 20));
                return true;
            }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                int i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int len = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        Resize((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                        return true;
                    }
                    i += 2 + len;
                }
                // A JPEG whose frame header is not found still gives true and keeps the old size,
                // whereas Unity returns false for data it cannot decode.
                return true;
            }
            return false;
        }


        private static int BigEndian(byte[] d, int o) { return (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3]; }
    }

    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, RGB565 = 4 }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { this.format = format; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public static RenderTexture active { get; set; }

        public bool Create() { return true; }
        public void Release() { }
        /// <summary>
        /// Each call makes a new texture; Unity hands out textures from a pool that
        /// ReleaseTemporary returns them to.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return new RenderTexture(width, height, depthBuffer); }
    }

    public class Sprite : Object
    {
        public Sprite() { texture = new Texture2D(4, 4); rect = new Rect(0, 0, 4, 4); pivot = new Vector2(2, 2); pixelsPerUnit = 100f; }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public Vector4 border { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public bool packed => false;
        /// <summary>
        /// Centred on the origin whatever the pivot; in Unity a 100-pixel sprite at 100 pixels per
        /// unit pivoted at its lower left has bounds centred at (0.5, 0.5).
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        /// <summary>
        /// A fixed full-texture quad with all-zero vertices; Unity derives uv, vertices and
        /// triangles from the sprite's rect and shape.
        /// </summary>
        public Vector2[] uv => new[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) };
        public Vector2[] vertices => new Vector2[4];
        public ushort[] triangles => new ushort[] { 0, 1, 2, 2, 3, 0 };

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) { return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) { return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero); }

        // pivot is given in 0..1 of the rect, as the callers pass it; the sprite keeps it in pixels
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
        {
            Sprite s = new Sprite();
            s.texture = texture;
            s.rect = rect;
            s.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            s.pixelsPerUnit = pixelsPerUnit;
            s.border = border;
            s.name = texture != null ? texture.name : "";
            return s;
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public Shader() { }
        public Shader(string name) { this.name = name; }

        public bool isSupported => true;
        public int renderQueue { get; set; } = 2000;

        // Every name is found: a blank shader of that name.
        public static Shader Find(string name) { return new Shader(name); }

        /// <summary>
        /// Global keywords do nothing here; Unity turns them on for all shaders.
        /// </summary>
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> props = new Dictionary<string, object>();
        private readonly HashSet<string> keywords = new HashSet<string>();

        public Material() { shader = new Shader("Standard"); }
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }

        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            name = source.name;
            renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

        public string[] shaderKeywords
        {
            get { string[] k = new string[keywords.Count]; keywords.CopyTo(k); return k; }
            set { keywords.Clear(); if (value != null) foreach (string k in value) keywords.Add(k); }
        }

        private T Get<T>(string key, T fallback) { return props.TryGetValue(key, out object v) && v is T t ? t : fallback; }
        /// <summary>
        /// Ids and names are kept apart, so SetColor with a name and GetColor with that name's id
        /// do not meet, while in Unity Shader.PropertyToID makes them the same property.
        /// </summary>
        private static string Key(int id) { return "#" + id; }

        /// <summary>
        /// True for any name here; Unity answers from the material's shader.
        /// </summary>
        public bool HasProperty(string name) { return true; }
        public bool HasProperty(int nameID) { return true; }

        public void SetColor(string name, Color value) { props[name] = value; }
        public void SetColor(int nameID, Color value) { props[Key(nameID)] = value; }
        public Color GetColor(string name) { return Get(name, Color.white); }
        public Color GetColor(int nameID) { return Get(Key(nameID), Color.white); }
        public void SetFloat(string name, float value) { props[name] = value; }
        public void SetFloat(int nameID, float value) { props[Key(nameID)] = value; }
        public float GetFloat(string name) { return Get(name, 0f); }
        public float GetFloat(int nameID) { return Get(Key(nameID), 0f); }
        public void SetInt(string name, int value) { props[name] = (float)value; }
        public void SetInt(int nameID, int value) { props[Key(nameID)] = (float)value; }
        public int GetInt(string name) { return (int)Get(name, 0f); }
        public int GetInt(int nameID) { return (int)Get(Key(nameID), 0f); }
        public void SetVector(string name, Vector4 value) { props[name] = value; }
        public void SetVector(int nameID, Vector4 value) { props[Key(nameID)] = value; }
        public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
        public Vector4 GetVector(int nameID) { return Get(Key(nameID), Vector4.zero); }
        public void SetTexture(string name, Texture value) { props[name] = value; }
        public void SetTexture(int nameID, Texture value) { props[Key(nameID)] = value; }
        public Texture GetTexture(string name) { return Get<Texture>(name, null); }
        public Texture GetTexture(int nameID) { return Get<Texture>(Key(nameID), null); }
        public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST.o"] = value; }
        public void SetTextureScale(string name, Vector2 value) { props[name + "_ST.s"] = value; }
        public Vector2 GetTextureScale(string name) { return Get(name + "_ST.s", Vector2.one); }

        public void EnableKeyword(string keyword) { keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (KeyValuePair<string, object> kv in mat.props) props[kv.Key] = kv.Value;
            keywords.Clear();
            foreach (string k in mat.keywords) keywords.Add(k);
        }

        /// <summary>
        /// Takes every property from start when t is below 0.5 and from end otherwise, so t = 0.4
        /// copies start; Unity blends colors and floats between the two.
        /// </summary>
        public void Lerp(Material start, Material end, float t) { CopyPropertiesFromMaterial(t < 0.5f ? start : end); }
    }

    public class Mesh : Object
    {
        private readonly List<int[]> subMeshes = new List<int[]> { new int[0] };
        private Vector3[] verts = new Vector3[0];

        public Mesh() { }

        public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public int vertexCount => verts.Length;
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector4[] tangents { get; set; } = new Vector4[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Vector2[] uv2 { get; set; } = new Vector2[0];
        public Vector2[] uv3 { get; set; } = new Vector2[0];
        public Vector2[] uv4 { get; set; } = new Vector2[0];
        public Color[] colors { get; set; } = new Color[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        public Bounds bounds { get; set; }
        public bool isReadable => true;

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set { while (subMeshes.Count < value) subMeshes.Add(new int[0]); while (subMeshes.Count > Math.Max(1, value)) subMeshes.RemoveAt(subMeshes.Count - 1); }
        }

        public int[] triangles
        {
            get { List<int> all = new List<int>(); foreach (int[] s in subMeshes) all.AddRange(s); return all.ToArray(); }
            // Bounds stay as they were; Unity recalculates them when triangles are assigned, and
            // the calculateBounds argument of SetTriangles is ignored here too.
            set { subMeshes.Clear(); subMeshes.Add(value != null ? (int[])value.Clone() : new int[0]); }
        }

        public void Clear() { Clear(true); }

        public void Clear(bool keepVertexLayout)
        {
            verts = new Vector3[0];
            normals = new Vector3[0];
            tangents = new Vector4[0];
            uv = uv2 = uv3 = uv4 = new Vector2[0];
            colors = new Color[0];
            colors32 = new Color32[0];
            subMeshes.Clear();
            subMeshes.Add(new int[0]);
        }

        public void SetVertices(List<Vector3> inVertices) { verts = inVertices.ToArray(); }
        public void SetColors(List<Color> inColors) { colors = inColors.ToArray(); }
        public void SetColors(List<Color32> inColors) { colors32 = inColors.ToArray(); }

        public void SetUVs(int channel, List<Vector2> uvs)
        {
            Vector2[] a = uvs.ToArray();
            if (channel == 0) uv = a; else if (channel == 1) uv2 = a; else if (channel == 2) uv3 = a; else uv4 = a;
        }

        public void SetUVs(int channel, List<Vector4> uvs)
        {
            List<Vector2> l = new List<Vector2>(uvs.Count);
            foreach (Vector4 v in uvs) l.Add(new Vector2(v.x, v.y));
            SetUVs(channel, l);
        }

        public void SetTriangles(int[] tris, int submesh) { subMeshCount = Math.Max(subMeshCount, submesh + 1); subMeshes[submesh] = (int[])tris.Clone(); }
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) { SetTriangles(tris, submesh); }
        public void SetTriangles(List<int> tris, int submesh) { SetTriangles(tris.ToArray(), submesh); }
        public void SetTriangles(List<int> tris, int submesh, bool calculateBounds) { SetTriangles(tris.ToArray(), submesh); }
        public int[] GetTriangles(int submesh) { return submesh < subMeshes.Count ? (int[])subMeshes[submesh].Clone() : new int[0]; }

        public void MarkDynamic() { }
    }

    public class MeshFilter : Component
    {
        private Mesh instanceMesh;

        public Mesh sharedMesh { get; set; }

        public Mesh mesh
        {
            get { if (instanceMesh == null) { instanceMesh = sharedMesh != null ? CopyOf(sharedMesh) : new Mesh(); sharedMesh = instanceMesh; } return instanceMesh; }
            set { instanceMesh = value; sharedMesh = value; }
        }

        private static Mesh CopyOf(Mesh m)
        {
            // Tangents, uv2 to uv4 and colors32 are not copied, while Unity's instance copy
            // carries all mesh data.
            Mesh c = new Mesh { name = m.name + " Instance", vertices = m.vertices, uv = m.uv, colors = m.colors, normals = m.normals };
            c.subMeshCount = m.subMeshCount;
            for (int i = 0; i < m.subMeshCount; i++) c.SetTriangles(m.GetTriangles(i), i);
            c.bounds = m.bounds;
            return c;
        }
    }

    namespace Rendering
    {
        public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
        public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
        public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1 }
    }

    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;
        private bool on = true;

        public bool enabled { get { return on; } set { on = value; } }
        /// <summary>
        /// Unity means seen by some camera; here it is only enabled on an active object.
        /// </summary>
        public bool isVisible => on && gameObject != null && gameObject.activeInHierarchy;

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value != null ? (Material[])value.Clone() : new Material[0]; instanced = false; }
        }

        // The first read of material gives this renderer its own copy, as the engine does.
        public Material material
        {
            get { Instance(); return shared.Length > 0 ? shared[0] : null; }
            set { sharedMaterial = value; instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return (Material[])shared.Clone(); }
            set { sharedMaterials = value; instanced = true; }
        }

        private void Instance()
        {
            if (instanced) return;
            if (shared.Length == 0) shared = new[] { new Material() };
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
            instanced = true;
        }

        /// <summary>
        /// A unit box at the transform position, not the world box of what is drawn as in Unity.
        /// </summary>
        public Bounds bounds => new Bounds(transform != null ? transform.position : Vector3.zero, Vector3.one);
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public Rendering.LightProbeUsage lightProbeUsage { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public int lightmapIndex { get; set; } = -1;

    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public Vector2 size { get; set; } = Vector2.one;
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
    }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance;
        public int glyphWidth;
        public int glyphHeight;
        public int minX;
        public int maxX;
        public int minY;
        public int maxY;
        public float width;
        public Rect uv;
        public Rect vert;
        public bool flipped;
    }

    public enum FontStyle { Normal = 0, Bold = 1, Italic = 2, BoldAndItalic = 3 }

    // A font with no glyph art: each character is a blank square of the asked size.
    public class Font : Object
    {
        public Font() { material = new Material(); }
        public Font(string name) : this() { this.name = name; }

        public Material material { get; set; }
        public int fontSize { get; set; } = 16;
        public int ascent => fontSize;
        /// <summary>
        /// Made up from the size, so 16 gives 16 + 4 = 20; Unity reads line height and ascent from
        /// the font data.
        /// </summary>
        public int lineHeight => fontSize + fontSize / 4;
        public bool dynamic => true;
        public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];

        public delegate void FontTextureRebuildCallback();

        public FontTextureRebuildCallback textureRebuildCallback;

        public bool HasCharacter(char c) { return true; }
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }

        public bool GetCharacterInfo(char ch, out CharacterInfo info) { return GetCharacterInfo(ch, out info, fontSize, FontStyle.Normal); }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) { return GetCharacterInfo(ch, out info, size, FontStyle.Normal); }

        /// <summary>
        /// Always succeeds, with uv all zero; in Unity it returns false until
        /// RequestCharactersInTexture has put the character in the font texture, and that call does
        /// nothing here.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            if (size <= 0) size = fontSize;
            info = new CharacterInfo { index = ch, size = size, style = style, advance = size, glyphWidth = size, glyphHeight = size, minX = 0, maxX = size, minY = 0, maxY = size,
                width = size, uv = new Rect(0, 0, 0, 0), vert = new Rect(0, size, size, -size) };
            return true;
        }

    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() { return text; }
    }
}
