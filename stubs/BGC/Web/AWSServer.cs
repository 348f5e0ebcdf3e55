// Replacement for the maker's tools library (BGC.Web): the study server (version check, user creation, uploads).
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using LightJson;
using LightJson.Serialization;
using BGC.UI.Dialogs;
using BGC.Utility;

namespace BGC.Web
{
    /// <summary>
    /// The study server, at the address of the STUDY_SERVER_URL setting (environment variable;
    /// default http://study.example). Requests go through the standard HTTP proxy setting.
    /// </summary>
    public static class AWSServer
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        private static string BaseAddress =>
            (Environment.GetEnvironmentVariable("STUDY_SERVER_URL") ?? "http://study.example").TrimEnd('/');

        /// <summary>
        /// Asks the study server whether this app version is still accepted, showing the check on the
        /// status panel. The callback gets (connected to the server, version accepted); without a
        /// connection the version counts as accepted.
        /// </summary>
        public static async void UsingAcceptedServerVersion(StatusPanel statusPanel, Action<bool, bool> callback)
        {
            statusPanel.Title = "Connecting";
            statusPanel.Status = "Checking app version";

            bool connected = true;
            bool accepted = true;
            try
            {
                JsonObject answer = await SendForJson(HttpMethod.Get,
                    $"version?app={Uri.EscapeDataString(ApplicationData.Name)}&version={Uri.EscapeDataString(ApplicationData.Version)}",
                    null);
                accepted = answer["accepted"].AsBoolean;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                UnityEngine.Debug.LogWarning($"Study server not reached: {e.Message}");
                connected = false;
            }

            callback(connected, accepted);
        }

        /// <summary>Has the server create the user of the game in the study of the code; the server's data on the user.</summary>
        internal static Task<JsonObject> CreateUser(string gameName, string userName, string studyCode) =>
            SendForJson(HttpMethod.Post, "users",
                new JsonObject().Add("game", gameName).Add("userName", userName).Add("studyCode", studyCode).ToString());

        /// <summary>Stores the file's bytes on the server at the path.</summary>
        internal static async Task PutFile(string path, byte[] contents)
        {
            using var request = new HttpRequestMessage(HttpMethod.Put, $"{BaseAddress}/{path}")
            {
                Content = new ByteArrayContent(contents)
            };
            using HttpResponseMessage response = await client.SendAsync(request);
            await ThrowOnError(response);
        }

        private static async Task<JsonObject> SendForJson(HttpMethod method, string path, string jsonBody)
        {
            using var request = new HttpRequestMessage(method, $"{BaseAddress}/{path}");
            if (jsonBody != null)
            {
                request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
            }

            using HttpResponseMessage response = await client.SendAsync(request);
            await ThrowOnError(response);
            return JsonReader.Parse(await response.Content.ReadAsStringAsync()).AsJsonObject
                ?? throw new HttpRequestException("The study server's answer is no JSON object.");
        }

        /// <summary>Throws with the server's error text (the "error" of a JSON answer, or the answer itself).</summary>
        private static async Task ThrowOnError(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            string body = await response.Content.ReadAsStringAsync();
            string message = body;
            try
            {
                message = JsonReader.Parse(body)["error"].AsString ?? body;
            }
            catch (JsonParseException) { }

            throw new HttpRequestException($"Study server error {(int)response.StatusCode}: {message}");
        }
    }
}
