// Replacement for the maker's tools library (BGC.Users): one participant's settings, kept as JSON on disk.
using System.IO;
using LightJson;
using BGC.IO;

namespace BGC.Users
{
    /// <summary>
    /// A user's settings (key to JSON value), stored in Users/&lt;UserName&gt;.json under the data path
    /// as {"UserName", "LoggingName", "Data": {...}}.
    /// </summary>
    public class UserData
    {
        public string UserName { get; }

        /// <summary>The name the user's logs and uploads go by.</summary>
        public string LoggingName { get; private set; }

        private JsonObject data = new JsonObject();

        public UserData(string userName, string loggingName)
        {
            UserName = userName;
            LoggingName = loggingName;
        }

        protected virtual string FilePath => DataManagement.PathForDataFile("Users", UserName + ".json");

        internal bool Exists => File.Exists(FilePath);

        internal void DeleteFile() => File.Delete(FilePath);

        /// <summary>Loads the settings from disk. False when there is no readable file.</summary>
        public bool Deserialize() =>
            FileWriter.ReadJson(FilePath, json =>
            {
                LoggingName = json["LoggingName"].AsString ?? "";
                data = json["Data"].AsJsonObject ?? new JsonObject();
            });

        /// <summary>Writes the settings to disk.</summary>
        public bool Serialize() =>
            FileWriter.WriteJson(FilePath, () => new JsonObject()
                .Add("UserName", UserName)
                .Add("LoggingName", LoggingName)
                .Add("Data", data));

        private bool HasKey(string key) => data.ContainsKey(key);

        public void SetJsonValue(string key, JsonValue value) => data[key] = value;

        public bool GetBool(string key, bool defaultValue = false) => HasKey(key) ? data[key].AsBoolean : defaultValue;
        public void SetBool(string key, bool value) => data[key] = value;

        public int GetInt(string key, int defaultValue = 0) => HasKey(key) ? data[key].AsInteger : defaultValue;
        public void SetInt(string key, int value) => data[key] = value;

        public string GetString(string key, string defaultValue = "") => HasKey(key) ? data[key].AsString : defaultValue;
        public void SetString(string key, string value) => data[key] = value;
    }

    /// <summary>Settings of the device rather than of a user, in System/GlobalData.json.</summary>
    public class GlobalData : UserData
    {
        public GlobalData() : base("GlobalData", "") { }

        protected override string FilePath => DataManagement.PathForDataFile("System", "GlobalData.json");

        /// <summary>A locked device keeps the participants away from the settings; locked until unlocked.</summary>
        public bool IsLocked
        {
            get => GetBool("IsLocked", true);
            set
            {
                SetBool("IsLocked", value);
                Serialize();
            }
        }
    }
}
