// Replacement for the JSON library (LightJson): a JSON array.
using System.Collections;
using System.Collections.Generic;

namespace LightJson
{
    public class JsonArray : IEnumerable<JsonValue>
    {
        private readonly List<JsonValue> items;

        public JsonArray()
        {
            items = new List<JsonValue>();
        }

        public JsonArray(params JsonValue[] values)
        {
            items = new List<JsonValue>(values);
        }

        public int Count => items.Count;

        /// <summary>The item at the index, JsonValue.Null when out of range.</summary>
        public JsonValue this[int index]
        {
            get => (index >= 0 && index < items.Count) ? items[index] : JsonValue.Null;
            set => items[index] = value;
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
