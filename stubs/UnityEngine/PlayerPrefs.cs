// Stand-in for UnityEngine.PlayerPrefs: typed key/value settings kept as JSON in
// Application.persistentDataPath/PlayerPrefs.json, read on first use and written by Save (and when the process ends).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly object gate = new object();
        private static Dictionary<string, object> values;
        private static bool changed;
        private static bool exitHooked;

        /// <summary>
        /// Unity keeps prefs in a per-platform store, such as the registry on Windows or a plist on
        /// macOS, not in a file like this one.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!exitHooked)
                {
                    exitHooked = true;
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => Save();
                }
                try
                {
                    if (File.Exists(FilePath))
                    {
                        using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                        {
                            Read(doc.RootElement, "int", e => e.GetInt32());
                            Read(doc.RootElement, "float", e => e.GetSingle());
                            Read(doc.RootElement, "string", e => e.GetString() ?? "");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: could not read " + FilePath + ": " + e.Message);
                }
                return values;
            }
        }

        private static void Read(JsonElement root, string section, Func<JsonElement, object> get)
        {
            if (root.ValueKind != JsonValueKind.Object || !root.TryGetProperty(section, out JsonElement part) || part.ValueKind != JsonValueKind.Object) return;
            foreach (JsonProperty p in part.EnumerateObject())
            {
                try { values[p.Name] = get(p.Value); } catch (Exception) { }
            }
        }

        /// <summary>Forgets what was read (after persistentDataPath changes).</summary>
        internal static void Reset()
        {
            lock (gate)
            {
                values = null;
                changed = false;
            }
        }

        private static void Set(string key, object value)
        {
            lock (gate)
            {
                Values[key] = value;
                changed = true;
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (gate)
            {
                return key != null && Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
            }
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }

        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }

        public static bool HasKey(string key)
        {
            lock (gate) return key != null && Values.ContainsKey(key);
        }

        public static void Save()
        {
            lock (gate)
            {
                if (values == null || !changed) return;
                try
                {
                    var ints = new SortedDictionary<string, int>();
                    var floats = new SortedDictionary<string, float>();
                    var strings = new SortedDictionary<string, string>();
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        if (pair.Value is int i) ints[pair.Key] = i;
                        else if (pair.Value is float f) floats[pair.Key] = f;
                        else strings[pair.Key] = (string)pair.Value;
                    }
                    var all = new Dictionary<string, object> { { "int", ints }, { "float", floats }, { "string", strings } };
                    string tmp = FilePath + ".tmp";
                    File.WriteAllText(tmp, JsonSerializer.Serialize(all, new JsonSerializerOptions { WriteIndented = true }));
                    File.Move(tmp, FilePath, true);
                    changed = false;
                }
                catch (Exception e)
                {
                    Debug.LogWarning("PlayerPrefs: could not write " + FilePath + ": " + e.Message);
                }
            }
        }
    }
}
