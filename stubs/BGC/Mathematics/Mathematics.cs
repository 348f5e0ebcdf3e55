// Replacement for the maker's tools library (BGC.Mathematics): complex numbers, FFT, random numbers and small math helpers.
using System;
using System.Threading;

namespace BGC.Mathematics
{
    /// <summary>A complex number of two doubles.</summary>
    public readonly struct Complex64
    {
        public readonly double Real;
        public readonly double Imaginary;

        public Complex64(double real, double imaginary)
        {
            Real = real;
            Imaginary = imaginary;
        }

        public double Magnitude => Math.Sqrt(Real * Real + Imaginary * Imaginary);
        public double MagnitudeSquared => Real * Real + Imaginary * Imaginary;

        public static Complex64 FromPolarCoordinates(double magnitude, double phase) =>
            new Complex64(magnitude * Math.Cos(phase), magnitude * Math.Sin(phase));

        /// <summary>The real part of this number rotated by angle: Re(this * e^(i*angle)).</summary>
        public double RealRotation(double angle) => Real * Math.Cos(angle) - Imaginary * Math.Sin(angle);

        public static Complex64 operator *(Complex64 a, double b) => new Complex64(a.Real * b, a.Imaginary * b);
        public static implicit operator Complex64(double real) => new Complex64(real, 0);
    }

    /// <summary>In-place radix-2 fast Fourier transform.</summary>
    public static class Fourier
    {
        public static void Forward(Complex64[] samples) => Transform(samples, -1);

        /// <summary>Inverse transform, scaled by 1/N so that Inverse(Forward(x)) == x.</summary>
        public static void Inverse(Complex64[] samples)
        {
            Transform(samples, 1);
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] *= 1.0 / samples.Length;
            }
        }

        private static void Transform(Complex64[] x, int sign)
        {
            int n = x.Length;
            if ((n & (n - 1)) != 0)
            {
                throw new ArgumentException($"FFT length must be a power of two: {n}");
            }

            // Works on plain arrays, in bit-reversed order, with one table of twiddle factors.
            double[] re = new double[n], im = new double[n];
            for (int i = 0, j = 0; i < n; i++)
            {
                re[j] = x[i].Real;
                im[j] = x[i].Imaginary;
                int bit = n >> 1;
                for (; bit > 0 && (j & bit) != 0; bit >>= 1)
                {
                    j ^= bit;
                }
                j |= bit;
            }

            double[] cos = new double[n / 2], sin = new double[n / 2];
            for (int k = 0; k < n / 2; k++)
            {
                cos[k] = Math.Cos(2 * Math.PI * k / n);
                sin[k] = sign * Math.Sin(2 * Math.PI * k / n);
            }

            for (int len = 2; len <= n; len <<= 1)
            {
                int half = len / 2, stride = n / len;
                for (int i = 0; i < n; i += len)
                {
                    for (int k = 0; k < half; k++)
                    {
                        int a = i + k, b = a + half;
                        double wr = cos[k * stride], wi = sin[k * stride];
                        double vr = re[b] * wr - im[b] * wi;
                        double vi = re[b] * wi + im[b] * wr;
                        re[b] = re[a] - vr;
                        im[b] = im[a] - vi;
                        re[a] += vr;
                        im[a] += vi;
                    }
                }
            }

            for (int i = 0; i < n; i++)
            {
                x[i] = new Complex64(re[i], im[i]);
            }
        }
    }

    public static class FrequencyDomain
    {
        public const double SamplingRate = 44100.0;

        /// <summary>
        /// Frequency of bin <paramref name="sample"/> of a complex transform of
        /// <paramref name="sampleCount"/> bins; bins above the middle are negative frequencies.
        /// </summary>
        public static double GetComplexSampleFrequency(int sampleCount, int sample)
        {
            if (sample > sampleCount / 2)
            {
                sample -= sampleCount;
            }

            return sample * SamplingRate / sampleCount;
        }
    }

    public static class GeneralMath
    {
        public static double Lerp(this double initial, double final, double t) => initial + (final - initial) * t;

        public static double Clamp01(this double value) => Math.Max(0.0, Math.Min(1.0, value));
    }

    /// <summary>A process-wide random source that is safe to call from any thread.</summary>
    public static class CustomRandom
    {
        private static readonly System.Random seeder = new System.Random();
        private static readonly ThreadLocal<System.Random> random = new ThreadLocal<System.Random>(() =>
        {
            lock (seeder)
            {
                return new System.Random(seeder.Next());
            }
        });

        public static int Next() => random.Value.Next();
        public static int Next(int minValue, int maxValue) => random.Value.Next(minValue, maxValue);
    }
}
