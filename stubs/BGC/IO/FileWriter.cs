// Replacement for the maker's tools library (BGC.IO): reads and writes JSON files.
using System;
using System.IO;
using LightJson;
using LightJson.Serialization;

namespace BGC.IO
{
    public static class FileWriter
    {
        /// <summary>Writes the object the function builds to the path. False (and logged) on failure.</summary>
        public static bool WriteJson(string path, Func<JsonObject> createJson, bool pretty = true)
        {
            try
            {
                File.WriteAllText(path, createJson().ToString(pretty));
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError($"Failed to write {path}: {e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Reads the JSON file and hands its value to successCallback. False when the file is missing
        /// or unreadable; failCallback is then called.
        /// </summary>
        public static bool ReadJson(string path, Action<JsonValue> successCallback, Action failCallback = null)
        {
            JsonValue value;
            try
            {
                value = JsonReader.Parse(File.ReadAllText(path));
            }
            catch (Exception e)
            {
                if (File.Exists(path))
                {
                    UnityEngine.Debug.LogError($"Failed to read {path}: {e.Message}");
                }
                failCallback?.Invoke();
                return false;
            }

            successCallback(value);
            return true;
        }
    }
}
