// Replacement for the JSON library (LightJson.Serialization): writes JSON text, handing the writing to System.Text.Json.
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LightJson.Serialization
{
    public static class JsonWriter
    {
        public static string Serialize(JsonValue value, bool pretty = false)
        {
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions
            {
                Indented = pretty,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            }))
            {
                Write(writer, value);
            }
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        private static void Write(Utf8JsonWriter writer, JsonValue value)
        {
            switch (value.Type)
            {
                case JsonValueType.Object:
                    writer.WriteStartObject();
                    foreach (var pair in value.AsJsonObject)
                    {
                        writer.WritePropertyName(pair.Key);
                        Write(writer, pair.Value);
                    }
                    writer.WriteEndObject();
                    break;

                case JsonValueType.Array:
                    writer.WriteStartArray();
                    foreach (JsonValue item in value.AsJsonArray)
                    {
                        Write(writer, item);
                    }
                    writer.WriteEndArray();
                    break;

                case JsonValueType.String: writer.WriteStringValue(value.AsString); break;
                case JsonValueType.Number: writer.WriteNumberValue(value.AsNumber); break;
                case JsonValueType.Boolean: writer.WriteBooleanValue(value.AsBoolean); break;
                default: writer.WriteNullValue(); break;
            }
        }
    }
}
