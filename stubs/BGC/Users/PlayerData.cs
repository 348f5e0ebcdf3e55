// Replacement for the maker's tools library (BGC.Users): the participants on disk and the logged-in one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using BGC.IO;

namespace BGC.Users
{
    /// <summary>What LogFilesTos3 needs to upload one user's logs.</summary>
    public class MigrationData
    {
        public string UserName;
        public string LoggingName;
        public string Organization;
        public string Study;
    }

    /// <summary>
    /// The users on disk (one file each, see UserData), the logged-in user whose settings the
    /// typed Get/Set calls read and write (GlobalData while nobody is logged in), and the device-wide GlobalData.
    /// </summary>
    public static class PlayerData
    {
        private static UserData currentUser;
        private static GlobalData globalData;

        public static GlobalData GlobalData
        {
            get
            {
                if (globalData == null)
                {
                    globalData = new GlobalData();
                    globalData.Deserialize();
                }
                return globalData;
            }
        }

        /// <summary>The logged-in user's name ("GlobalData" while nobody is logged in).</summary>
        public static string UserName => CurrentUser.UserName;

        public static List<string> GetUserNames() =>
            Directory.GetFiles(DataManagement.PathForDataDirectory("Users"), "*.json")
                .Select(Path.GetFileNameWithoutExtension)
                .OrderBy(x => x)
                .ToList();

        public static IEnumerable<UserData> GetAllUserData()
        {
            foreach (string userName in GetUserNames())
            {
                var data = new UserData(userName, "");
                if (data.Deserialize())
                {
                    yield return data;
                }
            }
        }

        /// <summary>Creates the user on disk. False when the name exists or cannot be a file name.</summary>
        public static bool AddUser(string userName, string loggingName)
        {
            if (string.IsNullOrWhiteSpace(userName) || userName != userName.SanitizeForFilename()
                || GetUserNames().Contains(userName))
            {
                return false;
            }

            return new UserData(userName, loggingName).Serialize();
        }

        /// <summary>
        /// Logs the user in (logging out whoever was in) and runs onLogIn. False when the user is unknown.
        /// </summary>
        public static bool LogIn(string userName, Action onLogIn = null)
        {
            if (!GetUserNames().Contains(userName))
            {
                return false;
            }

            LogOut();
            var data = new UserData(userName, "");
            if (!data.Deserialize())
            {
                return false;
            }

            currentUser = data;
            onLogIn?.Invoke();
            return true;
        }

        /// <summary>Saves and logs out the current user, if any.</summary>
        public static void LogOut()
        {
            currentUser?.Serialize();
            currentUser = null;
        }

        /// <summary>Deletes the user's file; the user is logged out without saving when logged in.</summary>
        public static bool DeleteUserData(string userName)
        {
            if (currentUser?.UserName == userName)
            {
                currentUser = null;
            }

            var data = new UserData(userName, "");
            if (!data.Exists)
            {
                return false;
            }
            data.DeleteFile();
            return true;
        }

        /// <summary>Writes the current user's settings (GlobalData's when nobody is logged in) to disk.</summary>
        public static void Save() => CurrentUser.Serialize();

        /// <summary>
        /// For every user whose pushKey setting is true: the user's logging name and the values of
        /// the organization and study settings.
        /// </summary>
        public static List<MigrationData> GetMigrationData(string pushKey, string organizationKey, string studyKey) =>
            GetAllUserData()
                .Where(x => x.GetBool(pushKey))
                .Select(x => new MigrationData
                {
                    UserName = x.UserName,
                    LoggingName = x.LoggingName,
                    Organization = x.GetString(organizationKey),
                    Study = x.GetString(studyKey)
                })
                .ToList();

        public static void SetJsonValue(string key, JsonValue value) => CurrentUser.SetJsonValue(key, value);

        public static bool GetBool(string key, bool defaultValue = false) => CurrentUser.GetBool(key, defaultValue);
        public static void SetBool(string key, bool value) => CurrentUser.SetBool(key, value);

        public static int GetInt(string key, int defaultValue = 0) => CurrentUser.GetInt(key, defaultValue);
        public static void SetInt(string key, int value) => CurrentUser.SetInt(key, value);

        public static string GetString(string key, string defaultValue = "") => CurrentUser.GetString(key, defaultValue);
        public static void SetString(string key, string value) => CurrentUser.SetString(key, value);

        /// <summary>The logged-in user; the device's GlobalData while nobody is logged in.</summary>
        private static UserData CurrentUser => currentUser ?? GlobalData;
    }
}
