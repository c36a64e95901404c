// Stand-in for UnityEngine.JsonUtility: JSON to and from objects as the engine's serializer does it: public fields
// and [SerializeField] fields (not static, readonly or [NonSerialized]; no properties, no dictionaries), nested
// [Serializable] classes and structs, arrays and List<T>, enums as numbers, UnityEngine.Object references as
// {"instanceID":n} (read back as null); ISerializationCallbackReceiver is told. Written over System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int MaxDepth = 10;

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            Type t = obj.GetType();
            if (t.IsPrimitive || t.IsEnum || obj is string || t.IsArray || obj is IList) return "{}";
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    WriteObject(writer, obj, t, 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object target = NewInstance(type);
            // Malformed JSON surfaces here as the JsonException of System.Text.Json, where Unity
            // throws ArgumentException.
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                target = ReadObject(doc.RootElement, target, type, 0);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            // A null target makes this return without doing anything, where Unity throws
            // ArgumentNullException.
            if (string.IsNullOrEmpty(json) || objectToOverwrite == null) return;
            if (objectToOverwrite.GetType().IsValueType) throw new ArgumentException("Cannot overwrite a value type: box it in a class");
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
                ReadObject(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType(), 0);
        }

        // ---- fields ----

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(ValueType);
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType) chain.Insert(0, t);
            foreach (Type t in chain)
                foreach (FieldInfo f in t.GetFields(DeclaredInstance))
                {
                    if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) continue;
                    // Private fields of structs from the stub assembly are written and read under
                    // their own names. A Rect therefore comes out as m_XMin, m_YMin, m_Width and
                    // m_Height, where Unity's JSON uses x, y, width and height.
                    bool engineStruct = t.IsValueType && t.Assembly == Engine.StubAssembly;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false) && !engineStruct) continue;
                    if (!IsSupported(f.FieldType)) continue;
                    yield return f;
                }
        }

        private static bool IsSupported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsPointer) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElementSupported(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsElementSupported(t.GetGenericArguments()[0]);
            if (t.IsGenericType && !t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            if (t.IsValueType) return t.Assembly == Engine.StubAssembly || t.IsSerializable;
            return t.IsSerializable && !t.IsAbstract && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        private static bool IsElementSupported(Type t)
        {
            if (t.IsArray) return false;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return false;
            return IsSupported(t);
        }

        private static object NewInstance(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        // ---- writing ----

        private static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            w.WriteStartObject();
            if (depth < MaxDepth)
                foreach (FieldInfo f in Fields(type))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
                }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
            if (type == typeof(float)) { WriteFloat(w, (float)value); return; }
            if (type == typeof(double)) { WriteDouble(w, (double)value); return; }
            if (type == typeof(char)) { w.WriteNumberValue((char)value); return; }
            if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
            if (type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value is Object o && o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                w.WriteStartArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value) WriteValue(w, item, element, depth + 1);
                w.WriteEndArray();
                return;
            }
            if (value == null)
            {
                if (depth >= MaxDepth) { w.WriteStartObject(); w.WriteEndObject(); return; }
                value = NewInstance(type);
            }
            WriteObject(w, value, type, depth);
        }

        private static void WriteFloat(Utf8JsonWriter w, float f)
        {
            if (float.IsNaN(f) || float.IsInfinity(f)) w.WriteNumberValue(0);
            else w.WriteNumberValue(f);
        }

        private static void WriteDouble(Utf8JsonWriter w, double d)
        {
            if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteNumberValue(0);
            else w.WriteNumberValue(d);
        }

        // ---- reading ----

        private static object ReadObject(JsonElement e, object target, Type type, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object || depth > MaxDepth) return target;
            foreach (FieldInfo f in Fields(type))
            {
                if (!e.TryGetProperty(f.Name, out JsonElement v)) continue;
                if (TryRead(v, f.FieldType, f.GetValue(target), depth + 1, out object value)) f.SetValue(target, value);
            }
            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return target;
        }

        private static bool TryRead(JsonElement e, Type type, object current, int depth, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string))
                {
                    if (e.ValueKind == JsonValueKind.String) { value = e.GetString(); return true; }
                    if (e.ValueKind == JsonValueKind.Null) { value = ""; return true; }
                    return false;
                }
                if (type == typeof(bool))
                {
                    if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) { value = e.GetBoolean(); return true; }
                    if (e.ValueKind == JsonValueKind.Number) { value = e.GetDouble() != 0; return true; }
                    return false;
                }
                if (type.IsEnum)
                {
                    if (e.ValueKind == JsonValueKind.Number) { value = Enum.ToObject(type, e.TryGetInt64(out long l) ? l : (long)e.GetDouble()); return true; }
                    if (e.ValueKind == JsonValueKind.String && Enum.TryParse(type, e.GetString(), out object parsed)) { value = parsed; return true; }
                    return false;
                }
                if (type.IsPrimitive)
                {
                    if (e.ValueKind != JsonValueKind.Number) return false;
                    if (type == typeof(float)) value = e.GetSingle();
                    else if (type == typeof(double)) value = e.GetDouble();
                    else if (type == typeof(ulong)) value = e.TryGetUInt64(out ulong u) ? u : (ulong)e.GetDouble();
                    else value = Convert.ChangeType(e.TryGetInt64(out long l) ? l : (long)e.GetDouble(), type);
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(type)) { value = null; return e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Object; }
                if (type.IsArray || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    if (e.ValueKind != JsonValueKind.Array) return false;
                    Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    List<object> items = new List<object>();
                    foreach (JsonElement item in e.EnumerateArray())
                        items.Add(TryRead(item, element, null, depth + 1, out object v) ? v : (element.IsValueType ? Activator.CreateInstance(element) : null));
                    if (type.IsArray)
                    {
                        Array array = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                        value = array;
                    }
                    else
                    {
                        IList list = (IList)Activator.CreateInstance(type);
                        foreach (object item in items) list.Add(item);
                        value = list;
                    }
                    return true;
                }
                if (e.ValueKind != JsonValueKind.Object) return false;
                object target = current ?? NewInstance(type);
                value = ReadObject(e, target, type, depth);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
