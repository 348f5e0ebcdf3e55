// Replacement for the maker's tools library (BGC.Audio): the clip player, standing in for the audio device.
using System;
using UnityEngine;

namespace BGC.Audio
{
    /// <summary>
    /// Plays a stream without making a sound: each frame it consumes Time.deltaTime worth of the
    /// stream's samples, so playback takes the stream's real duration, and it reports the end.
    /// </summary>
    public class BGCClipPlayer : MonoBehaviour
    {
        private IBGCStream stream;
        private float[] buffer = new float[0];
        private double pendingFrames;

        public bool IsPlaying { get; private set; }

        /// <summary>Raised when a stream plays to its end, or on Stop(true) while playing.</summary>
        public event Action PlaybackEnded;

        /// <summary>Sets the stream and starts playing it.</summary>
        public void PlayStream(IBGCStream stream)
        {
            SetStream(stream);
            Play();
        }

        /// <summary>Sets the stream to play, stopping any current playback without reporting it.</summary>
        public void SetStream(IBGCStream stream)
        {
            Stop(false);
            this.stream = stream;
        }

        public void Play()
        {
            if (stream == null)
            {
                Debug.LogError("BGCClipPlayer has no stream to play");
                return;
            }

            pendingFrames = 0;
            IsPlaying = true;
        }

        /// <summary>Stops playback; reports the end to listeners when notify is set and it was playing.</summary>
        public void Stop(bool notify = true)
        {
            bool wasPlaying = IsPlaying;
            IsPlaying = false;
            if (wasPlaying && notify)
            {
                PlaybackEnded?.Invoke();
            }
        }

        /// <summary>Stops without reporting and drops the stream.</summary>
        public void Clear()
        {
            Stop(false);
            stream = null;
        }

        private void Update()
        {
            if (!IsPlaying)
            {
                return;
            }

            pendingFrames += Time.deltaTime * stream.SamplingRate;
            int frames = (int)pendingFrames;
            pendingFrames -= frames;

            int count = frames * stream.Channels;
            if (buffer.Length < count)
            {
                buffer = new float[count];
            }

            int total = 0, read = 1;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }

            if (read == 0)
            {
                IsPlaying = false;
                PlaybackEnded?.Invoke();
            }
        }
    }
}
