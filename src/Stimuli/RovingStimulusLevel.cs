/*
 * Supplies a single, non-dichotic roving level taken from the DoubleValue of the
 * RandomizingDoubleProperty base. The defaults set bounds of 47 and 53 dB around a 50 dB centre
 * with a 3 dB radius, and GenerationFrequency defaults to Interval.
 */
using UnityEngine;

namespace Stimuli
{
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Interval, nameof(GenFreq123))]
    [DoubleFieldDisplay(nameof(LowerBound),      "Presentation Level Lower Bound",      47, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(UpperBound),      "Presentation Level Upper Bound",      53, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(CentralValue),    "Presentation Level Central Value",    50, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(RovingRadius),    "Presentation Level Roving Radius",     3,    0, 200, "dB" )]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Presentation Level Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingStimulusLevel : RandomizingDoubleProperty, IStimulusLevel
    {
        /// <summary>
        /// Only this accessor exposes the roved value; GetStimulusLevels returns NaN for both ears.
        /// </summary>
        double IStimulusLevel.GetStimulusLevel()
            => DoubleValue;

        bool IStimulusLevel.IsDichotic()
            => false;

        (double, double) IStimulusLevel.GetStimulusLevels()
            => (double.NaN, double.NaN);
    }
}
