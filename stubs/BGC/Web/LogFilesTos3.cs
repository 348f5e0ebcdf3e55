// Replacement for the maker's tools library (BGC.Web): moves the users' log files to the study server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using BGC.IO;
using BGC.Users;

namespace BGC.Web
{
    public static class LogFilesTos3
    {
        /// <summary>
        /// Uploads the log files of each user to the study server (PUT logs?app=&amp;organization=&amp;study=
        /// &amp;user=&lt;logging name&gt;&amp;file=), deleting each file once stored, and reports the user being uploaded
        /// and the number of the user's files left. A failed upload keeps the user's remaining files
        /// for the next time.
        /// </summary>
        public static async Task MigrateFiles(
            List<MigrationData> migrationData,
            IProgress<string> userNameProgress,
            IProgress<int> remainingFilesProgress,
            string applicationName)
        {
            foreach (MigrationData user in migrationData)
            {
                userNameProgress.Report(user.UserName);
                var files = new Queue<string>(Directory.GetFiles(LogManager.UserLogDirectory(user.UserName)));
                remainingFilesProgress.Report(files.Count);

                while (files.Count > 0)
                {
                    string file = files.Dequeue();
                    string query = $"app={Uri.EscapeDataString(applicationName)}"
                        + $"&organization={Uri.EscapeDataString(user.Organization)}"
                        + $"&study={Uri.EscapeDataString(user.Study)}"
                        + $"&user={Uri.EscapeDataString(user.LoggingName)}"
                        + $"&file={Uri.EscapeDataString(Path.GetFileName(file))}";
                    try
                    {
                        await AWSServer.PutFile("logs?" + query, File.ReadAllBytes(file));
                    }
                    catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is IOException)
                    {
                        UnityEngine.Debug.LogWarning($"Log upload of {user.UserName} stopped: {e.Message}");
                        break;
                    }

                    File.Delete(file);
                    remainingFilesProgress.Report(files.Count);
                }
            }
        }
    }
}
