// Replacement for the maker's tools library (BGC.Audio): spectral analysis of streams.
using System;
using System.Linq;
using BGC.Mathematics;

namespace BGC.Audio
{
    public static class PowerSpectralDensity
    {
        /// <summary>Power below this is shown at its level, so silence gives finite decibels.</summary>
        internal const double PowerFloor = 1e-30;

        /// <summary>
        /// Welch estimate of one channel's power spectrum: Hann windows of 2^windowExponent samples
        /// with half overlap. Returns the 2^(windowExponent-1) positive-frequency bins in dB
        /// relative to the highest bin (so the peak is 0), and the peak's own level in dB.
        /// The stream is read from its start and rewound.
        /// </summary>
        public static (double[], double) Decompose(IBGCStream stream, int windowExponent, int channel = 0)
        {
            int size = 1 << windowExponent;
            float[] samples = ReadChannel(stream, channel);
            double[] window = Enumerable.Range(0, size).Select(i => 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / size)).ToArray();
            double[] power = new double[size / 2];
            Complex64[] buffer = new Complex64[size];
            int segments = 0;

            for (int start = 0; segments == 0 || start + size <= samples.Length; start += size / 2)
            {
                for (int i = 0; i < size; i++)
                {
                    buffer[i] = start + i < samples.Length ? samples[start + i] * window[i] : 0.0;
                }

                Fourier.Forward(buffer);
                for (int i = 0; i < power.Length; i++)
                {
                    power[i] += buffer[i].MagnitudeSquared;
                }

                segments++;
            }

            double[] spectrum = power.Select(p => 10 * Math.Log10(Math.Max(p / segments, PowerFloor))).ToArray();
            double upperBound = spectrum.Max();
            for (int i = 0; i < spectrum.Length; i++)
            {
                spectrum[i] -= upperBound;
            }

            return (spectrum, upperBound);
        }

        /// <summary>The samples of one channel, read from the stream's start; the stream is rewound.</summary>
        internal static float[] ReadChannel(IBGCStream stream, int channel)
        {
            float[] all = stream.ReadAll();
            int channels = stream.Channels;
            float[] samples = new float[all.Length / channels];
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] = all[i * channels + channel];
            }

            return samples;
        }
    }
}
