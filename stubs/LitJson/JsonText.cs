// Stand-in for LitJson (its reader and writer, internal here): JSON text to JsonData and back, done by
// System.Text.Json. Numbers become Int when they fit an int, Long when they fit a long, else Double; a double is
// written so that it reads back as a double ("1.0").
using System;
using System.Buffers;
using System.Globalization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
    internal static class JsonText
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
            Indented = false,
            SkipValidation = true
        };

        /// <summary>Reads JSON text; empty text gives null, text that is not JSON throws JsonException.</summary>
        public static JsonData Parse(string json)
        {
            if (json == null || json.Trim().Length == 0)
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
            catch (System.Text.Json.JsonException e)
            {
                throw new JsonException("Invalid JSON text: " + e.Message, e);
            }
        }

        private static JsonData FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                {
                    var data = new JsonData();
                    data.SetJsonType(JsonType.Object);
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        data.SetKey(property.Name, FromElement(property.Value));
                    }
                    return data;
                }
                case JsonValueKind.Array:
                {
                    var data = new JsonData();
                    data.SetJsonType(JsonType.Array);
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        data.AddItem(FromElement(item));
                    }
                    return data;
                }
                case JsonValueKind.String:
                    return new JsonData(element.GetString());
                case JsonValueKind.Number:
                {
                    int i;
                    if (element.TryGetInt32(out i))
                    {
                        return new JsonData(i);
                    }
                    long l;
                    if (element.TryGetInt64(out l))
                    {
                        return new JsonData(l);
                    }
                    return new JsonData(element.GetDouble());
                }
                case JsonValueKind.True:
                    return new JsonData(true);
                case JsonValueKind.False:
                    return new JsonData(false);
                default:
                    return null;
            }
        }

        public static string Write(JsonData data)
        {
            return Write(writer => WriteData(writer, data));
        }

        public static string Write(Action<Utf8JsonWriter> body)
        {
            var buffer = new ArrayBufferWriter<byte>();
            using (var writer = new Utf8JsonWriter(buffer, WriteOptions))
            {
                body(writer);
            }
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        public static void WriteData(Utf8JsonWriter writer, JsonData data)
        {
            if (data == null)
            {
                writer.WriteNullValue();
                return;
            }
            switch (data.GetJsonType())
            {
                case JsonType.Object:
                    writer.WriteStartObject();
                    foreach (string key in data.OrderedKeys)
                    {
                        writer.WritePropertyName(key);
                        WriteData(writer, data.Get(key));
                    }
                    writer.WriteEndObject();
                    break;
                case JsonType.Array:
                    writer.WriteStartArray();
                    foreach (JsonData item in data.Items)
                    {
                        WriteData(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                case JsonType.String:
                    if (data.StringValue == null)
                    {
                        writer.WriteNullValue();
                    }
                    else
                    {
                        writer.WriteStringValue(data.StringValue);
                    }
                    break;
                case JsonType.Int:
                    writer.WriteNumberValue(data.IntValue);
                    break;
                case JsonType.Long:
                    writer.WriteNumberValue(data.LongValue);
                    break;
                case JsonType.Double:
                    WriteDouble(writer, data.DoubleValue);
                    break;
                case JsonType.Boolean:
                    writer.WriteBooleanValue(data.BoolValue);
                    break;
                default:
                    // A JsonData never given a value: LitJson writes nothing for it; null keeps the text valid.
                    writer.WriteNullValue();
                    break;
            }
        }

        public static void WriteDouble(Utf8JsonWriter writer, double value)
        {
            writer.WriteRawValue(DoubleText(value), true);
        }

        public static void WriteFloat(Utf8JsonWriter writer, float value)
        {
            if (float.IsNaN(value) || float.IsInfinity(value))
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteRawValue(WithFraction(value.ToString("R", CultureInfo.InvariantCulture)), true);
        }

        private static string DoubleText(double value)
        {
            // NaN and infinities are written as null here, while LitJson's writer puts out the
            // number's own text for them, which is not valid JSON.
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                return "null";
            }
            return WithFraction(value.ToString("R", CultureInfo.InvariantCulture));
        }

        private static string WithFraction(string text)
        {
            return (text.IndexOf('.') >= 0 || text.IndexOf('E') >= 0 || text.IndexOf('e') >= 0) ? text : text + ".0";
        }
    }
}
