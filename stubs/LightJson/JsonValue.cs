// Replacement for the JSON library (LightJson): a JSON value of any kind.
using System.Globalization;

namespace LightJson
{
    public enum JsonValueType
    {
        Null,
        Boolean,
        Number,
        String,
        Object,
        Array
    }

    /// <summary>
    /// A JSON value: null, boolean, number (held as double), string, object or array.
    /// Converts to and from the plain values; a value of another kind converts to the default.
    /// </summary>
    public readonly struct JsonValue
    {
        public static readonly JsonValue Null = default;

        private readonly double number;
        private readonly object reference;

        public JsonValueType Type { get; }

        private JsonValue(JsonValueType type, double number, object reference)
        {
            Type = type;
            this.number = number;
            this.reference = reference;
        }

        public JsonValue(bool value) : this(JsonValueType.Boolean, value ? 1 : 0, null) { }
        public JsonValue(double value) : this(JsonValueType.Number, value, null) { }

        public JsonValue(string value)
            : this(value == null ? JsonValueType.Null : JsonValueType.String, 0, value) { }

        public JsonValue(JsonObject value)
            : this(value == null ? JsonValueType.Null : JsonValueType.Object, 0, value) { }

        public JsonValue(JsonArray value)
            : this(value == null ? JsonValueType.Null : JsonValueType.Array, 0, value) { }

        public bool IsNull => Type == JsonValueType.Null;
        public bool IsJsonObject => Type == JsonValueType.Object;

        public bool AsBoolean => Type switch
        {
            JsonValueType.Boolean => number != 0,
            JsonValueType.Number => number != 0,
            JsonValueType.String => bool.TryParse((string)reference, out bool b) && b,
            _ => false
        };

        public double AsNumber => Type switch
        {
            JsonValueType.Number => number,
            JsonValueType.Boolean => number,
            JsonValueType.String => double.TryParse((string)reference, NumberStyles.Float,
                CultureInfo.InvariantCulture, out double d) ? d : 0,
            _ => 0
        };

        /// <summary>
        /// An out-of-range number goes through C#'s plain double-to-int cast here, whereas
        /// LightJson clamps it to int.MinValue or int.MaxValue.
        /// </summary>
        public int AsInteger => (int)AsNumber;

        public string AsString => Type switch
        {
            JsonValueType.String => (string)reference,
            JsonValueType.Number => number.ToString(CultureInfo.InvariantCulture),
            JsonValueType.Boolean => number != 0 ? "true" : "false",
            _ => null
        };

        public JsonObject AsJsonObject => reference as JsonObject;
        public JsonArray AsJsonArray => reference as JsonArray;

        /// <summary>The object's value for the key, or Null when this is no object.</summary>
        public JsonValue this[string key] => AsJsonObject?[key] ?? Null;

        public static implicit operator JsonValue(bool value) => new JsonValue(value);
        public static implicit operator JsonValue(int value) => new JsonValue(value);
        public static implicit operator JsonValue(double value) => new JsonValue(value);
        public static implicit operator JsonValue(string value) => new JsonValue(value);
        public static implicit operator JsonValue(JsonObject value) => new JsonValue(value);
        public static implicit operator JsonValue(JsonArray value) => new JsonValue(value);

        public static implicit operator string(JsonValue value) => value.AsString;
        public static implicit operator JsonObject(JsonValue value) => value.AsJsonObject;

        public override string ToString() => ToString(false);

        public string ToString(bool pretty) => Serialization.JsonWriter.Serialize(this, pretty);
    }
}
