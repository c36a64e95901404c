// Stand-in for smaller UnityEngine rendering services (Light, ColorUtility, SortingLayer, GL, StaticBatchingUtility):
// lights and layers hold their values, colours convert to HTML notation, GL and batching do nothing.
using System;
using System.Collections.Generic;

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
        public LightShadows shadows { get; set; }
        public int cullingMask { get; set; } = -1;
    }

    public static class ColorUtility
    {
        private static byte B(float v) { return (byte)Mathf.Clamp(Mathf.RoundToInt(Mathf.Clamp01(v) * 255f), 0, 255); }

        public static string ToHtmlStringRGB(Color color) { return B(color.r).ToString("X2") + B(color.g).ToString("X2") + B(color.b).ToString("X2"); }
    }

    // Layers by name, numbered in the order first asked for; "Default" is 0.
    public struct SortingLayer
    {
        private static readonly List<string> names = new List<string> { "Default" };

        private SortingLayer(int id) { this.id = id; }

        public int id { get; }
        public string name => IDToName(id);
        /// <summary>
        /// Here value and id are the same number, the layer's place in the list; in Unity, id is a
        /// unique identifier that does not give the sorting order, and value gives the order.
        /// </summary>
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
        public static bool IsValid(int id) { lock (names) return id >= 0 && id < names.Count; }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void Flush() { }
    }

    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot) { }
    }
}
