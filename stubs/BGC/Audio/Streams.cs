// Replacement for the maker's tools library (BGC.Audio): the stream interface, plain clips and shared audio types and enums.
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Mathematics;

namespace BGC.Audio
{
    /// <summary>
    /// A readable sound: interleaved float samples of Channels channels. An endless stream reports
    /// int.MaxValue for ChannelSamples and TotalSamples.
    /// </summary>
    public interface IBGCStream
    {
        int Channels { get; }
        int TotalSamples { get; }
        int ChannelSamples { get; }
        float SamplingRate { get; }

        /// <summary>Reads up to count interleaved samples; returns how many were read (0 at the end).</summary>
        int Read(float[] data, int offset, int count);
        void Reset();
        IEnumerable<double> GetChannelRMS();
    }

    public enum AudioChannel
    {
        Left = 0,
        Right = 1,
        Both = 2
    }

    /// <summary>The preview's plots; the renderer draws the ones before Histogram.</summary>
    public enum PlotType
    {
        LimitedSpectrogram = 0,
        Spectrogram,
        Waveform,
        Envelope,
        PowerSpectralDensity,
        Histogram
    }

    public static class PlotTypeExtensions
    {
        public static string ToDisplayName(this PlotType plotType)
        {
            switch (plotType)
            {
                case PlotType.LimitedSpectrogram: return "Limited Spectrogram";
                case PlotType.Spectrogram: return "Spectrogram";
                case PlotType.Waveform: return "Waveform";
                case PlotType.Envelope: return "Envelope";
                case PlotType.PowerSpectralDensity: return "Power Spectral Density";
                case PlotType.Histogram: return "Histogram";
                default: return plotType.ToString();
            }
        }
    }

    /// <summary>How a transform reports the RMS of its output.</summary>
    public enum TransformRMSBehavior
    {
        /// <summary>The output reports the RMS of its input, e.g. so a gap does not raise the level.</summary>
        RMSUnchanged = 0,
        Recalculate
    }

    public static class AudioChannelExtensions
    {
        public static string ToPresentationName(this AudioChannel channel)
        {
            switch (channel)
            {
                case AudioChannel.Left: return "Left";
                case AudioChannel.Right: return "Right";
                case AudioChannel.Both: return "Both";
                default: return channel.ToString();
            }
        }
    }

    /// <summary>One tone of a carrier: a frequency with a complex amplitude (magnitude and phase).</summary>
    public readonly struct ComplexCarrierTone
    {
        public readonly double frequency;
        public readonly Complex64 amplitude;

        public ComplexCarrierTone(double frequency, Complex64 amplitude)
        {
            this.frequency = frequency;
            this.amplitude = amplitude;
        }

        public ComplexCarrierTone(double frequency) : this(frequency, 1.0) { }
    }

    /// <summary>Common base of the library's streams.</summary>
    public abstract class BGCStream : IBGCStream
    {
        public const float StandardSamplingRate = 44100f;

        public abstract int Channels { get; }
        public abstract int ChannelSamples { get; }
        public virtual int TotalSamples => ChannelSamples == int.MaxValue ? int.MaxValue : Channels * ChannelSamples;
        public virtual float SamplingRate => StandardSamplingRate;

        public abstract int Read(float[] data, int offset, int count);
        public abstract void Reset();
        public virtual IEnumerable<double> GetChannelRMS() => this.CalculateRMS();
    }

    /// <summary>A sound held in memory as interleaved samples.</summary>
    public class SimpleAudioClip : BGCStream
    {
        public float[] Samples { get; }
        private readonly int channels;
        private readonly float samplingRate;
        private int position;

        public SimpleAudioClip(float[] samples, int channels) : this(samples, channels, StandardSamplingRate) { }

        public SimpleAudioClip(float[] samples, int channels, float samplingRate)
        {
            Samples = samples;
            this.channels = channels;
            this.samplingRate = samplingRate;
        }

        public override int Channels => channels;
        public override int ChannelSamples => Samples.Length / channels;
        public override int TotalSamples => Samples.Length;
        public override float SamplingRate => samplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            int read = Math.Min(count, Samples.Length - position);
            Array.Copy(Samples, position, data, offset, read);
            position += read;
            return read;
        }

        public override void Reset() => position = 0;

        public override IEnumerable<double> GetChannelRMS()
        {
            double[] sums = new double[channels];
            for (int i = 0; i < Samples.Length; i++)
            {
                sums[i % channels] += Samples[i] * Samples[i];
            }

            int n = Math.Max(1, ChannelSamples);
            return sums.Select(x => Math.Sqrt(x / n)).ToArray();
        }
    }

    public static class StreamExtensions
    {
        /// <summary>Duration in seconds.</summary>
        public static double Duration(this IBGCStream stream) => stream.ChannelSamples / (double)stream.SamplingRate;

        /// <summary>Reads the whole stream from its start, then rewinds it.</summary>
        internal static float[] ReadAll(this IBGCStream stream)
        {
            if (stream.ChannelSamples == int.MaxValue)
            {
                throw new InvalidOperationException("Cannot read the whole of an endless stream");
            }

            stream.Reset();
            float[] samples = new float[stream.TotalSamples];
            int total = 0, read;
            while (total < samples.Length && (read = stream.Read(samples, total, samples.Length - total)) > 0)
            {
                total += read;
            }

            stream.Reset();
            if (total < samples.Length)
            {
                Array.Resize(ref samples, total);
            }

            return samples;
        }

        /// <summary>Channel RMS measured by reading the whole stream.</summary>
        internal static IEnumerable<double> CalculateRMS(this IBGCStream stream) =>
            new SimpleAudioClip(stream.ReadAll(), stream.Channels).GetChannelRMS();
    }
}
