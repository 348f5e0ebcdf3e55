/*
 * Manages per-talker phrase modules on disk and loads single phrases as normalized streams.
 * Initialize must run first, because every path is built from moduleDir and only Initialize sets
 * it. DownloadCRMTalker installs a talker by fetching its zip in the background;
 * LoadDownloadedTalkerAsync then unpacks the zip and removes it. GetCRMTalkerAvailable checks the
 * result, and DeleteAssets undoes both steps. GetPhrase reads a WAV file and returns it
 * level-standardized, windowed and padded.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Audio.Windowing;
using BGC.IO;
using BGC.IO.Compression;
using Stimuli.Exceptions;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// The eight talkers of the Coordinate Response Measure corpus, four male and four female.
    /// </summary>
    public enum Talker
    {
        Male0,
        Male1,
        Male2,
        Male3,
        Female0,
        Female1,
        Female2,
        Female3
    }

    /// <summary>
    /// CRM phrases, "Ready [call sign] go to [colour] [number] now", one module per talker: a zip
    /// of files named CallSign_Colour_Number.wav, unpacked into Modules/CRM/[Talker].
    /// </summary>
    public static class SpatialReleaseLibrary
    {
        private const string BASE_ADDRESS = "http://downloads.example/gamefiles/PART/Modules";
        /// <summary>
        /// The number of silent samples that Center adds on each side of every phrase in GetPhrase.
        /// </summary>
        private const int MONO_SILENT_SAMPLES = 1024;
        /// <summary>
        /// Window length in seconds. GetPhrase multiplies it by the clip's sampling rate and
        /// truncates the product to whole samples.
        /// </summary>
        private const float WINDOW_DURATION = .020f;
        private const string MODULE_DIRECTORY = "Modules";
        private const string CRM_DIRECTORY = "CRM";

        /// <summary>
        /// Array order sets each call sign's and colour's index, so reordering these arrays changes
        /// which file an index loads.
        /// </summary>
        public static readonly string[] CallSigns = { "Arrow", "Baron", "Charlie", "Eagle", "Hopper", "Laker", "Ringo", "Tiger" };
        public static readonly string[] Colors = { "Blue", "Red", "White", "Green" };
        /// <summary>
        /// Numbers are spoken 1 to NumberCount and go into file names unchanged, unlike the 0-based
        /// call-sign and colour indices.
        /// </summary>
        public const int NumberCount = 8;

        private static string moduleDir = "";
        private static bool _initialized;

        public static void Initialize()
        {
            if (_initialized)
            {
                return;
            }
            // The flag makes later calls return at once, so moduleDir is resolved only once.
            _initialized = true;
            moduleDir = DataManagement.PathForDataSubDirectory(MODULE_DIRECTORY, CRM_DIRECTORY);
        }

        private static string TalkerDir(Talker talker) => Path.Combine(moduleDir, talker.ToString());

        private static string ZipPath(Talker talker) => Path.Combine(moduleDir, $"{talker}.zip");

        public static void DownloadCRMTalker(Talker talker, Action<object, AsyncCompletedEventArgs> callback)
        {
            string outPath = ZipPath(talker);
            // Any leftover zip is deleted first so the download writes a fresh file at the same
            // path.
            if (File.Exists(outPath))
            {
                File.Delete(outPath);
            }

            var webClient = new WebClient();

            // The caller's callback is subscribed before the dispose handler, so it runs first. It
            // receives the completion arguments, including any error or cancellation.
            webClient.DownloadFileCompleted += callback.Invoke;
            webClient.DownloadFileCompleted += (s, e) => webClient.Dispose();
            webClient.DownloadFileAsync(new Uri($"{BASE_ADDRESS}/CRM/{talker}.zip"), outPath);
        }

        public static void LoadDownloadedTalkerAsync(Talker talker)
        {
            string outPath = ZipPath(talker);
            if (File.Exists(outPath))
            {
                Directory.CreateDirectory(TalkerDir(talker));
                // On failure the error is logged and the zip stays in place; only a successful
                // unpack deletes it.
                if (!Zip.DecompressFile(outPath, TalkerDir(talker)))
                {
                    Debug.LogError("Unable to unarchive asset: " + outPath);
                    return;
                }
                File.Delete(outPath);
            }
        }

        public static void DeleteAssets(Talker talker)
        {
            if (File.Exists(ZipPath(talker)))
            {
                File.Delete(ZipPath(talker));
            }
            if (Directory.Exists(TalkerDir(talker)))
            {
                Directory.Delete(TalkerDir(talker), true);
            }
        }

        public static bool GetCRMTalkerAvailable(Talker talker)
        {
            // Only the first phrase (Arrow, Blue, 1) and the last (Tiger, Green, 8) are checked,
            // as a sign that the talker's folder has been filled.
            return File.Exists(PhrasePath(talker, 0, 0, 1))
                && File.Exists(PhrasePath(talker, CallSigns.Length - 1, Colors.Length - 1, NumberCount));
        }

        public static bool GetAllTalkersAvailable() =>
            Enum.GetValues(typeof(Talker)).Cast<Talker>().All(GetCRMTalkerAvailable);

        /// <summary>
        /// Call sign and colour are 0-based indices into CallSigns and Colors; number is the
        /// spoken number, 1 to NumberCount.
        /// </summary>
        private static string PhrasePath(Talker talker, int callSign, int color, int number) =>
            Path.Combine(TalkerDir(talker), $"{CallSigns[callSign]}_{Colors[color]}_{number}.wav");

        public static IBGCStream GetPhrase(Talker talker, int callSign, int color, int number)
        {
            string path = PhrasePath(talker, callSign, color, number);
            // A missing file and a failed decode both throw StimulusCompositionException rather
            // than returning null.
            if (!File.Exists(path) || !WaveEncoding.LoadBGCStream(path, out IBGCStream stimulus))
            {
                throw new StimulusCompositionException(
                    $"Tried to load nonexistant CRM stimulus: {path}",
                    "SpatialReleaseLibrary");
            }

            // The RMS is standardized before windowing, and the window length comes from the
            // source sampling rate.
            return stimulus.StandardizeRMS(0.0078125)
                .Window(Function.Sine, (int)(WINDOW_DURATION * stimulus.SamplingRate))
                .Center(MONO_SILENT_SAMPLES, MONO_SILENT_SAMPLES);
        }
    }
}
