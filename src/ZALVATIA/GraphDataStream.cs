/*
 * Packs a graph node's property values into one int per value plus a shared byte array, and
 * unpacks them again. Ints, float bits, bools as 1 or 0, and UnityEngine.Object references as
 * indexes into objectReferences live in the int itself. Strings, enum names, ease events and
 * vector-like structs are written to a byte builder, and the int holds their byte offset. Writing
 * needs Initialise, then the public AddValueToDataStream for each property, then Finalise, which
 * freezes the builder into dataStream. Reading goes through ConvertToValueObject, which
 * StreamAccessor calls with its stored type and int; a byte run already present in the builder is
 * reused rather than appended.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace ZALVATIA
{
    [Serializable]
    public class GraphDataStream
    {
        /// <summary>
        /// Pairs a property key with the value's type and the packed int that ConvertToValueObject
        /// decodes. The type is stored as its full name so it can be serialized.
        /// </summary>
        [Serializable]
        public class StreamAccessor
        {
            [SerializeField]
            string valueType;
            [SerializeField]
            string key;
            [SerializeField]
            int value;

            StreamAccessor() { }
            public StreamAccessor(string key, Type valueType, int value)
            {
                this.key = key;
                this.valueType = valueType.FullName;
                this.value = value;
            }

            public string Key
            {
                get { return key; }
            }

            public Type ValueType
            {
                // Resolves the stored full name through the ToType extension each time it is read;
                // a name that cannot be resolved gives null.
                get { return valueType == null ? null : valueType.ToType(); }
            }

            /// <summary>
            /// Returns null when there is no stream object. Otherwise the same int can be a raw
            /// value, a byte offset or an object index, depending on ValueType.
            /// </summary>
            public object GetValue(GraphDataStream dataStream)
            {
                if (dataStream == null)
                    return null;

                return dataStream.ConvertToValueObject(ValueType, value);
            }
        }

        [Serializable]
        public class ObjectReference
        {
            public GameObject gameObject;
        }

        /// <summary>
        /// Filled by Finalise; byte offsets held in packed ints point into this array.
        /// </summary>
        [SerializeField]
        public byte[] dataStream;           // holds information about all of the node's properties

        /// <summary>
        /// Each distinct object is stored once, and UnityEngine.Object values pack as their index
        /// here.
        /// </summary>
        [SerializeField]
        public UnityEngine.Object[] objectReferences;    // in-editor references to game objects - allows definition in the graph node editor

        /// <summary>
        /// Non-null only between Initialise and Finalise; the byte-writing overloads append to it
        /// and search it for reuse.
        /// </summary>
        List<byte> dataStreamBuilder;

        public GraphDataStream()
        { 
        }

        public byte[] DataStream
        {
            get { return dataStream; }
        }

        /// <summary>
        /// Returns -1 for null, which the reader turns back into no object. Otherwise it reuses the
        /// slot of an object with the same instance ID, or adds the object. objectReferences must
        /// be non-null, which Initialise ensures.
        /// </summary>
        int GetObjectReferenceIndex(UnityEngine.Object propertyObject)
        {
            if (propertyObject == null)
                return -1;

            int index = Array.FindIndex(objectReferences, x => x.GetInstanceID() == propertyObject.GetInstanceID());  // look for existing reference first
            if (index < 0)
            {       // none found, add a new one
                // The length is taken before adding, which is the slot an appended entry occupies:
                // with three references already stored, a new object gets index 3.
                index = objectReferences.Length;
                ArrayHelper.Add(ref objectReferences, propertyObject, 1);
            }
            return index;
        }

        /// <summary>
        /// Decodes a packed int back into a value of valueType. Types whose value lives in the int
        /// are decoded even when dataStream is null. Any other type needs a stream; without one, a
        /// value type yields its default instance and a reference type yields null.
        /// </summary>
        public object ConvertToValueObject(Type valueType, int propertyValue)
        {
            if (dataStream != null || valueType == typeof(float) || valueType == typeof(int) || valueType == typeof(bool) || typeof(UnityEngine.Object).IsAssignableFrom(valueType) || valueType.IsArray)
            {
                if (valueType == typeof(float))
                {
                    // Reinterprets the int's bits as a float, undoing the writer's packing:
                    // 1065353216 (0x3F800000) reads back as 1.0f.
                    byte[] floatBytes = BitConverter.GetBytes(propertyValue);
                    return BitConverter.ToSingle(floatBytes, 0);
                }
                if (valueType == typeof(int))
                {
                    return propertyValue;
                }
                if (valueType == typeof(bool))
                {
                    // Any non-zero int reads as true, though the writer only stores 1 or 0.
                    return propertyValue != 0 ? true : false;
                }
                if (valueType == typeof(string))
                {
                    // A string is a 2-byte length in the platform's byte order, followed by that
                    // many UTF-8 bytes at the offset. A zero length gives an empty string without
                    // reading any further.
                    int length = BitConverter.ToInt16(dataStream, propertyValue);
                    return length > 0 ? System.Text.Encoding.UTF8.GetString(dataStream, propertyValue + 2, length) : string.Empty;
                }
                if (valueType == typeof(Vector2))
                {
                    // Components are consecutive 4-byte floats from the offset, so a Vector2 spans
                    // 8 bytes, a Vector3 12 and the four-component types 16.
                    float x = BitConverter.ToSingle(dataStream, propertyValue);
                    float y = BitConverter.ToSingle(dataStream, propertyValue + 4);

                    return new Vector2(x, y);
                }
                if (valueType == typeof(Vector3))
                {
                    float x = BitConverter.ToSingle(dataStream, propertyValue);
                    float y = BitConverter.ToSingle(dataStream, propertyValue + 4);
                    float z = BitConverter.ToSingle(dataStream, propertyValue + 8);

                    return new Vector3(x, y, z);
                }
                if (valueType == typeof(Vector4))
                {
                    float x = BitConverter.ToSingle(dataStream, propertyValue);
                    float y = BitConverter.ToSingle(dataStream, propertyValue + 4);
                    float z = BitConverter.ToSingle(dataStream, propertyValue + 8);
                    float w = BitConverter.ToSingle(dataStream, propertyValue + 12);

                    return new Vector4(x, y, z, w);
                }
                if (valueType == typeof(Quaternion))
                {
                    float x = BitConverter.ToSingle(dataStream, propertyValue);
                    float y = BitConverter.ToSingle(dataStream, propertyValue + 4);
                    float z = BitConverter.ToSingle(dataStream, propertyValue + 8);
                    float w = BitConverter.ToSingle(dataStream, propertyValue + 12);

                    return new Quaternion(x, y, z, w);
                }
                if (valueType == typeof(Color))
                {
                    float r = BitConverter.ToSingle(dataStream, propertyValue);
                    float g = BitConverter.ToSingle(dataStream, propertyValue + 4);
                    float b = BitConverter.ToSingle(dataStream, propertyValue + 8);
                    float a = BitConverter.ToSingle(dataStream, propertyValue + 12);

                    return new Color(r, g, b, a);
                }
                // PhysicMaterial values are never stored, matching the writer, which returns false
                // for them.
                if (valueType == typeof(PhysicMaterial))
                {
                    return null;
                }
                // Enums are stored by name in the same length-prefixed form as strings and parsed
                // back; Enum.Parse throws for a name the enum does not have.
                if (valueType.IsSubclassOf(typeof(Enum)))
                {
                    int length = BitConverter.ToInt16(dataStream, propertyValue);
                    string cStr = length > 0 ? System.Text.Encoding.UTF8.GetString(dataStream, propertyValue + 2, length) : string.Empty;
                    return Enum.Parse(valueType, cStr);
                }
                if (EPSSystemExtensions._IsClass(valueType))
                {
                    // Object values are indexes into objectReferences. An index of -1, an index
                    // past the end, or a missing or destroyed object all give null.
                    if (valueType == typeof(UnityEngine.Object) || valueType.IsSubclassOf(typeof(UnityEngine.Object)))
                    {
                        if (propertyValue >= 0 && objectReferences != null && propertyValue < objectReferences.Length)
                        {
                            UnityEngine.Object propertyObject = objectReferences[propertyValue];
                            if (propertyObject != null && propertyObject.GetInstanceID() != 0) // make sure we haven't lost the reference or have been destroyed
                                return propertyObject;
                        }
                        return null;
                    }
                }
                // Ease events are stored as the text name,time, so "In,0.5" gives Name "In" and
                // Time 0.5. Anything but two non-empty parts gives null, and a time that does not
                // parse in the invariant culture leaves Time at 0.
                if (valueType == typeof(GraphNodeConnector.EaseEvent))
                {
                    int length = BitConverter.ToInt16(dataStream, propertyValue);
                    string cStr = length > 0 ? System.Text.Encoding.UTF8.GetString(dataStream, propertyValue + 2, length) : string.Empty;
                    string[] components = cStr.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (components.Length == 2)
                    {
                        var easeEvent = new GraphNodeConnector.EaseEvent();
                        if (easeEvent != null)
                        {
                            float t = 0.0f;
                            float.TryParse(components[1], NumberStyles.Float, CultureInfo.InvariantCulture, out t);

                            easeEvent.Name = components[0];
                            easeEvent.Time = t;
                            return easeEvent;
                        }
                    }
                    return null;
                }
                // For array types the packed int itself is returned, not an array.
                if (valueType.IsArray)
                {
                    return propertyValue;
                }
                // Any other type is converted from the int with the current thread's culture, so a
                // long target gets the same number. Convert.ChangeType throws if the type has no
                // conversion from int.
                return Convert.ChangeType(propertyValue, valueType, Thread.CurrentThread.CurrentCulture);
            }
            else if (valueType.IsValueType)
                return Activator.CreateInstance(valueType);

            return null;
        }

        /// <summary>
        /// Starts a write pass. It clears the old stream and creates an empty builder and an empty
        /// reference array, so offsets and objects from earlier passes are discarded. It must come
        /// before any AddValueToDataStream call.
        /// </summary>
        public void Initialise()
        {
            this.dataStream = null;
            dataStreamBuilder = new List<byte>();
            objectReferences = new UnityEngine.Object[0];
        }

        /// <summary>
        /// Ends the write pass. With no bytes written, dataStream keeps what it held, which is null
        /// right after Initialise. The builder is dropped either way, so further writes need
        /// another Initialise.
        /// </summary>
        public void Finalise()
        {
            if (dataStreamBuilder != null && dataStreamBuilder.Count > 0)
                dataStream = dataStreamBuilder.ToArray();
            dataStreamBuilder = null;
        }

        /// <summary>
        /// Turns a runtime value into the text form that AddValueToDataStream parses back, and null
        /// into an empty string. Floats use G9, which keeps enough digits for a float to
        /// round-trip.
        /// </summary>
        public static string ConvertToString(object propertyObject)
        {
                if (propertyObject == null)
                    return string.Empty;
                Type v = propertyObject.GetType();
                if (v == typeof(bool))
                {
                    // bool.ToString gives "True" or "False". BoolParser packs these as "true" and
                    // "fals", so only the first matches and the results are "1" and "0".
                    return BoolParser.IsTrue(propertyObject.ToString()) ? "1" : "0";
                }
                else
                if (v == typeof(float))
                    return ((float)propertyObject).ToString("G9");
                else
                if (v == typeof(Vector2) || v == typeof(Vector3) || v == typeof(Vector4) || v == typeof(Quaternion) || v == typeof(Color))
                {
                    // Vector-like structs become their public instance float fields in invariant
                    // G9, joined by commas, so a Vector2 of 1 and 2.5 gives 1,2.5.
                    // AddValueToDataStream splits on commas, spaces and parentheses to read this
                    // back.
                    string str = string.Empty;

                    var fields = v.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                    for (int i = 0, count = fields.Length; i < count; ++i)
                    {
                        str += ((float)fields[i].GetValue(propertyObject)).ToString("G9", CultureInfo.InvariantCulture);
                        if (i < count - 1)
                            str += ",";
                    }
                    return str;
                }
                else
                    return propertyObject.ToString();
        }

        /// <summary>
        /// Packs one property, given as text or, for UnityEngine.Object types, as an object, and
        /// puts in returnValue the int that ConvertToValueObject will decode. It returns false with
        /// returnValue 0 for types it cannot store, such as PhysicMaterial or other classes. Float
        /// and int text goes through Convert with the current culture and throws if it does not
        /// parse.
        /// </summary>
        public bool AddValueToDataStream(Type valueType, string propertyValue, UnityEngine.Object propertyObject, out int returnValue)
        {
            returnValue = 0;
            if (valueType == typeof(float))
            {
                returnValue = AddValueToDataStream(Convert.ToSingle(propertyValue));
                return true;
            }
            if (valueType == typeof(int))
            {
                returnValue = AddValueToDataStream(Convert.ToInt32(propertyValue));
                return true;
            }
            if (valueType == typeof(bool))
            {
                returnValue = (BoolParser.IsTrue(propertyValue) ? 1 : 0);
                return true;
            }
            if (valueType == typeof(string))
            {
                returnValue = AddValueToDataStream(propertyValue);
                return true;
            }
            if (valueType == typeof(Vector2) || valueType == typeof(Vector3) || valueType == typeof(Vector4) || valueType == typeof(Quaternion) || valueType == typeof(Color))
            {
                // Accepts both 1,2,3 and the "(1.0, 2.0, 3.0)" style of ToString. Each piece must
                // parse in the invariant culture, and one float is stored per piece without
                // checking the type's component count.
                var substrs = propertyValue.Split(new char[] { ' ', '(', ')', ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (substrs.Length == 0)
                    return false;
                var floats = new float[substrs.Length];
                for (int i = 0; i < substrs.Length; i++)
                {
                    floats[i] = float.Parse(substrs[i], CultureInfo.InvariantCulture);
                }
                returnValue = AddValueToDataStream(floats);
                return true;
            }
            if (valueType == typeof(PhysicMaterial))
            {
                return false;
            }
            if (valueType.IsSubclassOf(typeof(Enum)))
            {
                // Enum values arrive as text, so the member name itself is stored.
                returnValue = AddValueToDataStream(propertyValue.ToString());
                return true;
            }
            if (valueType.IsClass)
            {
                if (valueType == typeof(UnityEngine.Object) || valueType.IsSubclassOf(typeof(UnityEngine.Object)))
                {
                    // A null object packs to -1.
                    returnValue = GetObjectReferenceIndex(propertyObject);
                    return true;
                }
            }
            if (valueType == typeof(GraphNodeConnector.EaseEvent))
            {
                // The name,time text is stored as it is, in the same length-prefixed form as
                // strings.
                returnValue = AddValueToDataStream(propertyValue);
                return true;
            }
            if (valueType.IsClass && valueType.IsSubclassOf(typeof(object)))
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// Ints need no stream bytes; the value is its own packed form.
        /// </summary>
        int AddValueToDataStream(int intValue)
        {
            return intValue;
        }

        int AddValueToDataStream(int[] intValues)
        {
            var byteList = new List<byte>();
            foreach (int intValue in intValues)
            {
                byteList.AddRange(BitConverter.GetBytes(intValue));
            }
            return AddValueToDataStream(byteList);
        }

        /// <summary>
        /// Returns the float's raw bits as an int, so the value fits the packed slot without
        /// touching the stream: 1.0f gives 1065353216.
        /// </summary>
        int AddValueToDataStream(float floatValue)
        {
            byte[] floatBytes = BitConverter.GetBytes(floatValue);
            return BitConverter.ToInt32(floatBytes, 0);
        }

        /// <summary>
        /// Writes the floats back to back, 4 bytes each. Vector3 (1, 2, 3) becomes 12 bytes, and
        /// the returned offset points at the x component.
        /// </summary>
        int AddValueToDataStream(float[] floatValues)
        {
            var byteList = new List<byte>();
            foreach (float floatValue in floatValues)
            {
                byteList.AddRange(BitConverter.GetBytes(floatValue));
            }
            return AddValueToDataStream(byteList);
        }

        /// <summary>
        /// Prefixes the UTF-8 bytes with their count as a 2-byte short, so "ab" becomes four bytes:
        /// length 2, then 'a' and 'b'. The length is the UTF-8 byte count, not the character count.
        /// </summary>
        int AddValueToDataStream(string stringValue)
        {
            byte[] lengthBytes = BitConverter.GetBytes((short)System.Text.Encoding.UTF8.GetByteCount(stringValue));
            byte[] valueBytes = System.Text.Encoding.UTF8.GetBytes(stringValue);
            byte[] bytes = lengthBytes.Concat(valueBytes).ToArray();
            return AddValueToDataStream(bytes);
        }

        /// <summary>
        /// Reuses an identical byte run if ContainSubArray finds one in the builder, otherwise
        /// appends; either way the result is the run's starting offset. Writing "ab" twice stores
        /// it once, and both ints hold the same offset.
        /// </summary>
        int AddValueToDataStream(List<byte> byteValues)
        {
            int foundIndex = 0;
            if (!ContainSubArray(dataStreamBuilder, out foundIndex, byteValues.ToArray()))
            {   // add information to the end of the dataStream, store it's index for return
                foundIndex = dataStreamBuilder.Count;
                dataStreamBuilder.AddRange(byteValues);
            }
            return foundIndex;
        }

        /// <summary>
        /// Same lookup-or-append as the list overload, taking an array.
        /// </summary>
        int AddValueToDataStream(byte[] byteValues)
        {
            int foundIndex = 0;
            if (!ContainSubArray(dataStreamBuilder, out foundIndex, byteValues))
            {   // add information to the end of the dataStream, store it's index for return
                foundIndex = dataStreamBuilder.Count;
                dataStreamBuilder.AddRange(byteValues);
            }
            return foundIndex;
        }

        /// <summary>
        /// Searches findIn for toFind as a contiguous run. When an element equals toFind[0], its
        /// position goes into found_index, and inner keeps advancing the shared index to compare
        /// the following elements with toFind[j]. A complete run leaves j equal to toFind.Length
        /// and ends the search with true. A toFind longer than findIn returns false at once, and
        /// callers use found_index only when true comes back.
        /// </summary>
        static bool ContainSubArray<T>(List<T> findIn, out int found_index, params T[] toFind)
        {
            int index = 0;
            bool ret = false;
            found_index = -1;

            if (toFind.Length > findIn.Count)
                return false;

            Func<int, bool> inner = i =>
            {
                if (index < findIn.Count - 1)
                {
                    return findIn[++index].Equals(toFind[i]);
                }
                return false;
            };
            int j = 0;

            while (index < findIn.Count)
            {
                if (findIn[index].Equals(toFind[0]))
                {
                    found_index = index;
                    for (j = 1; j < toFind.Length && inner(j); ++j);
                }

                if (j == toFind.Length)
                {
                    ret = true;
                    break;
                }
                ++index;
            }

            return ret;
        }

        /// <summary>
        /// Recognises text meaning true by packing its leading characters into an int and comparing
        /// that with fixed packed words.
        /// </summary>
        internal static class BoolParser
        {
            // packs up to the first four characters (after leading whitespace), lower-cased, into an int
            public static int TrimAndLower(string str)
            {
                int last = str.Length - 1;
                // A one-character string is lower-cased straight into the top byte, so "T" gives
                // 0x74000000. An empty string gives last -1, skips both loops and returns 0.
                if (last == 0)
                {
                    int ch = str[0];
                    return (ch >= 'A' && ch <= 'Z' ? ch + 32 : ch) << 24;
                }
                int index = 0;
                for (; index <= last; index++)
                {
                    if (!char.IsWhiteSpace(str[index]))
                        break;
                }
                int packed = 0;
                int shift = 24;
                // Characters fill bytes from the top down, so "Yes" packs as 'y'<<24 | 'e'<<16 |
                // 's'<<8 = 0x79657300. Packing stops at the first whitespace after the word or
                // after four characters.
                while (shift >= 0 && index <= last)
                {
                    char c = str[index];
                    if (c >= 'A' && c <= 'Z')
                        c = (char)(c + 32);
                    else if (char.IsWhiteSpace(c))
                        break;
                    packed |= c << shift;
                    shift -= 8;
                    index++;
                }
                return packed;
            }

            /// <summary>
            /// Null, or anything not matching one of the packed words, is false. Only the first
            /// word, up to four characters, is packed, so " True " and "yes please" both count as
            /// true.
            /// </summary>
            internal static bool IsTrue(string value)
            {
                if (value != null)
                {
                    int packed = TrimAndLower(value);
                    if (packed == 0x31000000)       // "1"
                        return true;
                    if (packed == 0x74000000)       // "t"
                        return true;
                    if (packed == 0x79000000)       // "y"
                        return true;
                    if (packed == 0x79657300)       // "yes"
                        return true;
                    if (packed == 0x74727565)       // "true"
                        return true;
                }
                return false;
            }
        }
    }
}
