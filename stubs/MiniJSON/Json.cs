// Stand-in for MiniJSON (Json): JSON text to plain objects and back, done by System.Text.Json.
// Deserialize gives Dictionary<string, object>, List<object>, long (whole numbers), double, string, bool or null,
// and null for text that is not JSON. Serialize writes dictionaries as objects, other sequences as arrays,
// numbers, strings, bools and null; any other value as the string of its ToString().
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        private static readonly JsonDocumentOptions ReadOptions = new JsonDocumentOptions
        {
            AllowTrailingCommas = true,
            CommentHandling = JsonCommentHandling.Skip,
            MaxDepth = 256
        };

        private static readonly JsonWriterOptions WriteOptions = new JsonWriterOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            SkipValidation = true
        };

        public static object Deserialize(string json)
        {
            if (json == null)
            {
                return null;
            }
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json, ReadOptions))
                {
                    return FromElement(document.RootElement);
                }
            }
            catch (System.Text.Json.JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The three-argument form ZALVATIAJson calls as Deserialize(json, true, true). What the two flags select is not
        /// known from the callers; this stand-in reads the text the same way as Deserialize(json).
        /// </summary>
        public static object Deserialize(string json, bool option1, bool option2)
        {
            return Deserialize(json);
        }

        public static string Serialize(object obj)
        {
            var buffer = new ArrayBufferWriter<byte>();
            using (var writer = new Utf8JsonWriter(buffer, WriteOptions))
            {
                WriteValue(writer, obj, 0);
            }
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        private static object FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                {
                    var result = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        result[property.Name] = FromElement(property.Value);
                    }
                    return result;
                }
                case JsonValueKind.Array:
                {
                    var result = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        result.Add(FromElement(item));
                    }
                    return result;
                }
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                {
                    long whole;
                    if (element.TryGetInt64(out whole))
                    {
                        return whole;
                    }
                    return element.GetDouble();
                }
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, int depth)
        {
            // MiniJSON has no depth limit, but here more than 256 nested levels throw
            // InvalidOperationException. A list or dictionary that contains itself therefore fails
            // here with that exception instead of recursing until the stack runs out.
            if (depth > 256)
            {
                throw new InvalidOperationException("MiniJSON.Json.Serialize: nesting too deep (a cycle?)");
            }
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is string || value is char)
            {
                writer.WriteStringValue(value.ToString());
            }
            else if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (value is int || value is long || value is short || value is ushort || value is byte || value is sbyte || value is uint)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (value is ulong)
            {
                writer.WriteNumberValue((ulong)value);
            }
            else if (value is float || value is double || value is decimal)
            {
                double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // NaN and infinities are written as null here, while MiniJSON appends their "R"
                // text as it stands, which is not valid JSON.
                if (double.IsNaN(number) || double.IsInfinity(number))
                {
                    writer.WriteNullValue();
                }
                else
                {
                    string text = value is float
                        ? ((float)value).ToString("R", CultureInfo.InvariantCulture)
                        : value is decimal ? ((decimal)value).ToString(CultureInfo.InvariantCulture) : number.ToString("R", CultureInfo.InvariantCulture);
                    writer.WriteRawValue(text, true);
                }
            }
            else if (value is IDictionary)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    WriteValue(writer, entry.Value, depth + 1);
                }
                writer.WriteEndObject();
            }
            else if (value is IEnumerable)
            {
                writer.WriteStartArray();
                foreach (object item in (IEnumerable)value)
                {
                    WriteValue(writer, item, depth + 1);
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
