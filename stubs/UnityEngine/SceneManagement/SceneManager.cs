// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene, LoadSceneMode): scenes are built by code the
// Player registers (SceneManager.RegisterScene, stand-in only; registration order is the build index). A load
// takes effect at the start of the next frame (PlayerLoop.Step), an async load ten frames later (a third of a
// second, as a small scene takes on a device: the game's steps that poll for a scene every tenth of a second see it
// in before the next one comes), an async unload two frames later, in the order they were asked for: Single mode
// destroys the root objects of the loaded scenes (not the DontDestroyOnLoad ones); the objects the build action
// creates belong to the new scene and get Awake/OnEnable once it is built, then sceneLoaded runs.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        internal int handle => m_Handle;

        private SceneManager.SceneInfo Info => SceneManager.Info(m_Handle);

        public string name => Info?.name;
        public int buildIndex => Info?.buildIndex ?? -1;
        public bool isLoaded => Info != null && Info.loaded;

        public bool IsValid() { return Info != null; }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && s.m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
        public override string ToString() { return name ?? "(invalid scene)"; }
    }

    public static class SceneManager
    {
        internal class SceneInfo
        {
            public int handle;
            public string name;
            public int buildIndex;
            public bool loaded;
        }

        private class Pending
        {
            public SceneInfo scene;
            public int buildIndex = -1;
            public LoadSceneMode mode;
            public bool unload;
            public AsyncOperation operation;
            public int frame;
        }

        /// <summary>The scene of the objects kept by DontDestroyOnLoad.</summary>
        internal const int DontDestroyOnLoadHandle = -1;
        /// <summary>The "scene" of the Resources placeholders (not a scene: they are assets).</summary>
        internal const int AssetHandle = -2;

        private static readonly List<KeyValuePair<string, Action>> table = new List<KeyValuePair<string, Action>>();
        private static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
        private static readonly List<SceneInfo> loadedScenes = new List<SceneInfo>();
        private static readonly List<Pending> pending = new List<Pending>();
        private static SceneInfo activeScene;
        private static SceneInfo buildingScene;
        private static int nextHandle = 1;

        static SceneManager()
        {
            scenes[DontDestroyOnLoadHandle] = new SceneInfo { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", buildIndex = -1, loaded = true };
        }

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;

        internal static SceneInfo Info(int handle)
        {
            return scenes.TryGetValue(handle, out SceneInfo info) ? info : null;
        }

        /// <summary>The scene a new GameObject goes into: the one being built, else the active one.</summary>
        internal static int NewObjectSceneHandle
        {
            get
            {
                if (buildingScene != null) return buildingScene.handle;
                if (activeScene == null || !activeScene.loaded)
                {
                    activeScene = NewScene("", -1);
                    activeScene.loaded = true;
                    loadedScenes.Add(activeScene);
                }
                return activeScene.handle;
            }
        }

        private static SceneInfo NewScene(string name, int buildIndex)
        {
            SceneInfo info = new SceneInfo { handle = nextHandle++, name = name, buildIndex = buildIndex };
            scenes[info.handle] = info;
            return info;
        }

        // ---- stand-in only: the Player's scene table ----

        /// <summary>Stand-in only: adds a scene to the build (its index is the order of registration); build creates
        /// the scene's root objects and their components.</summary>
        public static void RegisterScene(string name, Action build)
        {
            for (int i = 0; i < table.Count; i++)
                if (table[i].Key == name)
                {
                    table[i] = new KeyValuePair<string, Action>(name, build);
                    return;
                }
            table.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>Stand-in only: the root objects of every loaded scene, in load order, then the DontDestroyOnLoad ones.</summary>
        public static GameObject[] GetAllRootGameObjects()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (SceneInfo s in loadedScenes.ToArray())
                if (s.loaded) roots.AddRange(Engine.RootsOf(s.handle));
            roots.AddRange(Engine.RootsOf(DontDestroyOnLoadHandle));
            return roots.ToArray();
        }

        // ---- queries ----

        public static int sceneCount => loadedScenes.Count;

        public static Scene GetActiveScene()
        {
            return activeScene != null ? new Scene(activeScene.handle) : default(Scene);
        }

        private static void SetActive(SceneInfo info)
        {
            activeScene = info;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= loadedScenes.Count) throw new ArgumentException("Index out of range: " + index);
            return new Scene(loadedScenes[index].handle);
        }

        public static Scene GetSceneByName(string name)
        {
            // Only an exact, case-sensitive match of a loaded scene's name is found here, while
            // Unity's GetSceneByName also accepts the scene's path.
            foreach (SceneInfo s in loadedScenes)
                if (s.name == name) return new Scene(s.handle);
            return default(Scene);
        }

        /// <summary>
        /// This is private here, whereas Unity exposes SceneManager.GetSceneByBuildIndex publicly;
        /// both give a valid scene only when a loaded scene has that build index.
        /// </summary>
        private static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (SceneInfo s in loadedScenes)
                if (s.buildIndex == buildIndex) return new Scene(s.handle);
            return default(Scene);
        }

        // ---- loading ----

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Request(IndexOf(sceneName), sceneName, mode, null); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(sceneBuildIndex, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { Request(sceneBuildIndex, "#" + sceneBuildIndex, mode, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation(true);
            return Request(IndexOf(sceneName), sceneName, mode, op) ? op : null;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            AsyncOperation op = new AsyncOperation(true);
            return Request(sceneBuildIndex, "#" + sceneBuildIndex, mode, op) ? op : null;
        }

        private static int IndexOf(string sceneName)
        {
            if (sceneName == null) return -1;
            string n = sceneName;
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
            for (int i = 0; i < table.Count; i++)
                if (string.Equals(table[i].Key, n, StringComparison.OrdinalIgnoreCase)) return i;
            return -1;
        }

        private static bool Request(int buildIndex, string label, LoadSceneMode mode, AsyncOperation op)
        {
            if (buildIndex < 0 || buildIndex >= table.Count)
            {
                Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return false;
            }
            SceneInfo info = NewScene(table[buildIndex].Key, buildIndex);
            loadedScenes.Add(info);
            pending.Add(new Pending { scene = info, buildIndex = buildIndex, mode = mode, operation = op, frame = Time.frameCount + (op != null ? 10 : 1) });
            op?.SetProgress(0f);
            return true;
        }

        /// <summary>Runs the loads and unloads asked for before this frame (called by PlayerLoop.Step).</summary>
        internal static void ProcessPending()
        {
            int count = pending.Count;
            for (int i = 0; i < count && pending.Count > 0; i++)
            {
                Pending p = pending[0];
                if (Time.frameCount < p.frame) return;
                if (p.operation != null && !p.operation.allowSceneActivation)
                {
                    p.operation.SetProgress(0.9f);
                    return;
                }
                pending.RemoveAt(0);
                if (p.unload) UnloadNow(p.scene, p.operation);
                else Load(p);
            }
        }

        private static void Load(Pending p)
        {
            SceneInfo info = p.scene;
            SceneInfo previousBuilding = buildingScene;
            buildingScene = info;
            try
            {
                if (p.mode == LoadSceneMode.Single)
                    foreach (SceneInfo other in loadedScenes.ToArray())
                        if (other != info && other.loaded) UnloadNow(other, null);
                Engine.deferDepth++;
                try
                {
                    table[p.buildIndex].Value?.Invoke();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    Engine.deferDepth--;
                }
            }
            finally
            {
                buildingScene = previousBuilding;
            }
            info.loaded = true;
            if (p.mode == LoadSceneMode.Single || activeScene == null || !activeScene.loaded)
            {
                SetActive(info);
            }
            if (Engine.deferDepth == 0)
                foreach (GameObject root in Engine.RootsOf(info.handle)) Engine.RefreshTree(root);
            Scene scene = new Scene(info.handle);
            Raise(() => sceneLoaded?.Invoke(scene, p.mode));
            p.operation?.Complete();
        }

        private static void Raise(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        // ---- unloading ----

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadAsync(GetSceneByBuildIndex(sceneBuildIndex)); }
        public static AsyncOperation UnloadSceneAsync(Scene scene) { return UnloadAsync(scene); }

        private static AsyncOperation UnloadAsync(Scene scene)
        {
            SceneInfo info = Info(scene.handle);
            if (info == null || !loadedScenes.Contains(info))
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            if (loadedScenes.Count <= 1)
            {
                Debug.LogError("Unloading the last loaded scene " + info.name + ", is not supported.");
                return null;
            }
            AsyncOperation op = new AsyncOperation(true);
            pending.Add(new Pending { scene = info, unload = true, operation = op, frame = Time.frameCount + 2 });
            return op;
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) { return UnloadImmediately(GetSceneByName(sceneName)); }

        private static bool UnloadImmediately(Scene scene)
        {
            SceneInfo info = Info(scene.handle);
            if (info == null || !loadedScenes.Contains(info) || loadedScenes.Count <= 1) return false;
            UnloadNow(info, null);
            return true;
        }

        private static void UnloadNow(SceneInfo info, AsyncOperation op)
        {
            if (loadedScenes.Contains(info))
            {
                foreach (GameObject root in Engine.RootsOf(info.handle)) Engine.DestroyNow(root);
                info.loaded = false;
                loadedScenes.Remove(info);
                pending.RemoveAll(p => p.scene == info && !p.unload);
                if (activeScene == info)
                {
                    activeScene = null;
                    foreach (SceneInfo s in loadedScenes)
                        if (s.loaded) { SetActive(s); break; }
                }
                Scene scene = new Scene(info.handle);
                Raise(() => sceneUnloaded?.Invoke(scene));
            }
            op?.Complete();
        }
    }
}
