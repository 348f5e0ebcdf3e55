// Replacement for the maker's tools library (BGC.Scripting): the typed key/value store that stages and scripts share.
using System;
using System.Collections.Generic;

namespace BGC.Scripting
{
    /// <summary>
    /// Values shared across a run: input stages and scripts declare them, report stages and
    /// scripts read them. Each key keeps the type it was declared with.
    /// </summary>
    public class GlobalRuntimeContext
    {
        private readonly Dictionary<string, VariableData> types = new Dictionary<string, VariableData>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool VariableExists(string key) => values.ContainsKey(key);

        /// <summary>Adds or replaces the variable with the given type and value.</summary>
        public void DeclareVariable(string key, Type valueType, object value)
        {
            types[key] = new VariableData(key, valueType);
            values[key] = Coerce(key, valueType, value);
        }

        public void DeclareVariable<T>(string key, T value) => DeclareVariable(key, typeof(T), value);

        public object GetExistingValue(string key)
        {
            if (!values.TryGetValue(key, out object value))
            {
                throw new KeyNotFoundException($"Variable not found in the runtime context: {key}");
            }

            return value;
        }

        public T GetExistingValue<T>(string key) => (T)Coerce(key, typeof(T), GetExistingValue(key));

        /// <summary>Sets a declared variable, keeping its type.</summary>
        public void SetExistingValue(string key, object value)
        {
            if (!types.TryGetValue(key, out VariableData data))
            {
                throw new KeyNotFoundException($"Variable not found in the runtime context: {key}");
            }

            values[key] = Coerce(key, data.valueType, value);
        }

        private static object Coerce(string key, Type valueType, object value)
        {
            if (value == null)
            {
                return valueType.IsValueType ? Activator.CreateInstance(valueType) : null;
            }

            if (valueType.IsInstanceOfType(value))
            {
                return value;
            }

            try
            {
                return Convert.ChangeType(value, valueType);
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
            {
                throw new InvalidCastException(
                    $"Variable {key} holds {valueType.Name}; {value.GetType().Name} does not fit it.", e);
            }
        }
    }
}
