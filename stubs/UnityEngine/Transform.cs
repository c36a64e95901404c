// Stand-in for UnityEngine.Transform: the position, rotation and scale of an object in the hierarchy. Keeps the local
// values and the parent/children links; world values are worked out through the parents with real math. Setting
// the parent can change whether an object is active in the hierarchy (OnEnable/OnDisable run then).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps each object's local position, rotation and scale with its parent and child links, and
    /// derives every world value by walking up through the parents on each read, so nothing is
    /// cached. SetParent moves a transform from one parent's child list to another's and re-runs
    /// activation when the move changes it.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition = Vector3.zero;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Vector3 m_localScale = Vector3.one;

        public Transform() { }

        /// <summary>Takes the local values of another transform (the stand-in uses it when a RectTransform replaces a Transform).</summary>
        internal virtual void CopyStateFrom(Transform other)
        {
            m_localPosition = other.m_localPosition;
            m_localRotation = other.m_localRotation;
            m_localScale = other.m_localScale;
        }

        // ---- local values ----

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 localEulerAngles
        {
            get { return m_localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        /// <summary>
        /// Multiplies scales axis by axis and ignores the rotations between levels, so under a
        /// rotated parent with uneven scale this can differ from Unity's lossyScale, which is taken
        /// from the skewed world matrix.
        /// </summary>
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 forward => rotation * Vector3.forward;

        private Matrix4x4 LocalToWorld()
        {
            Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
            return m_parent == null ? local : m_parent.LocalToWorld() * local;
        }

        public Matrix4x4 worldToLocalMatrix => LocalToWorld().inverse;

        // ---- conversions ----

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 v = m_localRotation * Vector3.Scale(m_localScale, position) + m_localPosition;
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 v = m_parent == null ? position : m_parent.InverseTransformPoint(position);
            v = Quaternion.Inverse(m_localRotation) * (v - m_localPosition);
            return DivideScale(v, m_localScale);
        }

        private static Vector3 DivideScale(Vector3 v, Vector3 s)
        {
            return new Vector3(s.x != 0 ? v.x / s.x : 0f, s.y != 0 ? v.y / s.y : 0f, s.z != 0 ? v.z / s.z : 0f);
        }

        // ---- movement ----

        public void Rotate(Vector3 eulers) { localRotation = m_localRotation * Quaternion.Euler(eulers); }

        public void Rotate(Vector3 axis, float angle) { localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis); }

        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount => m_children.Count;

        public void SetParent(Transform parent) { SetParent(parent, true); }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // A destroyed transform is quietly left alone here, whereas Unity throws
            // MissingReferenceException when a destroyed object is used.
            if (parent == m_parent || isDestroyed) return;
            if (parent != null && parent.isDestroyed) parent = null;
            for (Transform p = parent; p != null; p = p.m_parent)
                if (p == this)
                {
                    Debug.LogError("SetParent: a transform can't be its own parent or ancestor (" + name + ")");
                    return;
                }

            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            GameObject go = m_gameObject;
            bool wasActive = go.activeInHierarchy;
            int oldScene = root.m_gameObject.sceneHandle;

            if (m_parent != null) Engine.RemoveRef(m_parent.m_children, this);
            m_parent = parent;
            if (parent != null) parent.m_children.Add(this);
            else go.sceneHandle = oldScene;

            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
                m_localScale = DivideScale(worldScale, parentScale);
            }
            if (wasActive != go.activeInHierarchy) Engine.RefreshTree(go);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_children.Count) throw new UnityException("Transform child out of bounds");
            return m_children[index];
        }

        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                if (part == "..") { current = current.m_parent; if (current == null) return null; continue; }
                Transform next = null;
                foreach (Transform child in current.m_children)
                    if (child.name == part) { next = child; break; }
                if (next == null) return null;
                current = next;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            return m_parent != null ? Engine.IndexOf(m_parent.m_children, this) : Engine.RootIndex(this);
        }

        public void SetSiblingIndex(int index)
        {
            // Root transforms are left where they are here, while GetSiblingIndex still reports
            // their scene order; in Unity this call also reorders root objects within their scene.
            if (m_parent == null) return;
            List<Transform> siblings = m_parent.m_children;
            Engine.RemoveRef(siblings, this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { if (m_parent != null) SetSiblingIndex(m_parent.m_children.Count); }

        /// <summary>The children at the time of the call (a copy, so callers may reparent or destroy while iterating).</summary>
        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
    }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception innerException) : base(message, innerException) { }
    }
}
