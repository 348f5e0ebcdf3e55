/*
 * Randomized unitless change factor read from the inherited DoubleValue whatever the target flag,
 * so target and standard share the current value. Defaults are bounds 0.1–0.5, central 0.25,
 * radius 0.1, radial factor 1.1 and generation frequency Interval.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Change Factor Lower Bound", 0.1, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("UpperBound", "Change Factor Upper Bound", 0.5, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("CentralValue", "Change Factor Central Value", 0.25, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("RovingRadius", "Change Factor Roving Radius", 0.1, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("RovingRadialFactor", "Change Factor Roving Radial Factor", 1.1, 1.0, 100000.0, "")]
    public class RovingFrequencyChangeFactor : RandomizingDoubleProperty, IFrequencyChangeFactor {

        double IFrequencyChangeFactor.GetFrequencyChangeFactor(bool target) {
            return DoubleValue;
        }
    }
}
