// Stand-in for smaller UnityEngine rendering services (Light, ColorUtility, SortingLayer, GL, StaticBatchingUtility):
// lights and layers hold their values, colours convert to and from HTML notation, GL and batching do nothing.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public float bounceIntensity { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public float shadowStrength { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public static class ColorUtility
    {
        private static byte B(float v) { return (byte)Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp01(v) * 255f), 0, 255); }

        public static string ToHtmlStringRGB(Color color) { return B(color.r).ToString("X2") + B(color.g).ToString("X2") + B(color.b).ToString("X2"); }
        public static string ToHtmlStringRGBA(Color color) { return ToHtmlStringRGB(color) + B(color.a).ToString("X2"); }

        private static readonly Dictionary<string, Color> named = new Dictionary<string, Color>(StringComparer.OrdinalIgnoreCase)
        {
            { "red", Color.red }, { "cyan", Color.cyan }, { "blue", Color.blue }, { "darkblue", new Color(0, 0, 0.63f) },
            { "lightblue", new Color(0.68f, 0.85f, 0.9f) }, { "purple", new Color(0.5f, 0, 0.5f) }, { "yellow", new Color(1, 1, 0) },
            { "lime", new Color(0, 1, 0) }, { "fuchsia", new Color(1, 0, 1) }, { "white", Color.white }, { "silver", new Color(0.75f, 0.75f, 0.75f) },
            { "grey", new Color(0.5f, 0.5f, 0.5f) }, { "black", Color.black }, { "orange", new Color(1, 0.65f, 0) }, { "brown", new Color(0.65f, 0.16f, 0.16f) },
            { "maroon", new Color(0.5f, 0, 0) }, { "green", new Color(0, 0.5f, 0) }, { "olive", new Color(0.5f, 0.5f, 0) }, { "navy", new Color(0, 0, 0.5f) },
            { "teal", new Color(0, 0.5f, 0.5f) }, { "aqua", new Color(0, 1, 1) }, { "magenta", new Color(1, 0, 1) }
        };

        // "#RGB", "#RGBA", "#RRGGBB", "#RRGGBBAA" or a colour name.
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = Color.black;
            if (string.IsNullOrEmpty(htmlString)) return false;
            if (htmlString[0] != '#') return named.TryGetValue(htmlString, out color);
            string h = htmlString.Substring(1);
            if (h.Length == 3 || h.Length == 4)
            {
                string e = "";
                foreach (char c in h) e += new string(c, 2);
                h = e;
            }
            if ((h.Length != 6 && h.Length != 8) || !uint.TryParse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) return false;
            if (h.Length == 6) v = (v << 8) | 0xFF;
            color = new Color(((v >> 24) & 0xFF) / 255f, ((v >> 16) & 0xFF) / 255f, ((v >> 8) & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }
    }

    // Layers by name, numbered in the order first asked for; "Default" is 0.
    public struct SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };

        private SortingLayer(int id) { this.id = id; }

        public int id { get; }
        public string name => IDToName(id);
        public int value => id;
        public static SortingLayer[] layers { get { SortingLayer[] l = new SortingLayer[names.Count]; for (int i = 0; i < l.Length; i++) l[i] = new SortingLayer(i); return l; } }

        public static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name)) return 0;
            lock (names)
            {
                int i = names.IndexOf(name);
                if (i < 0) { names.Add(name); i = names.Count - 1; }
                return i;
            }
        }

        public static string IDToName(int id) { lock (names) return id >= 0 && id < names.Count ? names[id] : "<unknown layer>"; }
        public static int GetLayerValueFromID(int id) { return id; }
        public static int GetLayerValueFromName(string name) { return NameToID(name); }
        public static bool IsValid(int id) { lock (names) return id >= 0 && id < names.Count; }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Flush() { }
        public static void InvalidateState() { }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
