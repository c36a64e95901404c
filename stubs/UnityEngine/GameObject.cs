// Stand-in for UnityEngine.GameObject: a named object holding a Transform and components, with an active flag.
// AddComponent runs Awake and OnEnable as the engine does (when the object is active in the hierarchy), SetActive
// runs OnEnable/OnDisable down the hierarchy, and Find looks through the active objects of the loaded scenes.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform m_transform;
        internal bool m_activeSelf = true;
        /// <summary>The scene a root object belongs to (children go with their root).</summary>
        internal int sceneHandle;
        /// <summary>A blank placeholder given by Resources: out of every scene, cloned by Instantiate.</summary>
        internal bool isPlaceholderAsset;

        private string m_tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Type transformType = typeof(Transform);
            if (components != null)
                foreach (Type t in components)
                    if (t != null && typeof(Transform).IsAssignableFrom(t)) transformType = t;
            m_transform = (Transform)Engine.CreateComponent(transformType, this);
            this.components.Add(m_transform);
            sceneHandle = SceneManagement.SceneManager.NewObjectSceneHandle;
            Engine.Register(this);
            if (components != null)
                foreach (Type t in components)
                    if (t != null && !typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;

        public string tag
        {
            get { return m_tag; }
            // Any non-empty string is taken as the tag here. Unity throws for a tag that is not
            // defined in the project's Tag Manager.
            set { m_tag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        /// <summary>
        /// Stores any int, whereas Unity accepts only layers 0 to 31 and reports an error for
        /// others.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (isDestroyed) return false;
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || isDestroyed) return;
            bool before = activeInHierarchy;
            m_activeSelf = value;
            if (before != activeInHierarchy) Engine.RefreshTree(this);
        }

        /// <summary>
        /// Compares plainly against any string, whereas Unity also reports an error when the tag
        /// asked for is not defined.
        /// </summary>
        public bool CompareTag(string tag) { return m_tag == tag; }

        // ---- components ----

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType)
        {
            // A destroyed object gives null here, whereas Unity throws MissingReferenceException
            // when a destroyed GameObject is used.
            if (componentType == null || isDestroyed) return null;
            if (!typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: " + componentType + " is not a component that can be added");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (!componentType.IsInstanceOfType(m_transform)) ReplaceTransform(componentType);
                return m_transform;
            }
            if (componentType.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(componentType) != null)
            {
                Debug.LogWarning("Can't add component '" + componentType.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (required != null && !required.IsAbstract && GetComponent(required) == null)
                        AddComponent(required);
            if (Engine.WantsRectTransform(componentType) && Engine.RectTransformType != null && !Engine.RectTransformType.IsInstanceOfType(m_transform))
                ReplaceTransform(Engine.RectTransformType);

            Component component = Engine.CreateComponent(componentType, this);
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Register(behaviour);
                Engine.Refresh(behaviour);
            }
            return component;
        }

        internal void ReplaceTransform(Type transformType)
        {
            Transform old = m_transform;
            Transform replacement = (Transform)Engine.CreateComponent(transformType, this);
            replacement.CopyStateFrom(old);
            replacement.m_parent = old.m_parent;
            if (old.m_parent != null)
            {
                int i = Engine.IndexOf(old.m_parent.m_children, old);
                if (i >= 0) old.m_parent.m_children[i] = replacement;
            }
            replacement.m_children.AddRange(old.m_children);
            foreach (Transform child in replacement.m_children) child.m_parent = replacement;
            old.m_children.Clear();
            old.m_parent = null;
            old.isDestroyed = true;
            m_transform = replacement;
            components[Engine.IndexOf(components, old)] = replacement;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.isDestroyed) return t;
            return default(T);
        }

        public Component GetComponent(Type type)
        {
            if (type == null) return null;
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.isDestroyed) return c;
            return null;
        }

        /// <summary>The first live component whose class has the given name.</summary>
        public Component GetComponent(string type)
        {
            foreach (Component c in components)
                if (c.GetType().Name == type && !c.isDestroyed) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            GetComponents(found);
            return found.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (Component c in components)
                if (c is T t && !c.isDestroyed) results.Add(t);
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> found = new List<Component>();
            foreach (Component c in components)
                if (type.IsInstanceOfType(c) && !c.isDestroyed) found.Add(c);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (Component c in Engine.ComponentsInChildren(this, typeof(T), includeInactive))
                return (T)(object)c;
            return default(T);
        }

        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }

        public Component GetComponentInChildren(Type type, bool includeInactive)
        {
            foreach (Component c in Engine.ComponentsInChildren(this, type, includeInactive)) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            GetComponentsInChildren(includeInactive, found);
            return found.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (Component c in Engine.ComponentsInChildren(this, typeof(T), includeInactive)) results.Add((T)(object)c);
        }

        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            return new List<Component>(Engine.ComponentsInChildren(this, type, includeInactive)).ToArray();
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            foreach (Component c in Engine.ComponentsInParent(this, typeof(T), includeInactive)) return (T)(object)c;
            return default(T);
        }

        // ---- messages ----

        public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!Engine.SendMessageTo(this, methodName, value) && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        // ---- find ----

        /// <summary>The first active object with this name, or at this path ("Parent/Child", "/Root/Child").</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.IndexOf('/') >= 0)
            {
                bool fromRoot = name[0] == '/';
                string path = fromRoot ? name.Substring(1) : name;
                int slash = path.IndexOf('/');
                string first = slash < 0 ? path : path.Substring(0, slash);
                string rest = slash < 0 ? null : path.Substring(slash + 1);
                foreach (GameObject go in Engine.SceneObjects())
                {
                    if (go.name != first || !go.activeInHierarchy) continue;
                    if (fromRoot && go.m_transform.m_parent != null) continue;
                    Transform found = rest == null ? go.m_transform : go.m_transform.Find(rest);
                    if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.SceneObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
    }
}
