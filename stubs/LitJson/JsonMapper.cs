// Stand-in for LitJson (JsonMapper): JSON text to JsonData or to the game's types (public fields and settable
// properties matched by name, arrays, lists, dictionaries, enums, and types with an implicit/explicit conversion or a
// one-argument constructor from a string, number or bool, e.g. MetaABTestString), and any object to JSON text
// (public fields then readable properties; enums as numbers; dictionaries as objects; other sequences as arrays;
// a type with no public members as the value of its conversion to a string, number or bool, else as its own
// ToString text if it has one).
// Keys that the type has no member for are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace LitJson
{
    public class JsonMapper
    {
        private const int MaxDepth = 100;

        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> WritableMembers = new Dictionary<Type, Dictionary<string, MemberInfo>>();
        private static readonly Dictionary<Type, List<MemberInfo>> ReadableMembers = new Dictionary<Type, List<MemberInfo>>();
        private static readonly object CacheLock = new object();

        #region Reading

        /// <summary>JSON text as a JsonData tree (null for empty text).</summary>
        public static JsonData ToObject(string json)
        {
            return JsonText.Parse(json);
        }

        /// <summary>JSON text as an instance of T.</summary>
        public static T ToObject<T>(string json)
        {
            JsonData data = JsonText.Parse(json);
            return (T)Map(data, typeof(T));
        }

        private static object Map(JsonData data, Type type)
        {
            if (type == typeof(JsonData))
            {
                return data;
            }
            if (data == null || data.GetJsonType() == JsonType.None)
            {
                // LitJson throws JsonException when a JSON null meets a non-nullable value type.
                // This stub returns that type's default value instead, e.g. 0 for an int field.
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                return Map(data, underlying);
            }
            if (type == typeof(object))
            {
                return Natural(data);
            }
            switch (data.GetJsonType())
            {
                case JsonType.Array:
                    return MapArray(data, type);
                case JsonType.Object:
                    return MapObject(data, type);
                default:
                    return MapScalar(data, type);
            }
        }

        private static object Natural(JsonData data)
        {
            if (data == null)
            {
                return null;
            }
            switch (data.GetJsonType())
            {
                case JsonType.Object:
                {
                    var result = new Dictionary<string, object>();
                    foreach (string key in data.OrderedKeys)
                    {
                        result[key] = Natural(data.Get(key));
                    }
                    return result;
                }
                case JsonType.Array:
                {
                    var result = new List<object>();
                    foreach (JsonData item in data.Items)
                    {
                        result.Add(Natural(item));
                    }
                    return result;
                }
                case JsonType.String:
                    return data.StringValue;
                case JsonType.Int:
                    return data.IntValue;
                case JsonType.Long:
                    return data.LongValue;
                case JsonType.Double:
                    return data.DoubleValue;
                case JsonType.Boolean:
                    return data.BoolValue;
                default:
                    return null;
            }
        }

        private static object MapScalar(JsonData data, Type type)
        {
            JsonType kind = data.GetJsonType();
            object plain = Natural(data);

            if (type == typeof(string))
            {
                return kind == JsonType.String ? data.StringValue : Convert.ToString(plain, CultureInfo.InvariantCulture);
            }
            // This stub goes beyond LitJson in three ways: it reads enum names, numbers from JSON
            // string text, and bools from strings or numbers. LitJson's reader fails on these
            // unless a custom importer or a conversion operator covers them.
            if (type.IsEnum)
            {
                if (kind == JsonType.String)
                {
                    return Enum.Parse(type, data.StringValue, true);
                }
                if (kind == JsonType.Int || kind == JsonType.Long)
                {
                    return Enum.ToObject(type, Convert.ToInt64(plain, CultureInfo.InvariantCulture));
                }
                throw CantAssign(data, type);
            }
            if (type == typeof(bool))
            {
                if (kind == JsonType.Boolean)
                {
                    return data.BoolValue;
                }
                if (kind == JsonType.String)
                {
                    bool b;
                    if (bool.TryParse(data.StringValue, out b))
                    {
                        return b;
                    }
                }
                if (kind == JsonType.Int || kind == JsonType.Long)
                {
                    return Convert.ToInt64(plain, CultureInfo.InvariantCulture) != 0;
                }
                throw CantAssign(data, type);
            }
            if (IsNumber(type))
            {
                try
                {
                    if (kind == JsonType.String)
                    {
                        return Convert.ChangeType(data.StringValue, type, CultureInfo.InvariantCulture);
                    }
                    // LitJson has no importer from a JSON double to an integer type and throws.
                    // This stub accepts a double with no fraction, e.g. 3.0 into an int, and
                    // rejects 3.5.
                    if (kind == JsonType.Double && IsWholeNumber(type) && Math.Floor(data.DoubleValue) != data.DoubleValue)
                    {
                        throw CantAssign(data, type);
                    }
                    if (kind == JsonType.Boolean)
                    {
                        throw CantAssign(data, type);
                    }
                    return Convert.ChangeType(plain, type, CultureInfo.InvariantCulture);
                }
                catch (FormatException e)
                {
                    throw new JsonException("Can't read '" + data + "' as " + type, e);
                }
                catch (OverflowException e)
                {
                    throw new JsonException("The value " + data + " does not fit " + type, e);
                }
            }
            if (type == typeof(char) && kind == JsonType.String && data.StringValue != null && data.StringValue.Length == 1)
            {
                return data.StringValue[0];
            }
            if (type == typeof(DateTime) && kind == JsonType.String)
            {
                return DateTime.Parse(data.StringValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }
            if (type.IsAssignableFrom(plain.GetType()))
            {
                return plain;
            }

            object converted;
            // LitJson looks only for an op_Implicit operator whose parameter is the JSON value's
            // own type. This stub adds op_Explicit, one-argument constructors, and the wider
            // source types listed in SourceTypes.
            if (TryConvertByOperatorOrConstructor(data, type, out converted))
            {
                return converted;
            }
            throw CantAssign(data, type);
        }

        /// <summary>A type of the game built from a plain value: its conversion operator or one-argument constructor.</summary>
        private static bool TryConvertByOperatorOrConstructor(JsonData data, Type type, out object converted)
        {
            foreach (Type source in SourceTypes(data.GetJsonType()))
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                {
                    if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.ReturnType == type)
                    {
                        ParameterInfo[] parameters = method.GetParameters();
                        if (parameters.Length == 1 && parameters[0].ParameterType == source)
                        {
                            converted = Invoke(() => method.Invoke(null, new[] { MapScalar(data, source) }));
                            return true;
                        }
                    }
                }
            }
            foreach (Type source in SourceTypes(data.GetJsonType()))
            {
                ConstructorInfo constructor = type.GetConstructor(new[] { source });
                if (constructor != null)
                {
                    converted = Invoke(() => constructor.Invoke(new[] { MapScalar(data, source) }));
                    return true;
                }
            }
            converted = null;
            return false;
        }

        private static Type[] SourceTypes(JsonType kind)
        {
            switch (kind)
            {
                case JsonType.String:
                    return new[] { typeof(string) };
                case JsonType.Int:
                    return new[] { typeof(int), typeof(long), typeof(float), typeof(double), typeof(decimal), typeof(string) };
                case JsonType.Long:
                    return new[] { typeof(long), typeof(double), typeof(decimal), typeof(string) };
                case JsonType.Double:
                    return new[] { typeof(float), typeof(double), typeof(decimal), typeof(string) };
                case JsonType.Boolean:
                    return new[] { typeof(bool), typeof(string) };
                default:
                    return new Type[0];
            }
        }

        private static object MapArray(JsonData data, Type type)
        {
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                Array array = Array.CreateInstance(elementType, data.Count);
                for (int i = 0; i < data.Count; i++)
                {
                    array.SetValue(Map(data.Items[i], elementType), i);
                }
                return array;
            }

            Type itemType = GenericArgument(type, typeof(IEnumerable<>));
            // LitJson reads a JSON array only into an array or a type that implements IList. This
            // stub also accepts interfaces such as IEnumerable<T> and collections that have only
            // an Add method.
            if (type.IsInterface)
            {
                if (itemType == null)
                {
                    if (type.IsAssignableFrom(typeof(List<object>)))
                    {
                        return Natural(data);
                    }
                    throw CantAssign(data, type);
                }
                Type listType = typeof(List<>).MakeGenericType(itemType);
                if (!type.IsAssignableFrom(listType))
                {
                    throw CantAssign(data, type);
                }
                type = listType;
            }

            object collection = CreateInstance(type, data);
            IList asList = collection as IList;
            MethodInfo add = null;
            if (asList == null)
            {
                add = itemType == null ? null : type.GetMethod("Add", new[] { itemType });
                if (add == null)
                {
                    throw CantAssign(data, type);
                }
            }
            foreach (JsonData item in data.Items)
            {
                object value = Map(item, itemType ?? typeof(object));
                if (asList != null)
                {
                    asList.Add(value);
                }
                else
                {
                    add.Invoke(collection, new[] { value });
                }
            }
            return collection;
        }

        private static object MapObject(JsonData data, Type type)
        {
            Type dictionaryInterface = GenericInterface(type, typeof(IDictionary<,>)) ?? GenericInterface(type, typeof(IReadOnlyDictionary<,>));
            if (dictionaryInterface != null)
            {
                Type[] arguments = dictionaryInterface.GetGenericArguments();
                Type keyType = arguments[0];
                Type valueType = arguments[1];
                Type dictionaryType = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : type;
                if (!type.IsAssignableFrom(dictionaryType))
                {
                    throw CantAssign(data, type);
                }
                var dictionary = (IDictionary)CreateInstance(dictionaryType, data);
                foreach (string key in data.OrderedKeys)
                {
                    dictionary[MapKey(key, keyType)] = Map(data.Get(key), valueType);
                }
                return dictionary;
            }
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var dictionary = (IDictionary)CreateInstance(type.IsInterface ? typeof(Dictionary<string, object>) : type, data);
                foreach (string key in data.OrderedKeys)
                {
                    dictionary[key] = Natural(data.Get(key));
                }
                return dictionary;
            }
            if (type.IsInterface || type.IsAbstract || type.IsPrimitive || type == typeof(string))
            {
                throw CantAssign(data, type);
            }

            object instance = CreateInstance(type, data);
            Dictionary<string, MemberInfo> members = GetWritableMembers(type);
            foreach (string key in data.OrderedKeys)
            {
                MemberInfo member;
                // LitJson matches keys to members case-sensitively and skips a key whose case
                // differs. The lower-case fallback here fills that member anyway.
                if (!members.TryGetValue(key, out member) && !members.TryGetValue(key.ToLowerInvariant(), out member))
                {
                    continue;
                }
                FieldInfo field = member as FieldInfo;
                try
                {
                    if (field != null)
                    {
                        field.SetValue(instance, Map(data.Get(key), field.FieldType));
                    }
                    else
                    {
                        var property = (PropertyInfo)member;
                        property.SetValue(instance, Map(data.Get(key), property.PropertyType), null);
                    }
                }
                catch (JsonException e)
                {
                    throw new JsonException(type.Name + "." + member.Name + ": " + e.Message, e);
                }
                catch (Exception e) when (!(e is JsonException))
                {
                    Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                    throw new JsonException("Can't set " + type.Name + "." + member.Name + ": " + inner.Message, inner);
                }
            }
            return instance;
        }

        private static object MapKey(string key, Type keyType)
        {
            if (keyType == typeof(string) || keyType == typeof(object))
            {
                return key;
            }
            if (keyType.IsEnum)
            {
                return Enum.Parse(keyType, key, true);
            }
            try
            {
                return Convert.ChangeType(key, keyType, CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
                throw new JsonException("Can't use the key '" + key + "' as " + keyType, e);
            }
        }

        private static Dictionary<string, MemberInfo> GetWritableMembers(Type type)
        {
            lock (CacheLock)
            {
                Dictionary<string, MemberInfo> members;
                if (WritableMembers.TryGetValue(type, out members))
                {
                    return members;
                }
                members = new Dictionary<string, MemberInfo>();
                var lowered = new Dictionary<string, MemberInfo>();
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanWrite && property.GetIndexParameters().Length == 0)
                    {
                        members[property.Name] = property;
                        lowered[property.Name.ToLowerInvariant()] = property;
                    }
                }
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!field.IsInitOnly && !field.IsLiteral)
                    {
                        members[field.Name] = field;
                        lowered[field.Name.ToLowerInvariant()] = field;
                    }
                }
                // Lower-case names are the fallback for a key that differs from the member only in case.
                foreach (KeyValuePair<string, MemberInfo> pair in lowered)
                {
                    if (!members.ContainsKey(pair.Key))
                    {
                        members[pair.Key] = pair.Value;
                    }
                }
                WritableMembers[type] = members;
                return members;
            }
        }

        private static object CreateInstance(Type type, JsonData data)
        {
            try
            {
                // Passing true lets this stub use a non-public parameterless constructor. LitJson
                // calls Activator.CreateInstance(type) without it, which needs a public
                // constructor.
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException e)
            {
                throw new JsonException("The type " + type + " has no parameterless constructor to read " + Describe(data) + " into", e);
            }
            catch (TargetInvocationException e)
            {
                throw new JsonException("The constructor of " + type + " failed: " + e.InnerException.Message, e.InnerException);
            }
        }

        #endregion

        #region Writing

        /// <summary>Any object as JSON text.</summary>
        public static string ToJson(object obj)
        {
            return JsonText.Write(writer => WriteValue(writer, obj, 0));
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, int depth)
        {
            if (depth > MaxDepth)
            {
                throw new JsonException("Max allowed object depth reached while trying to export from type " + value.GetType());
            }
            if (value == null || value is Delegate)
            {
                writer.WriteNullValue();
                return;
            }
            JsonData data = value as JsonData;
            if (data != null)
            {
                JsonText.WriteData(writer, data);
                return;
            }
            if (value is string || value is char)
            {
                writer.WriteStringValue(value.ToString());
                return;
            }
            if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
                return;
            }
            if (value is Enum)
            {
                Type underlying = Enum.GetUnderlyingType(value.GetType());
                if (underlying == typeof(ulong))
                {
                    writer.WriteNumberValue(Convert.ToUInt64(value, CultureInfo.InvariantCulture));
                }
                else
                {
                    writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                return;
            }
            if (value is double)
            {
                JsonText.WriteDouble(writer, (double)value);
                return;
            }
            if (value is float)
            {
                JsonText.WriteFloat(writer, (float)value);
                return;
            }
            if (value is decimal)
            {
                writer.WriteNumberValue((decimal)value);
                return;
            }
            if (value is ulong)
            {
                writer.WriteNumberValue((ulong)value);
                return;
            }
            if (value is int || value is long || value is short || value is ushort || value is byte || value is sbyte || value is uint)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            if (value is DateTime)
            {
                // LitJson writes a DateTime with the invariant culture's general format. This stub
                // writes the round-trip "o" format instead.
                writer.WriteStringValue(((DateTime)value).ToString("o", CultureInfo.InvariantCulture));
                return;
            }
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in dictionary)
                {
                    writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    WriteValue(writer, entry.Value, depth + 1);
                }
                writer.WriteEndObject();
                return;
            }
            IEnumerable sequence = value as IEnumerable;
            if (sequence != null)
            {
                writer.WriteStartArray();
                foreach (object item in sequence)
                {
                    WriteValue(writer, item, depth + 1);
                }
                writer.WriteEndArray();
                return;
            }

            Type type = value.GetType();
            List<MemberInfo> members = GetReadableMembers(type);
            MethodInfo toPlain;
            // LitJson writes an object with no public fields or readable properties as an empty
            // object. This stub writes its plain conversion value or its ToString text instead.
            if (members.Count == 0 && (toPlain = PlainConversion(type)) != null)
            {
                // A type that shows nothing but converts to a plain value (e.g. a wrapped string) is written as that value.
                WriteValue(writer, Invoke(() => toPlain.Invoke(null, new[] { value })), depth + 1);
                return;
            }
            if (members.Count == 0 && OwnsToString(type))
            {
                // Nor would its state show as an empty object: a type that only shows its ToString is written as that text.
                writer.WriteStringValue(value.ToString());
                return;
            }
            writer.WriteStartObject();
            foreach (MemberInfo member in members)
            {
                object memberValue;
                try
                {
                    FieldInfo field = member as FieldInfo;
                    memberValue = field != null ? field.GetValue(value) : ((PropertyInfo)member).GetValue(value, null);
                }
                catch (TargetInvocationException e)
                {
                    throw new JsonException("Can't read " + type.Name + "." + member.Name + ": " + e.InnerException.Message, e.InnerException);
                }
                writer.WritePropertyName(member.Name);
                WriteValue(writer, memberValue, depth + 1);
            }
            writer.WriteEndObject();
        }

        private static MethodInfo PlainConversion(Type type)
        {
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && method.GetParameters().Length == 1 &&
                    method.GetParameters()[0].ParameterType == type &&
                    (method.ReturnType == typeof(string) || method.ReturnType == typeof(bool) || IsNumber(method.ReturnType)))
                {
                    return method;
                }
            }
            return null;
        }

        private static bool OwnsToString(Type type)
        {
            MethodInfo toString = type.GetMethod("ToString", Type.EmptyTypes);
            return toString != null && toString.DeclaringType != typeof(object) && toString.DeclaringType != typeof(ValueType);
        }

        private static List<MemberInfo> GetReadableMembers(Type type)
        {
            lock (CacheLock)
            {
                List<MemberInfo> members;
                if (ReadableMembers.TryGetValue(type, out members))
                {
                    return members;
                }
                members = new List<MemberInfo>();
                // This stub lists fields before properties. LitJson writes properties first and
                // then fields, so key order in the output text differs.
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    members.Add(field);
                }
                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.CanRead && property.GetGetMethod() != null && property.GetIndexParameters().Length == 0)
                    {
                        members.Add(property);
                    }
                }
                ReadableMembers[type] = members;
                return members;
            }
        }

        #endregion

        #region Helpers

        private static bool IsNumber(Type type)
        {
            return type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(float) || type == typeof(decimal) ||
                   type == typeof(short) || type == typeof(ushort) || type == typeof(byte) || type == typeof(sbyte) || type == typeof(uint) ||
                   type == typeof(ulong);
        }

        private static bool IsWholeNumber(Type type)
        {
            return IsNumber(type) && type != typeof(double) && type != typeof(float) && type != typeof(decimal);
        }

        private static Type GenericInterface(Type type, Type definition)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
            {
                return type;
            }
            foreach (Type candidate in type.GetInterfaces())
            {
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == definition)
                {
                    return candidate;
                }
            }
            return null;
        }

        private static Type GenericArgument(Type type, Type definition)
        {
            Type found = GenericInterface(type, definition);
            return found == null ? null : found.GetGenericArguments()[0];
        }

        private static object Invoke(Func<object> call)
        {
            try
            {
                return call();
            }
            catch (TargetInvocationException e)
            {
                throw new JsonException(e.InnerException.Message, e.InnerException);
            }
        }

        private static string Describe(JsonData data)
        {
            return data == null ? "null" : "a JSON " + data.GetJsonType().ToString().ToLowerInvariant();
        }

        private static JsonException CantAssign(JsonData data, Type type)
        {
            return new JsonException("Can't assign " + Describe(data) + " (" + data + ") to a value of type " + type);
        }

        #endregion
    }
}
