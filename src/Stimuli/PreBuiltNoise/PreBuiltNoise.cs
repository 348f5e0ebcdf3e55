/*
 * Manages a downloaded noise recording and plays it continuously. PreBuiltNoiseLibrary must be
 * initialized first to set the module directory. After that it can download the WAV file there,
 * report whether the file exists, and load and RMS-normalize its samples once for all later
 * callers. ContinuousClipPlayer is a scene singleton whose static Play, Stop and Clear act on the
 * last instance to run Awake. Play scales the cached samples to the requested level and ear
 * through a crossfading clip.
 */
using System;
using System.IO;
using System.Net;
using System.ComponentModel;

using UnityEngine;
using UnityEngine.UI;

using BGC.IO;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Mathematics;


namespace Stimuli.PreBuiltNoise
{
    public class ContinuousClipPlayer : MonoBehaviour
    {
        [SerializeField]
        private BGCClipPlayer clipPlayer;

        /// <summary>
        /// Starts as NaN, which compares equal to nothing, so the first Initialize call always
        /// builds a stream.
        /// </summary>
        private double level = double.NaN;
        private AudioChannel channel = AudioChannel.Both;

        private static ContinuousClipPlayer instance;

        private void Awake()
        {
            instance = this;
        }

        public void Initialize(double level, AudioChannel channel)
        {
            // Skips rebuilding the stream when level and channel are unchanged.
            if(this.level == level && this.channel == channel) { return; }
            this.level = level;
            this.channel = channel;

            double leftFactor, rightFactor;
            // The same level is requested for both ears; the switch below then silences one side
            // by zeroing its factor.
            Normalization.GetAmplitudeFactors(level, level, out leftFactor, out rightFactor, Calibration.Source.RMS, StimulusCollectionRenderer.cachedSafetyLimit);

            switch(channel)
            {
                case AudioChannel.Left:
                    rightFactor = 0.0;
                    break;
                case AudioChannel.Right:
                    leftFactor = 0.0;
                    break;
                case AudioChannel.Both:
                    break;
                default:
                    Debug.LogError("Unexpected AudioChannel: " + channel);
                    break;
            }

            clipPlayer.SetStream(PreBuiltNoiseLibrary.GetContinuousRefClip(leftFactor, rightFactor));
        }

        public static void Play(double level, AudioChannel channel = AudioChannel.Both)
        {
            instance._Play(level, channel);
        }

        public static void Stop()
        {
            instance.clipPlayer.Stop();
        }

        public static void Clear()
        {
            instance.clipPlayer.Clear();
        }

        private void _Play(double level, AudioChannel channel)
        {
            this.Initialize(level, channel);

            clipPlayer.Play();
        }
    }

    public static class PreBuiltNoiseLibrary
    {
        private const string FILE_ADDRESS = "http://downloads.example/noisefiles/Modules/TEN+noise+HDA-200.wav";
        private const string MODULE_DIRECTORY = "Modules";
        private const string TEN_MODULE_DIRECTORY = "PreBuiltNoise";
        private const string TEN_FILE_NAME = "TEN noise HDA-200.wav";

        private static string moduleDir = "";

        private static bool _initialized = false;

        public static void Initialize()
        {
            // Runs once; later calls keep moduleDir as first set.
            if(_initialized) { return; }
            _initialized = true;

            moduleDir = DataManagement.PathForDataSubDirectory(MODULE_DIRECTORY, TEN_MODULE_DIRECTORY);

            DeleteOldBundles();
        }

		/// <summary>
		/// Removes whatever file sits at the download path, so GetTENAvailable reports false and
		/// DownloadTEN will run again.
		/// </summary>
		public static void DeleteFailedStub()
		{
            string fileName = Path.Combine(moduleDir, TEN_FILE_NAME);

			if(File.Exists(fileName))
				File.Delete(fileName);
		}

        public static void DeleteOldBundles()
        {
            string bundleFileName = Path.Combine(moduleDir, "tenoise");

            if(File.Exists(bundleFileName))
                File.Delete(bundleFileName);
        }

        public static void DownloadTEN(Action<object, AsyncCompletedEventArgs> callback)
        {
			string fileName = Path.Combine(moduleDir, TEN_FILE_NAME);

			// An existing file blocks the download, so DeleteFailedStub must run before the file
			// can be fetched again.
			if (File.Exists(fileName))
			{
				Debug.LogError("Tried to download exiting file: " + fileName);

				return;
			}

			WebClient webClient = new WebClient();
            // Handlers run in subscription order: the caller's callback first, then the client is
            // disposed.
            webClient.DownloadFileCompleted += callback.Invoke;
            webClient.DownloadFileCompleted += (s, e) => webClient.Dispose();
            webClient.DownloadFileAsync(new Uri(FILE_ADDRESS), fileName);
		}

        public static bool GetTENAvailable()
        {
            return File.Exists(Path.Combine(moduleDir, TEN_FILE_NAME));
        }

        private static float[] rawNoiseSamples;

        private static void CheckLoadRawSamples()
        {
            // Loaded once and kept in a static field for later calls; a missing file is logged and
            // leaves the field null.
            if(rawNoiseSamples == null)
            {
                string fileName = Path.Combine(moduleDir, TEN_FILE_NAME);

				if (!File.Exists(fileName))
				{
					Debug.LogError("TENoise file doesn't exist: " + fileName);

					return;
				}

				WaveEncoding.LoadFile(fileName, out _, out rawNoiseSamples);

				rawNoiseSamples.NormalizeRMSMono();
			}
        }

        public static void FillBuffer(float[] buffer)
        {
            CheckLoadRawSamples();

            // The start index is always even; e.g. 1000 samples and a 200-sample buffer give 2 ×
            // CustomRandom.Next(0, 400).
            int startIndex = 2 * CustomRandom.Next(0, (rawNoiseSamples.Length - buffer.Length) / 2);
            Array.Copy(rawNoiseSamples, startIndex, buffer, 0, buffer.Length);
        }

        public static BGC.Audio.CrossFadingRefClip GetContinuousRefClip(double leftFactor, double rightFactor)
        {
            CheckLoadRawSamples();

            return new BGC.Audio.CrossFadingRefClip(rawNoiseSamples, leftFactor, rightFactor);
        }
    }
}
