// Replacement for the maker's tools library (BGC.Audio.AnalyticStreams): analytic signal and Hilbert envelope.
using System;
using BGC.Mathematics;

namespace BGC.Audio.AnalyticStreams
{
    /// <summary>A complex (analytic) mono signal: the input plus i times its Hilbert transform.</summary>
    public class AnalyticStream
    {
        public Complex64[] Samples { get; }
        public float SamplingRate { get; }

        public AnalyticStream(Complex64[] samples, float samplingRate)
        {
            Samples = samples;
            SamplingRate = samplingRate;
        }
    }

    public static class AnalyticStreamExtensions
    {
        /// <summary>The analytic signal of a mono stream, computed with one FFT over the whole stream.</summary>
        public static AnalyticStream ToAnalyticStream(this IBGCStream stream)
        {
            if (stream.Channels != 1)
            {
                throw new ArgumentException($"ToAnalyticStream expects a mono stream, not {stream.Channels} channels");
            }

            float[] samples = stream.ReadAll();
            int n = 1;
            while (n < samples.Length)
            {
                n <<= 1;
            }

            Complex64[] spectrum = new Complex64[n];
            for (int i = 0; i < samples.Length; i++)
            {
                spectrum[i] = samples[i];
            }

            Fourier.Forward(spectrum);
            // Positive frequencies doubled, negative ones removed; DC and Nyquist kept.
            for (int i = 1; i < n; i++)
            {
                spectrum[i] *= (i < n / 2) ? 2.0 : (i == n / 2 ? 1.0 : 0.0);
            }

            Fourier.Inverse(spectrum);
            Array.Resize(ref spectrum, samples.Length);
            return new AnalyticStream(spectrum, stream.SamplingRate);
        }

        /// <summary>The magnitude of the analytic signal: the Hilbert envelope, as a mono stream.</summary>
        public static IBGCStream ToEnvelopeStream(this AnalyticStream stream)
        {
            float[] envelope = new float[stream.Samples.Length];
            for (int i = 0; i < envelope.Length; i++)
            {
                envelope[i] = (float)stream.Samples[i].Magnitude;
            }

            return new SimpleAudioClip(envelope, 1, stream.SamplingRate);
        }
    }
}
