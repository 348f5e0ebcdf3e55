/*
 * Randomized change in hertz taken from the inherited DoubleValue; defaults are bounds 10–40 Hz,
 * central 20 Hz, radius 10 Hz, radial factor 2 and generation frequency Interval.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Frequency Change Lower Bound", 10.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Frequency Change Upper Bound", 40.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Frequency Change Central Value", 20.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Frequency Change Roving Radius", 10.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Frequency Change Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingFrequencyChangeDelta : RandomizingDoubleProperty, IFrequencyChangeDelta {

        /// <summary>
        /// The target flag is ignored, so target and standard read the same current value.
        /// </summary>
        double IFrequencyChangeDelta.GetFrequencyChangeDelta(bool target) {
            return DoubleValue;
        }
    }
}
