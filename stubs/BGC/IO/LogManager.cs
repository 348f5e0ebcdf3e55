// Replacement for the maker's tools library (BGC.IO): the logged-in user's log files.
using System;
using System.Collections.Generic;
using System.IO;
using LightJson;
using BGC.Users;

namespace BGC.IO
{
    /// <summary>
    /// Each log is a file of JSON lines in Logs/&lt;UserName&gt;/, one file per log name and log-in
    /// (&lt;logName&gt;_&lt;time of the first entry&gt;.json), kept open until the next log-in.
    /// </summary>
    public static class LogManager
    {
        private static readonly Dictionary<string, StreamWriter> openLogs = new Dictionary<string, StreamWriter>();

        /// <summary>The folder holding the user's logs.</summary>
        public static string UserLogDirectory(string userName) => DataManagement.PathForDataSubDirectory("Logs", userName);

        /// <summary>Appends the entry to the logged-in user's log of the name.</summary>
        public static void WriteEntry(string logName, JsonObject entry)
        {
            if (!openLogs.TryGetValue(logName, out StreamWriter log))
            {
                string path = Path.Combine(UserLogDirectory(PlayerData.UserName),
                    $"{logName}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.json").NextAvailableFilePath();
                log = new StreamWriter(path, append: true) { AutoFlush = true };
                openLogs.Add(logName, log);
            }

            log.WriteLine(entry.ToString());
        }

        /// <summary>Closes and forgets every open log, so the next user starts new ones (run on log-in).</summary>
        public static void ClearAllLogs()
        {
            foreach (StreamWriter log in openLogs.Values)
            {
                log.Dispose();
            }
            openLogs.Clear();
        }
    }
}
