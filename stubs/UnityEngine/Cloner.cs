// Stand-in for the engine's object cloning and prefab data (internal to the stand-in). Instantiate copies an object
// with its components, their serialized field values and its children: references to the original's own objects
// are remapped to the clone's, plain [Serializable] values are copied, other references are shared. Blank
// placeholders (what Resources.Load gives for prefabs) get their serialized UnityEngine.Object fields filled with
// blank child objects, as a prefab's wiring would; a field named as a prefab ("...Prefab") gets a blank prefab of its
// own, outside every scene, as an asset reference would; a field of an asset type registered with Resources gets that asset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxValueDepth = 8;
        private const int MaxPlaceholderDepth = 3;

        // ---- Instantiate ----

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return CloneAsset(original);

            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            Transform sourceTransform = source.m_transform;
            Vector3 sourcePosition = sourceTransform.position;
            Quaternion sourceRotation = sourceTransform.rotation;
            GameObject clone;
            Engine.deferDepth++;
            try
            {
                clone = CloneTree(source, map);
                clone.name = source.name + "(Clone)";
                // A clone of a blank placeholder, which is always created inactive, comes out
                // active, unlike Unity, where the clone keeps the original's activeSelf.
                if (source.isPlaceholderAsset) clone.m_activeSelf = true;
                foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
                    if (pair.Key is Component c) CopyComponent(c, (Component)pair.Value, map);

                Transform t = clone.m_transform;
                // A destroyed parent is ignored and the clone is left at the root, with no error.
                if (parent != null && !parent.isDestroyed)
                {
                    t.m_parent = parent;
                    parent.m_children.Add(t);
                }
                if (position.HasValue)
                {
                    t.position = position.Value;
                    t.rotation = rotation ?? Quaternion.identity;
                }
                else if (parent == null || worldSpace)
                {
                    t.position = sourcePosition;
                    t.rotation = sourceRotation;
                }
            }
            finally
            {
                Engine.deferDepth--;
            }
            Engine.RefreshTree(clone);
            return map.TryGetValue(original, out object result) ? (Object)result : clone;
        }

        private static Object CloneAsset(Object original)
        {
            // Assets other than ScriptableObjects are only shallow-copied, so their reference-type
            // fields still point at the original's objects, unlike Unity, which duplicates the
            // asset's data.
            Object copy = original.ShallowCopy();
            copy.AssignNewInstanceId();
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject so)
            {
                Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { { original, copy } };
                CopyFields(original, copy, original.GetType(), map, 0);
                so.soEnabled = false;
                Engine.Register(so);
            }
            return copy;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            GameObject clone = new GameObject(source.name, source.m_transform.GetType());
            clone.m_activeSelf = source.m_activeSelf;
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.isStatic = source.isStatic;
            clone.hideFlags = source.hideFlags;
            map[source] = clone;
            map[source.m_transform] = clone.m_transform;
            clone.m_transform.CopyStateFrom(source.m_transform);
            foreach (Component c in source.components.ToArray())
            {
                if (c is Transform || c.isDestroyed) continue;
                Component copy = Engine.CreateComponent(c.GetType(), clone);
                clone.components.Add(copy);
                map[c] = copy;
                if (copy is Behaviour behaviour) behaviour.m_enabled = ((Behaviour)c).m_enabled;
                if (copy is MonoBehaviour mb) Engine.Register(mb);
            }
            foreach (Transform child in source.m_transform.m_children.ToArray())
            {
                if (child.isDestroyed) continue;
                GameObject childClone = CloneTree(child.m_gameObject, map);
                childClone.m_transform.m_parent = clone.m_transform;
                clone.m_transform.m_children.Add(childClone.m_transform);
            }
            return clone;
        }

        private static void CopyComponent(Component source, Component target, Dictionary<object, object> map)
        {
            Notify(() => (source as ISerializationCallbackReceiver)?.OnBeforeSerialize());
            CopyFields(source, target, source.GetType(), map, 0);
            Notify(() => (target as ISerializationCallbackReceiver)?.OnAfterDeserialize());
        }

        private static void Notify(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Transform)
                || t == typeof(Object) || t == typeof(ScriptableObject) || t == typeof(object);
        }

        /// <summary>A field the engine would save: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField), false);
        }

        private static bool IsDelegateType(Type t)
        {
            return typeof(Delegate).IsAssignableFrom(t);
        }

        /// <summary>Copies fields: for the game's types the serialized ones; for the stand-in's own types (widgets)
        /// every field but delegates. Fields not copied keep the value the new object's constructor gave them.</summary>
        private static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
            {
                bool engineType = t.Assembly == Engine.StubAssembly;
                foreach (FieldInfo f in t.GetFields(DeclaredInstance))
                {
                    if (f.IsStatic || f.IsLiteral || IsDelegateType(f.FieldType)) continue;
                    if (!engineType && !IsSerialized(f)) continue;
                    if (TryCopyValue(f.GetValue(source), map, depth, out object copy))
                    {
                        // A value that cannot be set is skipped without any log, and the target
                        // keeps its constructor value.
                        try { f.SetValue(target, copy); }
                        catch (Exception) { }
                    }
                }
            }
        }

        private static bool TryCopyValue(object value, Dictionary<object, object> map, int depth, out object copy)
        {
            copy = value;
            if (value == null) return true;
            if (value is Object uo)
            {
                if (map.TryGetValue(uo, out object mapped)) copy = mapped;
                return true;
            }
            Type vt = value.GetType();
            if (vt.IsPrimitive || vt.IsEnum || vt.IsValueType || value is string) return true;
            // Delegates are never copied, so event subscriptions on the original do not carry over
            // to the clone.
            if (value is Delegate) return false;
            if (map.TryGetValue(value, out object seen)) { copy = seen; return true; }
            // Past MaxValueDepth levels of nested values, copying stops and the target keeps
            // whatever its constructor gave.
            if (depth >= MaxValueDepth) return false;
            if (vt.IsArray)
            {
                Type element = vt.GetElementType();
                if (IsDelegateType(element) || vt.GetArrayRank() != 1) return false;
                Array source = (Array)value;
                Array array = Array.CreateInstance(element, source.Length);
                map[value] = array;
                for (int i = 0; i < source.Length; i++)
                    if (TryCopyValue(source.GetValue(i), map, depth + 1, out object item)) array.SetValue(item, i);
                copy = array;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                if (IsDelegateType(vt.GetGenericArguments()[0])) return false;
                IList list = (IList)Activator.CreateInstance(vt);
                map[value] = list;
                foreach (object item in (IList)value)
                    list.Add(TryCopyValue(item, map, depth + 1, out object c) ? c : null);
                copy = list;
                return true;
            }
            string ns = vt.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.")) return false;
            if (!vt.IsSerializable && vt.Assembly != Engine.StubAssembly) return false;
            object instance = NewInstance(vt);
            if (instance == null) return false;
            map[value] = instance;
            CopyFields(value, instance, vt, map, depth + 1);
            copy = instance;
            return true;
        }

        private static object NewInstance(Type t)
        {
            try
            {
                if (t.IsAbstract || t.IsInterface || t.ContainsGenericParameters) return null;
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    return Activator.CreateInstance(t, true);
                // A type with no parameterless constructor is still created, without running any
                // constructor, so its field initialisers do not run.
                return RuntimeHelpers.GetUninitializedObject(t);
            }
            catch (Exception)
            {
                return null;
            }
        }

        // ---- placeholders ----

        /// <summary>A blank prefab: a new inactive object out of every scene holding the component (none for
        /// GameObject), its serialized fields filled with blank children.</summary>
        internal static Object CreatePlaceholder(Type type, string name)
        {
            GameObject go = NewAsset(name);
            if (type == typeof(GameObject) || type == typeof(Object)) return go;
            Component c = go.AddComponent(type);
            if (c == null) return null;
            if (c is Transform) return c;
            HashSet<Type> path = new HashSet<Type> { type };
            Wire(c, go, 0, path);
            return c;
        }

        /// <summary>Fills a component's empty serialized fields as a prefab's data would (see Resources.WireBlankFields).</summary>
        internal static void WireComponent(Component c)
        {
            if (c == null || c.m_gameObject == null) return;
            Engine.deferDepth++;
            try
            {
                Wire(c, c.m_gameObject, 0, new HashSet<Type> { c.GetType() });
            }
            finally
            {
                Engine.deferDepth--;
            }
            Engine.RefreshTree(c.m_gameObject);
        }

        private static void Wire(object target, GameObject owner, int depth, HashSet<Type> path)
        {
            for (Type t = target.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
            {
                if (t.Assembly == Engine.StubAssembly) continue;
                foreach (FieldInfo f in t.GetFields(DeclaredInstance))
                {
                    if (!IsSerialized(f)) continue;
                    object current = f.GetValue(target);
                    // Only null or destroyed serialized references are filled. Unity leaves an
                    // unassigned reference null, but this stub fills it with a blank object so
                    // that game code can use it.
                    if (current is Object o ? !o.isDestroyed : current != null) continue;
                    object blank = MakeBlank(f.FieldType, f.Name, owner, depth, path);
                    if (blank != null)
                    {
                        try { f.SetValue(target, blank); }
                        catch (Exception) { }
                    }
                }
            }
        }

        /// <summary>A blank asset object: inactive, outside every scene.</summary>
        private static GameObject NewAsset(string name)
        {
            GameObject go = Engine.RectTransformType != null ? new GameObject(name, Engine.RectTransformType) : new GameObject(name);
            go.m_activeSelf = false;
            go.isPlaceholderAsset = true;
            go.sceneHandle = SceneManager.AssetHandle;
            return go;
        }

        private static GameObject NewChild(string name, GameObject owner, Type transformType)
        {
            Type tt = transformType;
            if (tt == null || tt == typeof(Transform))
                tt = Engine.RectTransformType != null && Engine.RectTransformType.IsInstanceOfType(owner.m_transform) ? Engine.RectTransformType : typeof(Transform);
            GameObject child = new GameObject(name, tt);
            child.m_transform.SetParent(owner.m_transform, false);
            return child;
        }

        private static object MakeBlank(Type ft, string name, GameObject owner, int depth, HashSet<Type> path)
        {
            if (ft == typeof(string)) return "";
            if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (ft.IsValueType || ft.IsInterface || IsDelegateType(ft) || ft.ContainsGenericParameters) return null;
            // A field whose name ends in "Prefab" (any case) gets a separate inactive asset
            // outside every scene rather than a child of the owner, so instantiating it does not
            // copy the owner's hierarchy.
            bool prefab = name.EndsWith("Prefab", StringComparison.OrdinalIgnoreCase);
            if (ft == typeof(GameObject))
                return prefab ? NewAsset(name) : owner != null ? NewChild(name, owner, null) : null;
            if (typeof(Transform).IsAssignableFrom(ft))
                return owner != null && !ft.IsAbstract ? NewChild(name, owner, ft).m_transform : null;
            if (typeof(Component).IsAssignableFrom(ft))
            {
                if (owner == null && !prefab || ft.IsAbstract || ft == typeof(Component) || ft == typeof(Behaviour) || ft == typeof(MonoBehaviour)) return null;
                // Beyond MaxPlaceholderDepth, or for a component type already being wired on this
                // path, the field stays null, so types that refer to each other cannot recurse
                // without end.
                if (depth >= MaxPlaceholderDepth || path.Contains(ft)) return null;
                GameObject child = prefab ? NewAsset(name) : NewChild(name, owner, null);
                Component c = child.AddComponent(ft);
                if (c == null) return null;
                path.Add(ft);
                Wire(c, child, depth + 1, path);
                path.Remove(ft);
                return c;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                if (ft.IsAbstract || path.Contains(ft)) return null;
                // A ScriptableObject field takes the asset registered with Resources for that type
                // if there is one, so every field of that type shares the same instance; otherwise
                // a new blank instance is made.
                ScriptableObject so = Resources.RegisteredAsset(ft);
                if (so != null) return so;
                so = ScriptableObject.CreateInstance(ft);
                if (so == null) return null;
                so.name = name;
                path.Add(ft);
                Wire(so, null, depth + 1, path);
                path.Remove(ft);
                return so;
            }
            if (typeof(Object).IsAssignableFrom(ft))
            {
                if (ft == typeof(Object)) return null;
                Object blank = NewInstance(ft) as Object;
                if (blank != null) blank.name = name;
                return blank;
            }
            string ns = ft.Namespace ?? "";
            if (ns == "System" || ns.StartsWith("System.")) return null;
            if (!ft.IsSerializable || depth >= MaxValueDepth || path.Contains(ft)) return null;
            object instance = NewInstance(ft);
            if (instance == null) return null;
            path.Add(ft);
            Wire(instance, owner, depth + 1, path);
            path.Remove(ft);
            return instance;
        }
    }
}
