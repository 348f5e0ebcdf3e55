// Replacement for the maker's tools library (BGC.Audio.Windowing): window ramp shapes.
using System;

namespace BGC.Audio.Windowing
{
    public enum Function
    {
        Hamming = 0,
        Sine
    }

    public static class WindowFunctions
    {
        /// <summary>Rising half of the window: the gain at sample <paramref name="sample"/> of a ramp of <paramref name="rampSamples"/>.</summary>
        public static double Ramp(Function function, int sample, int rampSamples)
        {
            double x = (sample + 0.5) / rampSamples;
            switch (function)
            {
                case Function.Hamming: return 0.54 - 0.46 * Math.Cos(Math.PI * x);
                case Function.Sine: return Math.Sin(0.5 * Math.PI * x);
                default: throw new ArgumentException($"Unexpected window function: {function}");
            }
        }
    }
}
