// Stands in for the WyrmTale JSON library (WyrmTale.JSON): a JSON object's fields, read and written with System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace WyrmTale
{
    /// <summary>
    /// A JSON object. Field values are what the JSON holds: string, long (whole numbers), double, bool, null,
    /// JSON (objects) and List&lt;object&gt; (arrays).
    /// </summary>
    public class JSON
    {
        public Dictionary<string, object> fields = new Dictionary<string, object>();

        /// <summary>The value of a field, or null when the object has no such field.</summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                return fields.TryGetValue(fieldName, out value) ? value : null;
            }
            set
            {
                fields[fieldName] = value;
            }
        }

        /// <summary>The object as JSON text; setting it replaces the fields with those of the text's object.</summary>
        public string serialized
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    {
                        Write(writer, this);
                    }
                    return Encoding.UTF8.GetString(stream.ToArray());
                }
            }
            set
            {
                var options = new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip };
                using (JsonDocument document = JsonDocument.Parse(value, options))
                {
                    JSON parsed = Read(document.RootElement) as JSON;
                    if (parsed == null)
                    {
                        throw new FormatException("JSON text is not an object");
                    }
                    fields = parsed.fields;
                }
            }
        }

        /// <summary>The elements of an array field converted to T; empty when the field is missing or not an array.</summary>
        public T[] ToArray<T>(string fieldName)
        {
            IEnumerable values = this[fieldName] as IEnumerable;
            if (values == null || values is string)
            {
                return new T[0];
            }

            var result = new List<T>();
            foreach (object value in values)
            {
                if (value == null)
                {
                    result.Add(default(T));
                }
                else if (value is T)
                {
                    result.Add((T)value);
                }
                else
                {
                    result.Add((T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture));
                }
            }
            return result.ToArray();
        }

        private static object Read(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var json = new JSON();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        json.fields[property.Name] = Read(property.Value);
                    }
                    return json;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        list.Add(Read(item));
                    }
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long whole;
                    if (element.TryGetInt64(out whole))
                    {
                        return whole;
                    }
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void Write(Utf8JsonWriter writer, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is JSON)
            {
                Write(writer, ((JSON)value).fields);
            }
            else if (value is string || value is char || value is Enum)
            {
                writer.WriteStringValue(value.ToString());
            }
            else if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (value is IDictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    Write(writer, entry.Value);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value)
                {
                    Write(writer, item);
                }
                writer.WriteEndArray();
            }
            else if (value is float || value is double)
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    writer.WriteStringValue(number.ToString(CultureInfo.InvariantCulture));
                }
                else if (value is float)
                {
                    writer.WriteNumberValue((float)value);
                }
                else
                {
                    writer.WriteNumberValue(number);
                }
            }
            else if (value is decimal)
            {
                writer.WriteNumberValue((decimal)value);
            }
            else if (value is ulong)
            {
                writer.WriteNumberValue((ulong)value);
            }
            else if (value is IConvertible && value.GetType().IsPrimitive)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else
            {
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
