// Stand-in for UnityEngine.Resources: there are no engine assets, so Load gives what the GUIDE says. A TextAsset
// is read from the repository's data/ folder when a file of that name is there (else null); a sprite, texture or
// other art object is a blank one; a component or GameObject is a blank placeholder prefab: a new inactive
// GameObject outside every scene holding that component, whose serialized UnityEngine.Object fields are filled
// with blank child objects of the field's type (Instantiate gives an active copy). The same path and type give the
// same object each time, as the engine's asset cache does. LoadAll of a ScriptableObject type reads each JSON file
// of that data/ folder as one asset of it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        private static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        private static readonly List<KeyValuePair<string, Type[]>> prefabTable = new List<KeyValuePair<string, Type[]>>();
        private static readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();

        /// <summary>Stand-in only, the prefab data the engine would hold: a GameObject loaded from a path that starts
        /// with pathPrefix is a blank placeholder holding these components (fields wired as for any placeholder).
        /// For the Player's scene table and tests; the last registration of a prefix wins.</summary>
        public static void RegisterPrefab(string pathPrefix, params Type[] components)
        {
            prefabTable.Insert(0, new KeyValuePair<string, Type[]>(pathPrefix, components ?? new Type[0]));
            cache.Clear();
        }

        /// <summary>Stand-in only, an asset the prefabs' data would reference: a placeholder's empty field of this
        /// asset's type is wired to it (instead of a blank one). For the Player's scene table and tests.</summary>
        public static void RegisterAsset(ScriptableObject asset)
        {
            assets[asset.GetType()] = asset;
        }

        internal static ScriptableObject RegisteredAsset(Type type)
        {
            return assets.TryGetValue(type, out ScriptableObject asset) ? asset : null;
        }

        /// <summary>Stand-in only: the components registered for a prefab path (null: none).</summary>
        public static Type[] PrefabComponents(string path)
        {
            if (path == null) return null;
            foreach (KeyValuePair<string, Type[]> entry in prefabTable)
                if (path.StartsWith(entry.Key, StringComparison.Ordinal)) return entry.Value;
            return null;
        }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            Type type = systemTypeInstance ?? typeof(Object);
            string key = type.FullName + "|" + path;
            if (cache.TryGetValue(key, out Object cached) && cached != null) return cached;
            Object loaded = Create(path, type);
            if (loaded != null) cache[key] = loaded;
            return loaded;
        }

        private static Object Create(string path, Type type)
        {
            string name = Path.GetFileName(path.TrimEnd('/'));
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = FindDataFile(path);
                if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
                if (type == typeof(TextAsset)) return null;
            }
            // A component of a registered prefab is the one on that prefab (the same as a load of its GameObject).
            if (typeof(Component).IsAssignableFrom(type) && PrefabComponents(path) != null
                && (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type) is Component onPrefab) return onPrefab;
            Type[] registered = type == typeof(GameObject) ? PrefabComponents(path) : null;
            if (registered != null && registered.Length > 0)
            {
                Component first = Cloner.CreatePlaceholder(registered[0], name) as Component;
                if (first == null) return null;
                for (int i = 1; i < registered.Length; i++)
                {
                    Component more = first.gameObject.AddComponent(registered[i]);
                    if (more != null) WireBlankFields(more);
                }
                return first.gameObject;
            }
            if (type == typeof(GameObject) || type == typeof(Object) || typeof(Component).IsAssignableFrom(type))
                return type.IsAbstract && type != typeof(Object) ? null : Cloner.CreatePlaceholder(type, name);
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                ScriptableObject so = ScriptableObject.CreateInstance(type);
                if (so != null) so.name = name;
                return so;
            }
            if (typeof(Object).IsAssignableFrom(type) && !type.IsAbstract)
            {
                try
                {
                    Object blank = (Object)Activator.CreateInstance(type, true);
                    blank.name = name;
                    return blank;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>The file under data/ for a Resources path (any extension): the same relative path, else a single
        /// file anywhere under data/ with that name.</summary>
        internal static string FindDataFile(string path)
        {
            string data = Path.Combine(Engine.RepositoryRoot, "data");
            if (!Directory.Exists(data)) return null;
            string relative = path.Replace('\\', '/').Trim('/');
            if (relative.Length == 0) return null;
            string dir = Path.Combine(data, Path.GetDirectoryName(relative) ?? "");
            string name = Path.GetFileName(relative);
            if (File.Exists(Path.Combine(data, relative))) return Path.Combine(data, relative);
            if (Directory.Exists(dir))
                foreach (string f in Directory.GetFiles(dir))
                    if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase)) return f;
            string found = null;
            foreach (string f in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                {
                    if (found != null) return null;
                    found = f;
                }
            return found;
        }

        /// <summary>Stand-in only: an asset of a bundle by its asset path ("Assets/.../Name.prefab"): Load of that path
        /// without its extension (for AssetBundle.LoadAsset).</summary>
        internal static Object LoadAssetPath(string assetPath, Type type)
        {
            if (string.IsNullOrEmpty(assetPath)) return null;
            string extension = Path.GetExtension(assetPath);
            return Load(assetPath.Substring(0, assetPath.Length - extension.Length), type);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in LoadAll(path, typeof(T))) found.Add((T)o);
            return found.ToArray();
        }

        /// <summary>Text assets: the files of the data/ folder at that path; ScriptableObject assets of a type: each
        /// file there is one, its serialized fields read from the file's JSON (JsonUtility) and named after the file;
        /// nothing else has assets to list.</summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> found = new List<Object>();
            Type type = systemTypeInstance ?? typeof(Object);
            bool scriptable = typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract;
            if (type != typeof(TextAsset) && type != typeof(Object) && !scriptable) return found.ToArray();
            string dir = Path.Combine(Engine.RepositoryRoot, "data", (path ?? "").Replace('\\', '/').Trim('/'));
            if (!Directory.Exists(dir)) return found.ToArray();
            foreach (string f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(Path.Combine(Engine.RepositoryRoot, "data"), f).Replace('\\', '/');
                string noExt = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                Object o = scriptable ? LoadScriptable(noExt, type, f) : Load(noExt, typeof(TextAsset));
                if (o != null) found.Add(o);
            }
            return found.ToArray();
        }

        // A ScriptableObject asset of a data file, as the engine deserializes it; cached as Load's are.
        private static Object LoadScriptable(string path, Type type, string file)
        {
            string key = type.FullName + "|" + path;
            if (cache.TryGetValue(key, out Object cached) && cached != null) return cached;
            ScriptableObject asset = ScriptableObject.CreateInstance(type);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            asset.name = Path.GetFileName(path);
            cache[key] = asset;
            return asset;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            ResourceRequest request = new ResourceRequest();
            request.loaded = Load(path, type);
            request.Complete();
            return request;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in FindObjectsOfTypeAll(typeof(T))) found.Add((T)o);
            return found.ToArray();
        }

        /// <summary>Every live object of the type: in scenes (active or not), placeholders and loaded assets.</summary>
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            List<Object> found = new List<Object>(Engine.FindObjects(type, true, true));
            HashSet<Object> seen = new HashSet<Object>(found);
            foreach (Object o in cache.Values)
                if (o != null && type.IsInstanceOfType(o) && seen.Add(o)) found.Add(o);
            return found.ToArray();
        }

        public static void UnloadAsset(Object assetToUnload) { Forget(assetToUnload); }

        public static AsyncOperation UnloadUnusedAssets()
        {
            AsyncOperation op = new AsyncOperation();
            op.Complete();
            return op;
        }

        /// <summary>Stand-in only: fills a component's empty serialized fields as a prefab's data would (blank child
        /// objects for UnityEngine.Object fields, "" for strings, empty arrays and lists, new [Serializable] values),
        /// then runs Awake/OnEnable on what is active. For the Player's scene builders and tests.</summary>
        public static void WireBlankFields(Component component) { Cloner.WireComponent(component); }

        internal static void Forget(Object asset)
        {
            if (asset is null) return;
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, Object> pair in cache)
                if (ReferenceEquals(pair.Value, asset)) keys.Add(pair.Key);
            foreach (string k in keys) cache.Remove(k);
        }
    }
}
