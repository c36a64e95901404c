// Stand-in for UnityEngine.Component and UnityEngine.Behaviour: a part of a GameObject. Its name and tag are the
// object's; GetComponent* and the messages go to its object. Behaviour adds the enabled flag (setting it runs
// OnEnable/OnDisable on a MonoBehaviour of an active object).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        /// <summary>
        /// Unity logs a warning when a MonoBehaviour is made with new. Here a component built
        /// outside Engine.CreateComponent finds constructingFor null, so it silently gets no
        /// object. The members below then fall back to null, "Untagged", false or empty arrays.
        /// </summary>
        public Component()
        {
            // AddComponent and Instantiate create components through Engine.CreateComponent, which names the object here.
            m_gameObject = Engine.constructingFor;
            Engine.constructingFor = null;
        }

        public GameObject gameObject => m_gameObject;

        public Transform transform => m_gameObject != null ? m_gameObject.m_transform : null;

        internal override string GetObjectName() { return m_gameObject != null ? m_gameObject.name : base.GetObjectName(); }

        internal override void SetObjectName(string value)
        {
            if (m_gameObject != null) m_gameObject.name = value;
            else base.SetObjectName(value);
        }

        public string tag
        {
            get { return m_gameObject != null ? m_gameObject.tag : "Untagged"; }
            set { if (m_gameObject != null) m_gameObject.tag = value; }
        }

        public bool CompareTag(string tag) { return m_gameObject != null && m_gameObject.CompareTag(tag); }

        public T GetComponent<T>() { return m_gameObject != null ? m_gameObject.GetComponent<T>() : default(T); }
        public Component GetComponent(Type type) { return m_gameObject?.GetComponent(type); }
        public T[] GetComponents<T>() { return m_gameObject != null ? m_gameObject.GetComponents<T>() : new T[0]; }
        public void GetComponents<T>(List<T> results) { if (m_gameObject != null) m_gameObject.GetComponents(results); else results.Clear(); }
        public Component[] GetComponents(Type type) { return m_gameObject != null ? m_gameObject.GetComponents(type) : new Component[0]; }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject != null ? m_gameObject.GetComponentInChildren<T>(includeInactive) : default(T); }
        public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
        public Component GetComponentInChildren(Type type, bool includeInactive) { return m_gameObject?.GetComponentInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject != null ? m_gameObject.GetComponentsInChildren<T>(includeInactive) : new T[0]; }
        public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { if (m_gameObject != null) m_gameObject.GetComponentsInChildren(includeInactive, results); else results.Clear(); }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_gameObject != null ? m_gameObject.GetComponentsInChildren(type, includeInactive) : new Component[0]; }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return m_gameObject != null ? m_gameObject.GetComponentInParent<T>(includeInactive) : default(T); }

        public void SendMessage(string methodName) { m_gameObject?.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject?.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject?.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject?.SendMessage(methodName, value, options); }
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                // Only a MonoBehaviour is brought in line, through Engine.Refresh, and that call
                // does nothing while Engine.deferDepth is above zero. Unity instead calls
                // OnEnable/OnDisable as soon as enabled changes on an active object.
                if (this is MonoBehaviour behaviour) Engine.Refresh(behaviour);
            }
        }

        public bool isActiveAndEnabled => m_enabled && !isDestroyed && m_gameObject != null && m_gameObject.activeInHierarchy;
    }
}
