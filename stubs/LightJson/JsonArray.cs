// Replacement for the JSON library (LightJson): a JSON array.
using System.Collections;
using System.Collections.Generic;

namespace LightJson
{
    /// <summary>
    /// Unlike LightJson's JsonArray, this one has no Count and no index access.
    /// </summary>
    public class JsonArray : IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items;

        public JsonArray()
        {
            items = new List<JsonValue>();
        }

        public JsonArray Add(JsonValue value)
        {
            items.Add(value);
            return this;
        }

        public IEnumerator<JsonValue> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => ToString(false);

        public string ToString(bool pretty) => Serialization.JsonWriter.Serialize(this, pretty);
    }
}
