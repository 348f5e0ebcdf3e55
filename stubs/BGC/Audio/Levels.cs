// Replacement for the maker's tools library (BGC.Audio): level calibration, level-to-amplitude conversion and the reference noise clip.
using System;
using System.Collections.Generic;

namespace BGC.Audio
{
    /// <summary>
    /// The calibration of the output: the sound level (dB SPL) at which a signal of RMS 1 plays.
    /// There is no device to measure here, so the reference is a fixed nominal value.
    /// </summary>
    public static class Calibration
    {
        public enum Source
        {
            /// <summary>Levels refer to the RMS of the signal.</summary>
            RMS = 0
        }

        /// <summary>Level, in dB SPL, of a signal of RMS 1 played with factor 1.</summary>
        public const double FullScaleLevel = 110.0;

        /// <summary>Highest level, in dB SPL, played while the safety limit is on.</summary>
        public const double SafetyLimitLevel = 90.0;

        /// <summary>Set when the calibration must be done again; the menu prompts and clears it.</summary>
        public static bool RecalibrationNeeded { get; set; }

        internal static double GetLevelOffset(Source source) => FullScaleLevel;
    }

    public static class Normalization
    {
        /// <summary>
        /// Gives the factors that make a signal of RMS 1 play at the given left and right levels
        /// (dB SPL); with the safety limit on, a level above Calibration.SafetyLimitLevel is held at it.
        /// </summary>
        public static void GetAmplitudeFactors(
            double levelLeft,
            double levelRight,
            out double factorLeft,
            out double factorRight,
            Calibration.Source source = Calibration.Source.RMS,
            bool safetyLimit = true)
        {
            factorLeft = GetAmplitudeFactor(levelLeft, source, safetyLimit);
            factorRight = GetAmplitudeFactor(levelRight, source, safetyLimit);
        }

        private static double GetAmplitudeFactor(double level, Calibration.Source source, bool safetyLimit)
        {
            if (safetyLimit)
            {
                level = Math.Min(level, Calibration.SafetyLimitLevel);
            }

            return Math.Pow(10.0, (level - Calibration.GetLevelOffset(source)) / 20.0);
        }
    }

    /// <summary>
    /// Endless stereo noise made from a mono sample buffer played in a loop, each pass cross-faded
    /// into the next over its seam, scaled by a factor per channel.
    /// </summary>
    public class CrossFadingRefClip : BGCStream
    {
        private const int FadeSamples = 2048;

        private readonly float[] samples;
        private readonly double leftFactor;
        private readonly double rightFactor;
        private readonly int fade;
        private readonly int period;
        private int position;

        public CrossFadingRefClip(float[] samples, double leftFactor, double rightFactor)
        {
            this.samples = samples;
            this.leftFactor = leftFactor;
            this.rightFactor = rightFactor;
            fade = Math.Min(FadeSamples, samples.Length / 2);
            period = samples.Length - fade;
        }

        public override int Channels => 2;
        public override int ChannelSamples => int.MaxValue;

        public override int Read(float[] data, int offset, int count)
        {
            int frames = count / 2;
            for (int f = 0; f < frames; f++)
            {
                double value = 0.0;
                if (period > 0)
                {
                    value = samples[position];
                    if (position < fade)
                    {
                        // Equal-power fade from the buffer's tail into its head.
                        double x = 0.5 * Math.PI * (position + 0.5) / fade;
                        value = value * Math.Sin(x) + samples[period + position] * Math.Cos(x);
                    }

                    position = (position + 1) % period;
                }

                data[offset + 2 * f] = (float)(leftFactor * value);
                data[offset + 2 * f + 1] = (float)(rightFactor * value);
            }

            return frames * 2;
        }

        public override void Reset() => position = 0;

        public override IEnumerable<double> GetChannelRMS()
        {
            double sum = 0;
            foreach (float x in samples)
            {
                sum += x * x;
            }

            double rms = Math.Sqrt(sum / Math.Max(1, samples.Length));
            return new[] { rms * Math.Abs(leftFactor), rms * Math.Abs(rightFactor) };
        }
    }
}
