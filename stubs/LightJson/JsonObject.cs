// Replacement for the JSON library (LightJson): a JSON object, keys in insertion order.
using System.Collections;
using System.Collections.Generic;

namespace LightJson
{
    public class JsonObject : IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, JsonValue> values = new Dictionary<string, JsonValue>();

        public int Count => keys.Count;

        /// <summary>The value for the key, JsonValue.Null when absent. Setting adds or replaces.</summary>
        public JsonValue this[string key]
        {
            get => values.TryGetValue(key, out JsonValue value) ? value : JsonValue.Null;
            set
            {
                if (!values.ContainsKey(key))
                {
                    keys.Add(key);
                }
                values[key] = value;
            }
        }

        /// <summary>Adds or replaces the value for the key.</summary>
        public JsonObject Add(string key, JsonValue value)
        {
            this[key] = value;
            return this;
        }

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            foreach (string key in keys.ToArray())
            {
                yield return new KeyValuePair<string, JsonValue>(key, values[key]);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => ToString(false);

        public string ToString(bool pretty) => Serialization.JsonWriter.Serialize(this, pretty);
    }
}
