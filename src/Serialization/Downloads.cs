using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Serialization
{
    /// <summary>
    /// Fetches study files from the download host into a data folder.
    /// </summary>
    internal static class Downloads
    {
        private const string HostAddress = "http://downloads.example/";

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromMinutes(1) };

        /// <summary>
        /// Fetches each file of the host's folder into the directory. errorCallback gets the HTTP
        /// status code (0 when there was no answer) and the message of each failure;
        /// completedCallback runs once every file was tried.
        /// </summary>
        public static async void DownloadFiles(
            string folder,
            string directory,
            IEnumerable<string> fileNames,
            Action completedCallback,
            Action<int, string> errorCallback)
        {
            foreach (string fileName in fileNames)
            {
                try
                {
                    using HttpResponseMessage response = await client.GetAsync(
                        $"{HostAddress}{folder}/{Uri.EscapeDataString(fileName)}");
                    if (!response.IsSuccessStatusCode)
                    {
                        errorCallback?.Invoke((int)response.StatusCode, $"{fileName}: {response.ReasonPhrase}");
                        continue;
                    }

                    File.WriteAllBytes(Path.Combine(directory, fileName), await response.Content.ReadAsByteArrayAsync());
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is IOException)
                {
                    errorCallback?.Invoke(0, $"{fileName}: {e.Message}");
                }
            }

            completedCallback?.Invoke();
        }
    }
}
