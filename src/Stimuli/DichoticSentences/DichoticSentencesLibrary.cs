/*
 * Manages the on-disk set of dichotic sentence recordings. It resolves a module directory once,
 * downloads a zip archive into it, extracts that archive in a separate step, and loads numbered
 * wave files from it as ready-to-play streams. Initialize must run first, because every path is
 * built from moduleDir, which stays empty until then. A download counter lets callers await
 * completion through WaitForLoaded. Availability is judged by the presence of the first sentence
 * file alone.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using UnityEngine;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Audio.Windowing;
using BGC.IO;
using BGC.IO.Compression;
using Stimuli.Exceptions;
namespace Stimuli.DichoticSentences
{
    public static class DichoticSentencesLibrary
    {
        private const string BASE_ADDRESS = "http://downloads.example/gamefiles/PART/Modules";
        private const int MONO_SILENT_SAMPLES = 1024;
        private const float WINDOW_DURATION = .020f;
        private const string MODULE_DIRECTORY = "Modules";
        private const string DSI_DIRECTORY = "DSI";

        private static string moduleDir = "";
        private static bool _initialized;
        /// <summary>
        /// Incremented when a download starts and decremented by DownloadFinishedCallback;
        /// WaitForLoaded polls it every 100 ms until it reaches zero.
        /// </summary>
        private static int _downloadsInProgress;

        public static IBGCStream GetSentenceTrack(int sentenceIndex)
        {
            return GetPreparedData(sentenceIndex);
        }

        public static async Task WaitForLoaded()
        {
            while (_downloadsInProgress>0)
            {
                await Task.Delay(100);
            }
        }

        public static void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            // Set before the path is computed, so later calls return at once and keep the first
            // directory.
            _initialized = true;
            moduleDir = DataManagement.PathForDataSubDirectory(MODULE_DIRECTORY, DSI_DIRECTORY);
        }

        public static void LoadDownloadedSentencesAsync()
        {
            string outPath = Path.Combine(moduleDir, "DSI.zip");
            if (File.Exists(outPath))
            {
                // Extraction writes into moduleDir itself; the archive is deleted only when
                // extraction succeeds, so a failed extraction leaves it in place for another
                // attempt.
                bool success = Zip.DecompressFile(outPath, moduleDir);

                if (!success)
                {
                    Debug.LogError("Unable to unarchive asset: " + outPath);
                    return;
                }
                File.Delete(outPath);
            }
        }


        public static void DeleteAssets()
        {
            string outPath = Path.Combine(moduleDir, "DSI.zip");
            if (File.Exists(outPath))
            {
                File.Delete(outPath);
            }
            if (Directory.Exists(moduleDir))
            {
                Directory.Delete(moduleDir, true);
            }
        }

        public static void DownloadDichoticSentences(Action<object, AsyncCompletedEventArgs> callback)
        {
            _downloadsInProgress++;
            // CreateDirectory does nothing if the folder exists; any old archive is removed so the
            // download writes a fresh file.
            Directory.CreateDirectory(moduleDir);
            string outPath = Path.Combine(moduleDir, "DSI.zip");
            if(File.Exists(outPath))
            {
                File.Delete(outPath);
            }

            var webClient = new WebClient();

            // Handlers run in subscription order: the caller's callback first, then the counter
            // decrement, then disposal of the client, so during the callback this download still
            // counts as in progress. DownloadFileCompleted also fires on error or cancellation, so
            // the counter is decremented in every case.
            webClient.DownloadFileCompleted += callback.Invoke;
            webClient.DownloadFileCompleted += DownloadFinishedCallback;
            webClient.DownloadFileCompleted += (s, e) => webClient.Dispose();
            webClient.DownloadFileAsync(new Uri(BASE_ADDRESS + "/DSI.zip"), outPath);
        }

        public static void DownloadFinishedCallback(object sender, AsyncCompletedEventArgs e)
        {
            _downloadsInProgress--;
        }

        public static bool GetDichoticSentencesAvailable()
        {
            //WARNING: if you change the file names that are saved down, then you probably need to change this method!
            return File.Exists(Path.Combine(moduleDir, "DSI_1.wav"));
        }

        private static IBGCStream GetPreparedData(int sentenceIndex)
        {
            // Index 0 maps to DSI_1.wav, so sentence indices are zero-based; the file is read from
            // disk on every call.
            WaveEncoding.LoadBGCStream(Path.Combine(moduleDir, string.Format("DSI_{0}.wav", sentenceIndex+1)),out IBGCStream stimulus);
            // The level is set by StandardizeRMS, then a sine window of 20 ms is applied (882
            // samples at 44100 Hz), then Center is given 1024 samples for both arguments.
            return stimulus.StandardizeRMS(0.0078125)
                .Window(Function.Sine, (int)(WINDOW_DURATION * stimulus.SamplingRate))
                .Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }
    }
}
