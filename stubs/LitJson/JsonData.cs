// Stand-in for LitJson (JsonData): a JSON value (object with ordered keys, array, string, int, long, double,
// boolean) as the game reads and builds it: indexers by key and position, conversions to and from the plain types,
// Is*/GetJsonType/SetJsonType, Count/Add/Keys/ContainsKey/Clear, IDictionary and IList views, foreach, ToJson and
// value equality. A JSON null inside an object or array is a null reference, as the callers test it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
    public class JsonData : IDictionary, IList, IEquatable<JsonData>
    {
        private JsonType type;
        private string stringValue;
        private int intValue;
        private long longValue;
        private double doubleValue;
        private bool boolValue;
        private List<JsonData> list;
        private List<string> keys;
        private Dictionary<string, JsonData> dict;

        #region Constructors

        public JsonData()
        {
        }

        public JsonData(bool value)
        {
            type = JsonType.Boolean;
            boolValue = value;
        }

        public JsonData(int value)
        {
            type = JsonType.Int;
            intValue = value;
        }

        public JsonData(long value)
        {
            type = JsonType.Long;
            longValue = value;
        }

        public JsonData(double value)
        {
            type = JsonType.Double;
            doubleValue = value;
        }

        public JsonData(string value)
        {
            type = JsonType.String;
            stringValue = value;
        }

        /// <summary>Wraps a plain value (bool, number, string, enum) or takes over another JsonData's value.</summary>
        public JsonData(object value)
        {
            // Wrap lets this constructor take a JsonData, whose list and dictionary CopyFrom then
            // shares, as well as enums and other numeric types. LitJson's constructor throws
            // ArgumentException for a JsonData argument, for null and for any type outside its few
            // plain ones. This stub throws ArgumentNullException for null.
            JsonData source = Wrap(value);
            if (source == null)
            {
                throw new ArgumentNullException("value");
            }
            CopyFrom(source);
        }

        #endregion

        #region Kind

        /// <summary>
        /// This stub has only IsObject, IsArray and IsInt. LitJson also has IsBoolean, IsDouble,
        /// IsLong and IsString.
        /// </summary>
        public bool IsObject { get { return type == JsonType.Object; } }
        public bool IsArray { get { return type == JsonType.Array; } }
        public bool IsInt { get { return type == JsonType.Int; } }

        public JsonType GetJsonType()
        {
            return type;
        }

        /// <summary>Turns this value into an empty value of the given kind (no-op if it already is of that kind).</summary>
        public void SetJsonType(JsonType newType)
        {
            if (type == newType)
            {
                return;
            }
            ResetValues();
            type = newType;
            if (newType == JsonType.Object)
            {
                keys = new List<string>();
                dict = new Dictionary<string, JsonData>();
            }
            else if (newType == JsonType.Array)
            {
                list = new List<JsonData>();
            }
        }

        #endregion

        #region Collection members

        public int Count
        {
            get
            {
                switch (type)
                {
                    case JsonType.Object:
                        return keys.Count;
                    case JsonType.Array:
                        return list.Count;
                    // A None value counts 0 here. LitJson's Count throws InvalidOperationException
                    // for a None value, just as it does for any value that is not an object or an
                    // array.
                    case JsonType.None:
                        return 0;
                    default:
                        throw new InvalidOperationException("Instance of JsonData is not a collection (it holds " + type + ")");
                }
            }
        }

        /// <summary>The object's keys, in the order they were added (a None value becomes an empty object).</summary>
        public ICollection<string> Keys
        {
            get
            {
                EnsureObject();
                return new List<string>(keys);
            }
        }

        public bool ContainsKey(string key)
        {
            // Here a value that is not an object simply gives false. LitJson's ContainsKey first
            // turns a None value into an object, and it throws for any other kind that is not an
            // object.
            return type == JsonType.Object && key != null && dict.ContainsKey(key);
        }

        /// <summary>Appends a value to the array (a None value becomes an array); returns its position.</summary>
        public int Add(object value)
        {
            EnsureArray();
            list.Add(Wrap(value));
            return list.Count - 1;
        }

        /// <summary>Empties an object or array; other values are left as they are.</summary>
        public void Clear()
        {
            if (type == JsonType.Object)
            {
                keys.Clear();
                dict.Clear();
            }
            else if (type == JsonType.Array)
            {
                list.Clear();
            }
        }

        public JsonData this[string key]
        {
            get
            {
                EnsureObject();
                if (key == null)
                {
                    throw new ArgumentNullException("key");
                }
                JsonData value;
                if (!dict.TryGetValue(key, out value))
                {
                    throw new KeyNotFoundException("The JSON object has no key '" + key + "'");
                }
                return value;
            }
            set
            {
                EnsureObject();
                SetKey(key, value);
            }
        }

        public JsonData this[int index]
        {
            get
            {
                if (type == JsonType.Object)
                {
                    return dict[keys[index]];
                }
                EnsureArray();
                return list[index];
            }
            set
            {
                if (type == JsonType.Object)
                {
                    dict[keys[index]] = value;
                    return;
                }
                EnsureArray();
                list[index] = value;
            }
        }

        #endregion

        #region Conversions

        public static implicit operator JsonData(bool value)
        {
            return new JsonData(value);
        }

        public static implicit operator JsonData(int value)
        {
            return new JsonData(value);
        }

        public static implicit operator JsonData(long value)
        {
            return new JsonData(value);
        }

        public static implicit operator JsonData(double value)
        {
            return new JsonData(value);
        }

        public static implicit operator JsonData(string value)
        {
            return new JsonData(value);
        }

        public static explicit operator bool(JsonData data)
        {
            if (data == null || data.type != JsonType.Boolean)
            {
                throw NotHolding(data, "a boolean");
            }
            return data.boolValue;
        }

        public static explicit operator int(JsonData data)
        {
            if (data != null)
            {
                if (data.type == JsonType.Int)
                {
                    return data.intValue;
                }
                if (data.type == JsonType.Long && data.longValue >= int.MinValue && data.longValue <= int.MaxValue)
                {
                    return (int)data.longValue;
                }
            }
            throw NotHolding(data, "an int");
        }

        public static explicit operator long(JsonData data)
        {
            if (data != null)
            {
                if (data.type == JsonType.Long)
                {
                    return data.longValue;
                }
                if (data.type == JsonType.Int)
                {
                    return data.intValue;
                }
            }
            throw NotHolding(data, "a long");
        }

        public static explicit operator double(JsonData data)
        {
            if (data != null)
            {
                // This stub widens Int and Long values to double. LitJson's explicit double
                // conversion accepts only a Double value and throws InvalidCastException for the
                // others.
                switch (data.type)
                {
                    case JsonType.Double:
                        return data.doubleValue;
                    case JsonType.Int:
                        return data.intValue;
                    case JsonType.Long:
                        return data.longValue;
                }
            }
            throw NotHolding(data, "a double");
        }

        public static explicit operator float(JsonData data)
        {
            return (float)(double)data;
        }

        public static explicit operator string(JsonData data)
        {
            // A null reference gives null here. LitJson reads the type of the argument first, so a
            // null JsonData fails there with NullReferenceException.
            if (data == null)
            {
                return null;
            }
            if (data.type != JsonType.String)
            {
                throw NotHolding(data, "a string");
            }
            return data.stringValue;
        }

        #endregion

        #region Text

        public string ToJson()
        {
            return JsonText.Write(this);
        }

        /// <summary>A string gives its text, a number or boolean its value, an object or array its JSON.</summary>
        public override string ToString()
        {
            // LitJson gives fixed placeholder text for an object, an array or a None value, and
            // formats numbers with the current culture. This stub writes objects and arrays as
            // JSON, a None value as an empty string, and numbers with the invariant culture.
            switch (type)
            {
                case JsonType.String:
                    return stringValue;
                case JsonType.Int:
                    return intValue.ToString(CultureInfo.InvariantCulture);
                case JsonType.Long:
                    return longValue.ToString(CultureInfo.InvariantCulture);
                case JsonType.Double:
                    return doubleValue.ToString("R", CultureInfo.InvariantCulture);
                case JsonType.Boolean:
                    return boolValue.ToString();
                case JsonType.Object:
                case JsonType.Array:
                    return ToJson();
                default:
                    return string.Empty;
            }
        }

        #endregion

        #region Equality

        public bool Equals(JsonData other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other == null || other.type != type)
            {
                return false;
            }
            switch (type)
            {
                case JsonType.None:
                    return true;
                case JsonType.String:
                    return string.Equals(stringValue, other.stringValue, StringComparison.Ordinal);
                case JsonType.Int:
                    return intValue == other.intValue;
                case JsonType.Long:
                    return longValue == other.longValue;
                case JsonType.Double:
                    return doubleValue.Equals(other.doubleValue);
                case JsonType.Boolean:
                    return boolValue == other.boolValue;
                // LitJson compares the inner list or dictionary of two arrays or objects by
                // reference. This stub compares them item by item, so two separately built trees
                // with equal content count as equal here but not there.
                case JsonType.Array:
                    if (list.Count != other.list.Count)
                    {
                        return false;
                    }
                    for (int i = 0; i < list.Count; i++)
                    {
                        if (!ItemEquals(list[i], other.list[i]))
                        {
                            return false;
                        }
                    }
                    return true;
                case JsonType.Object:
                    if (keys.Count != other.keys.Count)
                    {
                        return false;
                    }
                    foreach (string key in keys)
                    {
                        JsonData otherValue;
                        if (!other.dict.TryGetValue(key, out otherValue) || !ItemEquals(dict[key], otherValue))
                        {
                            return false;
                        }
                    }
                    return true;
            }
            return false;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as JsonData);
        }

        public override int GetHashCode()
        {
            switch (type)
            {
                case JsonType.String:
                    return stringValue == null ? 0 : stringValue.GetHashCode();
                case JsonType.Int:
                    return intValue;
                case JsonType.Long:
                    return longValue.GetHashCode();
                case JsonType.Double:
                    return doubleValue.GetHashCode();
                case JsonType.Boolean:
                    return boolValue ? 1 : 0;
                case JsonType.Array:
                    return 17 * 31 + list.Count;
                case JsonType.Object:
                    return 19 * 31 + keys.Count;
                default:
                    return 0;
            }
        }

        private static bool ItemEquals(JsonData a, JsonData b)
        {
            return a == null ? b == null : a.Equals(b);
        }

        #endregion

        #region Enumeration

        /// <summary>An array gives its items, an object KeyValuePair&lt;string, JsonData&gt; entries in key order.</summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            switch (type)
            {
                case JsonType.Array:
                    return list.GetEnumerator();
                case JsonType.Object:
                    return Pairs().GetEnumerator();
                // A None value enumerates as empty here. LitJson throws InvalidOperationException
                // for it.
                case JsonType.None:
                    return new List<JsonData>().GetEnumerator();
                default:
                    throw new InvalidOperationException("Instance of JsonData is not a collection (it holds " + type + ")");
            }
        }

        private List<KeyValuePair<string, JsonData>> Pairs()
        {
            var pairs = new List<KeyValuePair<string, JsonData>>(keys.Count);
            foreach (string key in keys)
            {
                pairs.Add(new KeyValuePair<string, JsonData>(key, dict[key]));
            }
            return pairs;
        }

        private sealed class EntryEnumerator : IDictionaryEnumerator
        {
            private readonly List<KeyValuePair<string, JsonData>> pairs;
            private int index = -1;

            public EntryEnumerator(List<KeyValuePair<string, JsonData>> pairs)
            {
                this.pairs = pairs;
            }

            public DictionaryEntry Entry { get { return new DictionaryEntry(pairs[index].Key, pairs[index].Value); } }
            public object Key { get { return pairs[index].Key; } }
            public object Value { get { return pairs[index].Value; } }
            public object Current { get { return Entry; } }

            public bool MoveNext()
            {
                return ++index < pairs.Count;
            }

            public void Reset()
            {
                index = -1;
            }
        }

        #endregion

        #region IDictionary

        IDictionaryEnumerator IDictionary.GetEnumerator()
        {
            EnsureObject();
            return new EntryEnumerator(Pairs());
        }

        object IDictionary.this[object key]
        {
            get
            {
                EnsureObject();
                JsonData value;
                return dict.TryGetValue(KeyOf(key), out value) ? value : null;
            }
            set
            {
                EnsureObject();
                SetKey(KeyOf(key), Wrap(value));
            }
        }

        ICollection IDictionary.Keys
        {
            get
            {
                EnsureObject();
                return new List<string>(keys);
            }
        }

        ICollection IDictionary.Values
        {
            get
            {
                EnsureObject();
                var values = new List<JsonData>(keys.Count);
                foreach (string key in keys)
                {
                    values.Add(dict[key]);
                }
                return values;
            }
        }

        bool IDictionary.IsFixedSize { get { return false; } }
        bool IDictionary.IsReadOnly { get { return false; } }

        void IDictionary.Add(object key, object value)
        {
            EnsureObject();
            string k = KeyOf(key);
            if (dict.ContainsKey(k))
            {
                throw new ArgumentException("The JSON object already has the key '" + k + "'");
            }
            SetKey(k, Wrap(value));
        }

        bool IDictionary.Contains(object key)
        {
            return type == JsonType.Object && key != null && dict.ContainsKey(KeyOf(key));
        }

        void IDictionary.Remove(object key)
        {
            EnsureObject();
            string k = KeyOf(key);
            if (dict.Remove(k))
            {
                keys.Remove(k);
            }
        }

        #endregion

        #region IList

        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = Wrap(value); }
        }

        bool IList.IsFixedSize { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }

        bool IList.Contains(object value)
        {
            EnsureArray();
            return list.Contains(Wrap(value));
        }

        int IList.IndexOf(object value)
        {
            EnsureArray();
            return list.IndexOf(Wrap(value));
        }

        void IList.Insert(int index, object value)
        {
            EnsureArray();
            list.Insert(index, Wrap(value));
        }

        void IList.Remove(object value)
        {
            EnsureArray();
            list.Remove(Wrap(value));
        }

        void IList.RemoveAt(int index)
        {
            EnsureArray();
            list.RemoveAt(index);
        }

        #endregion

        #region ICollection

        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }

        void ICollection.CopyTo(Array array, int index)
        {
            // A value that is neither an object nor an array copies nothing here. LitJson throws
            // InvalidOperationException for it.
            if (type == JsonType.Object)
            {
                foreach (string key in keys)
                {
                    array.SetValue(new DictionaryEntry(key, dict[key]), index++);
                }
            }
            else if (type == JsonType.Array)
            {
                foreach (JsonData item in list)
                {
                    array.SetValue(item, index++);
                }
            }
        }

        #endregion

        #region Internals

        internal IList<JsonData> Items { get { return list; } }
        internal IList<string> OrderedKeys { get { return keys; } }
        internal string StringValue { get { return stringValue; } }
        internal int IntValue { get { return intValue; } }
        internal long LongValue { get { return longValue; } }
        internal double DoubleValue { get { return doubleValue; } }
        internal bool BoolValue { get { return boolValue; } }

        internal JsonData Get(string key)
        {
            return dict[key];
        }

        internal void SetKey(string key, JsonData value)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (!dict.ContainsKey(key))
            {
                keys.Add(key);
            }
            dict[key] = value;
        }

        internal void AddItem(JsonData value)
        {
            list.Add(value);
        }

        /// <summary>A JsonData for a plain value: null stays null, a JsonData is itself.</summary>
        internal static JsonData Wrap(object value)
        {
            if (value == null)
            {
                return null;
            }
            JsonData data = value as JsonData;
            if (data != null)
            {
                return data;
            }
            // LitJson's counterpart hands anything other than null or a JsonData to the JsonData
            // constructor, which rejects the types that follow here. This stub also wraps floats,
            // decimals, chars, enums and the smaller and unsigned integer types.
            if (value is string)
            {
                return new JsonData((string)value);
            }
            if (value is bool)
            {
                return new JsonData((bool)value);
            }
            if (value is int)
            {
                return new JsonData((int)value);
            }
            if (value is long)
            {
                return new JsonData((long)value);
            }
            if (value is double)
            {
                return new JsonData((double)value);
            }
            if (value is float)
            {
                return new JsonData(double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            }
            if (value is decimal)
            {
                return new JsonData((double)(decimal)value);
            }
            if (value is char)
            {
                return new JsonData(value.ToString());
            }
            if (value is Enum || value is short || value is ushort || value is byte || value is sbyte || value is uint)
            {
                long number = Convert.ToInt64(value, CultureInfo.InvariantCulture);
                return (number >= int.MinValue && number <= int.MaxValue) ? new JsonData((int)number) : new JsonData(number);
            }
            if (value is ulong)
            {
                return new JsonData((long)(ulong)value);
            }
            throw new ArgumentException("Unable to wrap a value of type " + value.GetType() + " with JsonData");
        }

        private void CopyFrom(JsonData source)
        {
            type = source.type;
            stringValue = source.stringValue;
            intValue = source.intValue;
            longValue = source.longValue;
            doubleValue = source.doubleValue;
            boolValue = source.boolValue;
            list = source.list;
            keys = source.keys;
            dict = source.dict;
        }

        private void ResetValues()
        {
            stringValue = null;
            intValue = 0;
            longValue = 0;
            doubleValue = 0;
            boolValue = false;
            list = null;
            keys = null;
            dict = null;
        }

        private void EnsureObject()
        {
            if (type == JsonType.None)
            {
                SetJsonType(JsonType.Object);
            }
            else if (type != JsonType.Object)
            {
                throw new InvalidOperationException("Instance of JsonData is not a dictionary (it holds " + type + ")");
            }
        }

        private void EnsureArray()
        {
            if (type == JsonType.None)
            {
                SetJsonType(JsonType.Array);
            }
            else if (type != JsonType.Array)
            {
                throw new InvalidOperationException("Instance of JsonData is not a list (it holds " + type + ")");
            }
        }

        private static string KeyOf(object key)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            string k = key as string;
            if (k == null)
            {
                throw new ArgumentException("The key has to be a string", "key");
            }
            return k;
        }

        private static InvalidCastException NotHolding(JsonData data, string what)
        {
            return new InvalidCastException("Instance of JsonData doesn't hold " + what + " (it holds " + (data == null ? "null" : data.type.ToString()) + ")");
        }

        #endregion
    }
}
