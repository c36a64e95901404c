// Stand-in for the Unity engine's native runtime (internal to the stand-in): the registry of live objects, the
// lifecycle calls as Unity makes them (Awake and OnEnable when an object becomes active, Start before the first
// Update, Update/LateUpdate/FixedUpdate, OnDisable, OnDestroy), Invoke timers, the end-of-frame Destroy queue and
// the message lookup by reflection (any access level, base classes included).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        /// <summary>The object a component under construction belongs to (set by CreateComponent).</summary>
        internal static GameObject constructingFor;

        /// <summary>More than zero while a scene is built or a clone is put together: Awake/OnEnable wait.</summary>
        internal static int deferDepth;

        internal static readonly Assembly StubAssembly = typeof(Engine).Assembly;

        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        private static readonly List<MonoBehaviour> pendingStart = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
        private static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        private static bool dirty;

        private class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
        }

        // ---- types ----

        private static Type rectTransformType;
        private static bool rectTransformLooked;

        internal static Type RectTransformType
        {
            get
            {
                if (!rectTransformLooked)
                {
                    rectTransformType = StubAssembly.GetType("UnityEngine.RectTransform");
                    rectTransformLooked = true;
                }
                return rectTransformType;
            }
        }

        /// <summary>UI components (UnityEngine.UI, TMPro, UIBehaviour and what derives from them) live on a RectTransform.</summary>
        internal static bool WantsRectTransform(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (t.Assembly != StubAssembly) continue;
                string ns = t.Namespace ?? "";
                if (ns == "UnityEngine.UI" || ns.StartsWith("UnityEngine.UI.") || ns == "TMPro" || t.Name == "UIBehaviour"
                    || t.Name == "Canvas" || t.Name == "CanvasGroup" || t.Name == "CanvasRenderer")
                    return true;
            }
            return false;
        }

        internal static Component CreateComponent(Type type, GameObject owner)
        {
            Component c;
            constructingFor = owner;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                throw e.InnerException;
            }
            finally
            {
                constructingFor = null;
            }
            c.m_gameObject = owner;
            return c;
        }

        // ---- lists of engine objects, by reference (Equals treats every destroyed object as null) ----

        internal static int IndexOf<T>(List<T> list, T item) where T : class
        {
            for (int i = 0; i < list.Count; i++)
                if (ReferenceEquals(list[i], item)) return i;
            return -1;
        }

        internal static bool RemoveRef<T>(List<T> list, T item) where T : class
        {
            int i = IndexOf(list, item);
            if (i < 0) return false;
            list.RemoveAt(i);
            return true;
        }

        // ---- registry ----

        internal static void Register(GameObject go) { gameObjects.Add(go); }

        internal static void Register(MonoBehaviour behaviour) { behaviours.Add(behaviour); }

        internal static void Register(ScriptableObject so)
        {
            scriptableObjects.Add(so);
            CallMessage(so, "Awake");
            if (so.isDestroyed) return;
            so.soEnabled = true;
            CallMessage(so, "OnEnable");
        }

        internal static void Sweep()
        {
            if (!dirty) return;
            dirty = false;
            gameObjects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            scriptableObjects.RemoveAll(s => s.isDestroyed);
            pendingStart.RemoveAll(b => b.isDestroyed);
        }

        /// <summary>Every live GameObject (scene objects and placeholder assets), in creation order.</summary>
        internal static List<GameObject> AllGameObjects()
        {
            Sweep();
            return new List<GameObject>(gameObjects);
        }

        internal static bool InScene(GameObject go)
        {
            return !go.isDestroyed && go.m_transform.root.m_gameObject.sceneHandle != SceneManager.AssetHandle;
        }

        /// <summary>The live objects of the loaded scenes (not the Resources placeholders), in creation order.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (GameObject go in AllGameObjects())
                if (InScene(go)) yield return go;
        }

        internal static List<GameObject> RootsOf(int sceneHandle)
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in AllGameObjects())
                if (!go.isDestroyed && go.m_transform.m_parent == null && go.sceneHandle == sceneHandle) roots.Add(go);
            return roots;
        }

        internal static int RootIndex(Transform t)
        {
            return IndexOf(RootsOf(t.m_gameObject.sceneHandle), t.m_gameObject);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive, bool includeAssets)
        {
            if (type == null) yield break;
            bool wantsGameObjects = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in AllGameObjects())
            {
                if (go.isDestroyed) continue;
                if (!includeAssets && !InScene(go)) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (wantsGameObjects) yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type) || type.IsInterface)
                foreach (ScriptableObject so in scriptableObjects.ToArray())
                    if (!so.isDestroyed && type.IsInstanceOfType(so)) yield return so;
        }

        /// <summary>The object and its descendants, parents before children.</summary>
        internal static List<GameObject> Hierarchy(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            AddHierarchy(go, list);
            return list;
        }

        private static void AddHierarchy(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (Transform child in go.m_transform.m_children.ToArray()) AddHierarchy(child.m_gameObject, list);
        }

        internal static IEnumerable<Component> ComponentsInChildren(GameObject go, Type type, bool includeInactive)
        {
            foreach (GameObject g in Hierarchy(go))
            {
                if (g.isDestroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                foreach (Component c in g.components.ToArray())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static IEnumerable<Component> ComponentsInParent(GameObject go, Type type, bool includeInactive)
        {
            for (Transform t = go.m_transform; t != null; t = t.m_parent)
            {
                GameObject g = t.m_gameObject;
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (Component c in g.components.ToArray())
                    if (!c.isDestroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // ---- messages ----

        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object)
                || t == typeof(ScriptableObject) || t == typeof(object);
        }

        /// <summary>An instance method with this name and parameter count (any access, base classes included).</summary>
        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (methodCache.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition)
                    {
                        found = m;
                        break;
                    }
                if (found != null) break;
            }
            methodCache[key] = found;
            return found;
        }

        /// <summary>Runs a message on the target if it has it; an exception is logged and swallowed.</summary>
        internal static object CallMessage(object target, string name)
        {
            MethodInfo m = FindMethod(target.GetType(), name, 0);
            if (m == null) return null;
            return Invoke(m, target, null);
        }

        internal static object Invoke(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        internal static bool SendMessageTo(GameObject go, string methodName, object value)
        {
            bool received = false;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.isDestroyed) continue;
                MethodInfo m = FindMethod(c.GetType(), methodName, 1);
                MethodInfo m0 = FindMethod(c.GetType(), methodName, 0);
                if (m != null && (value != null || m0 == null))
                {
                    Invoke(m, c, new[] { value });
                    received = true;
                }
                else if (m0 != null)
                {
                    Invoke(m0, c, null);
                    received = true;
                }
            }
            return received;
        }

        /// <summary>Every live behaviour that has a message, for callers such as Application.Quit.</summary>
        internal static void BroadcastToAll(string name, object arg)
        {
            Sweep();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.isDestroyed || !b.awoken) continue;
                MethodInfo m1 = arg != null ? FindMethod(b.GetType(), name, 1) : null;
                if (m1 != null) Invoke(m1, b, new[] { arg });
                else CallMessage(b, name);
            }
        }

        // ---- lifecycle ----

        /// <summary>Brings a behaviour's notified state in line with its object: Awake the first time the object is
        /// active, OnEnable/OnDisable when enabled-and-active changes; coroutines stop when the object goes inactive.</summary>
        internal static void Refresh(MonoBehaviour b)
        {
            if (deferDepth > 0 || b.isDestroyed || b.m_gameObject == null) return;
            bool active = b.m_gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                CallMessage(b, "Awake");
                if (b.isDestroyed) return;
                active = b.m_gameObject.activeInHierarchy;
            }
            bool want = active && b.m_enabled;
            if (want && !b.notifiedEnabled)
            {
                b.notifiedEnabled = true;
                if (!b.started && !b.startQueued)
                {
                    b.startQueued = true;
                    pendingStart.Add(b);
                }
                CallMessage(b, "OnEnable");
            }
            else if (!want && b.notifiedEnabled)
            {
                b.notifiedEnabled = false;
                CallMessage(b, "OnDisable");
            }
            if (!active && b.runningCoroutines.Count > 0) b.StopAllCoroutines();
        }

        internal static void RefreshTree(GameObject go)
        {
            if (deferDepth > 0 || go.isDestroyed) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour b) Refresh(b);
            foreach (Transform child in go.m_transform.m_children.ToArray())
                RefreshTree(child.m_gameObject);
        }

        internal static void RunStarts()
        {
            if (pendingStart.Count == 0) return;
            foreach (MonoBehaviour b in pendingStart.ToArray())
            {
                if (b.isDestroyed) { RemoveRef(pendingStart, b); continue; }
                if (!b.notifiedEnabled || !b.isActiveAndEnabled) continue;
                RemoveRef(pendingStart, b);
                b.startQueued = false;
                b.started = true;
                object result = CallMessage(b, "Start");
                if (result is IEnumerator routine && !b.isDestroyed && b.m_gameObject.activeInHierarchy)
                    b.StartCoroutine(routine);
            }
        }

        internal static void RunUpdates(string message)
        {
            Sweep();
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.isDestroyed || !b.started || !b.notifiedEnabled) continue;
                MethodInfo m = FindMethod(b.GetType(), message, 0);
                if (m != null) Invoke(m, b, null);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour target, string method, float time)
        {
            if (FindMethod(target.GetType(), method, 0) == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + method + " couldn't be called.");
                return;
            }
            invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + Math.Max(0f, time) });
        }

        internal static void ProcessInvokes()
        {
            foreach (InvokeEntry e in invokes.ToArray())
            {
                if (!invokes.Contains(e)) continue;
                if (e.target.isDestroyed) { invokes.Remove(e); continue; }
                if (Time.time < e.time || !e.target.m_gameObject.activeInHierarchy) continue;
                invokes.Remove(e);
                CallMessage(e.target, e.method);
            }
        }

        // ---- async operations ----

        internal static void Track(AsyncOperation op) { pendingOperations.Add(op); }

        /// <summary>Completes the tracked operations whose work has ended (their completed handlers run here).</summary>
        internal static void PollOperations()
        {
            foreach (AsyncOperation op in pendingOperations.ToArray())
                if (op.isDone) pendingOperations.Remove(op);
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0f, delay)));
        }

        internal static void ProcessDestroys()
        {
            for (int round = 0; round < 8 && pendingDestroy.Count > 0; round++)
            {
                List<Object> due = new List<Object>();
                for (int i = pendingDestroy.Count - 1; i >= 0; i--)
                    if (pendingDestroy[i].Value <= Time.time || pendingDestroy[i].Key.isDestroyed)
                    {
                        due.Insert(0, pendingDestroy[i].Key);
                        pendingDestroy.RemoveAt(i);
                    }
                if (due.Count == 0) break;
                foreach (Object o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the Transform component of '" + t.name + "' is not permitted; destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                case ScriptableObject so:
                    if (so.soEnabled) { so.soEnabled = false; CallMessage(so, "OnDisable"); }
                    CallMessage(so, "OnDestroy");
                    so.isDestroyed = true;
                    dirty = true;
                    break;
                default:
                    obj.isDestroyed = true;
                    Resources.Forget(obj);
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.isDestroyed) return;
            List<GameObject> all = Hierarchy(go);
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour b && b.notifiedEnabled && !b.isDestroyed)
                    {
                        b.notifiedEnabled = false;
                        CallMessage(b, "OnDisable");
                    }
            foreach (GameObject g in all)
                foreach (Component c in g.components.ToArray())
                    if (c is MonoBehaviour b && b.awoken && !b.isDestroyed)
                    {
                        b.awoken = false;
                        CallMessage(b, "OnDestroy");
                    }
            Transform t = go.m_transform;
            if (t.m_parent != null)
            {
                RemoveRef(t.m_parent.m_children, t);
                t.m_parent = null;
            }
            foreach (GameObject g in all)
            {
                foreach (Component c in g.components)
                {
                    if (c is MonoBehaviour b) Retire(b);
                    c.isDestroyed = true;
                }
                g.isDestroyed = true;
            }
            dirty = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.isDestroyed) return;
            if (c is MonoBehaviour b)
            {
                if (b.notifiedEnabled) { b.notifiedEnabled = false; CallMessage(b, "OnDisable"); }
                if (b.awoken) { b.awoken = false; CallMessage(b, "OnDestroy"); }
                Retire(b);
            }
            c.isDestroyed = true;
            if (c.m_gameObject != null) RemoveRef(c.m_gameObject.components, c);
            dirty = true;
        }

        private static void Retire(MonoBehaviour b)
        {
            if (b.runningCoroutines.Count > 0) b.StopAllCoroutines();
            invokes.RemoveAll(e => e.target == (object)b);
        }

        // ---- the repository (for Resources and Application paths) ----

        private static string repositoryRoot;

        /// <summary>The folder holding the project's `data/` (found upward from the working directory, then from
        /// the program's folder; ZEUS_REPO_DIR names it outright).</summary>
        internal static string RepositoryRoot
        {
            get
            {
                if (repositoryRoot != null) return repositoryRoot;
                string env = Environment.GetEnvironmentVariable("ZEUS_REPO_DIR");
                if (!string.IsNullOrEmpty(env) && Directory.Exists(env)) return repositoryRoot = Path.GetFullPath(env);
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "data")) && (File.Exists(Path.Combine(d.FullName, "Game.sln")) || Directory.Exists(Path.Combine(d.FullName, "src"))))
                            return repositoryRoot = d.FullName;
                return repositoryRoot = Directory.GetCurrentDirectory();
            }
        }
    }
}
