// Replacement for the JSON library (LightJson.Serialization): parses JSON text, handing the parsing to System.Text.Json.
using System.Text.Json;

namespace LightJson.Serialization
{
    public static class JsonReader
    {
        /// <summary>Parses JSON text. Throws JsonParseException on malformed text.</summary>
        public static JsonValue Parse(string text)
        {
            try
            {
                using JsonDocument document = JsonDocument.Parse(text, new JsonDocumentOptions
                {
                    AllowTrailingCommas = true,
                    CommentHandling = JsonCommentHandling.Skip
                });
                return Convert(document.RootElement);
            }
            catch (JsonException e)
            {
                throw new JsonParseException(e.Message);
            }
        }

        private static JsonValue Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var obj = new JsonObject();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj[property.Name] = Convert(property.Value);
                    }
                    return obj;

                case JsonValueKind.Array:
                    var array = new JsonArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(Convert(item));
                    }
                    return array;

                case JsonValueKind.String: return element.GetString();
                case JsonValueKind.Number: return element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return JsonValue.Null;
            }
        }
    }

    /// <summary>
    /// Carries only the message; LightJson's own exception also reports the kind of error and its
    /// position in the text.
    /// </summary>
    public class JsonParseException : System.Exception
    {
        public JsonParseException(string message) : base(message) { }
    }
}
