/*
 * Manages the downloaded digit recordings. It resolves the module directory once, downloads a zip
 * into it, extracts the archive, and loads one numbered wave file per digit as a leveled, windowed
 * stream. Initialize must precede the other calls, since every path is built from moduleDir, which
 * is empty until then. A single flag marks a download in progress and WaitForLoaded polls it.
 * Digits count as available when the files for 1 and 2 are present.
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
namespace Stimuli.DigitSequence
{
    public static class DigitSequenceLibrary
    {
        private const string BASE_ADDRESS = "http://downloads.example/gamefiles/PART/Modules";
        private const int MONO_SILENT_SAMPLES = 1024;
        private const float WINDOW_DURATION = .020f;
        private const string MODULE_DIRECTORY = "Modules";
        private const string DIGITS_DIRECTORY = "Digits";

        private static string moduleDir = "";
        private static bool _initialized;
        /// <summary>
        /// One flag for all downloads: it is set when any download starts and cleared when any
        /// finishes, with no count per download.
        /// </summary>
        private static bool downloadsInProgress;

        public static IBGCStream GetDigitClip(int digit)
        {
            return GetPreparedData(digit);
        }

        public static async Task WaitForLoaded()
        {
            while (downloadsInProgress)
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
            // Set before the path is computed, so repeated calls keep the first directory.
            _initialized = true;
            moduleDir = DataManagement.PathForDataSubDirectory(MODULE_DIRECTORY, DIGITS_DIRECTORY);
        }

        public static void LoadDownloadedDigits()
        {
            string outPath = Path.Combine(moduleDir, "Digits.zip");
            if (File.Exists(outPath))
            {
                // The archive is deleted only after a successful extraction; on failure it stays
                // and an error is logged.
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
            // Removes the archive and then the whole directory with its extracted clips, after
            // which GetDigitsAvailable returns false until a new archive is extracted.
            string outPath = Path.Combine(moduleDir, "Digits.zip");
            if (File.Exists(outPath))
            {
                File.Delete(outPath);
            }
            if (Directory.Exists(moduleDir))
            {
                Directory.Delete(moduleDir, true);
            }
        }

        public static void DownloadDigits(Action<object, AsyncCompletedEventArgs> callback)
        {
            downloadsInProgress = true;
            Directory.CreateDirectory(moduleDir);
            string outPath = Path.Combine(moduleDir, "Digits.zip");
            if (File.Exists(outPath))
            {
                File.Delete(outPath);
            }

            var webClient = new WebClient();

            // Handlers run in subscription order, so the caller's callback runs before the flag is
            // cleared and before the client is disposed; the event also fires on error or
            // cancellation.
            webClient.DownloadFileCompleted += callback.Invoke;
            webClient.DownloadFileCompleted += DownloadFinishedCallback;
            webClient.DownloadFileCompleted += (s, e) => webClient.Dispose();
            webClient.DownloadFileAsync(new Uri(BASE_ADDRESS + "/Digits.zip"), outPath);
        }

        public static void DownloadFinishedCallback(object sender, AsyncCompletedEventArgs e)
        {
            downloadsInProgress = false;
        }

        public static bool GetDigitsAvailable()
        {
            return File.Exists(Path.Combine(moduleDir, "Digit_01.wav"))
                   && File.Exists(Path.Combine(moduleDir, "Digit_02.wav"));
        }

        private static IBGCStream GetPreparedData(int digit)
        {
            // The D2 format pads to two digits: digit 3 reads Digit_03.wav, and 12 reads
            // Digit_12.wav.
            string path = Path.Combine(moduleDir, string.Format("Digit_{0:D2}.wav", digit));
            // A missing clip throws StimulusCompositionException instead of loading.
            if (!File.Exists(path))
            {
                throw new StimulusCompositionException(
                    $"Tried to load nonexistant Digit stimulus: {digit}",
                    "DichoticSequenceLibrary");
            }

            WaveEncoding.LoadBGCStream(path,out IBGCStream stimulus);
            // Same chain as the sentence clips but with a Hamming window: 20 ms is 882 samples at
            // 44100 Hz, and Center is given 1024 samples for both arguments.
            return stimulus.StandardizeRMS(0.0078125)
                .Window(Function.Hamming, (int)(WINDOW_DURATION * stimulus.SamplingRate))
                .Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }
    }
}
