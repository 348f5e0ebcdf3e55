/*
 * Turns a center frequency into a (low, high) pair of band edges in one of four ways: a fixed or
 * roving width, measured in octaves or in hertz. The exponential forms spread the band
 * geometrically around the center, and the linear forms spread it arithmetically. The roving forms
 * read the width from the RandomizingDoubleProperty base's DoubleValue instead of a stored Value.
 */
using System;
using UnityEngine;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Fixed (Exponential)")]
    [DoubleFieldDisplay(nameof(Value), "Bandwidth", 2.0, 0, 1000, "octaves")]
    public class FixedExponentialBandwidth : SimpleValueStore<double>, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // Half the octave width goes on each side. For 2 octaves the width factor is 2, so a
            // 1000 Hz center gives (500, 2000), a 4:1 ratio; 0 octaves gives (center, center).
            var width = Math.Pow(2, 0.5 * Value);
            return (centerFreq / width, centerFreq * width);
        }        
    }


    [PropertyChoiceTitle("Fixed (Linear)")]
    [DoubleFieldDisplay(nameof(Value), "Bandwidth", 200, 0, 100000, "Hz")]
    public class FixedLinearBandwidth : SimpleValueStore<double>, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // For 200 Hz and a 1000 Hz center the band is (900, 1100). Nothing clamps the low
            // edge, so a width more than twice the center gives a negative value.
            var halfwidth = 0.5*Value;
            return (centerFreq - halfwidth, centerFreq + halfwidth);
        }        
    }


    [PropertyChoiceTitle("Roving (Exponential)")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Interval, nameof(GenFreq123))]
    [DoubleFieldDisplay(nameof(LowerBound),      "Bandwidth Lower Bound",     0.5, 0, 100000, "octaves")]
    [DoubleFieldDisplay(nameof(UpperBound),      "Bandwidth Upper Bound",     4.0, 0, 100000, "octaves")]
    [DoubleFieldDisplay(nameof(CentralValue),    "Bandwidth Central Value",   1.0, 0, 100000, "octaves")]
    [DoubleFieldDisplay(nameof(RovingRadius),    "Bandwidth Roving Radius",   0.0, 0, 100000, "octaves")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Bandwidth Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingExponentialBandwidth : RandomizingDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // Same octave-to-ratio math as FixedExponentialBandwidth, applied to the current
            // DoubleValue.
            var width = Math.Pow(2, 0.5 * DoubleValue);
            return (centerFreq / width, centerFreq * width);
        }        
    }


    [PropertyChoiceTitle("Roving (Linear)")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Interval, nameof(GenFreq123))]
    [DoubleFieldDisplay(nameof(LowerBound),      "Bandwidth Lower Bound",    100, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(UpperBound),      "Bandwidth Upper Bound",    400, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(CentralValue),    "Bandwidth Central Value",  200, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadius),    "Bandwidth Roving Radius",  100, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Bandwidth Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingLinearBandwidth : RandomizingDoubleProperty, IBandwidth
    {
        (double, double) IBandwidth.GetRange(double centerFreq)
        {
            // Same arithmetic split as FixedLinearBandwidth, using the current DoubleValue.
            var halfwidth = 0.5 * DoubleValue;
            return (centerFreq - halfwidth, centerFreq + halfwidth);
        }        
    }
}
