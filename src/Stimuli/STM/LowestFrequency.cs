/*
 * Provides the lowest frequency passed to the STM clip. The fixed provider returns the inherited
 * GetValue for target or standard, with both defaulting to 250 Hz. The roving provider returns its
 * current random DoubleValue for both, with defaults of bounds 200–300 Hz, central 200 Hz, radius
 * 50 Hz, radial factor 2 and Interval generation.
 */
namespace Stimuli.STM {
    [DoubleFieldDisplay("Value", "Lowest Frequency", 250.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Lowest Frequency", 250.0, 0.0, 100000.0, "Hz")]
    public class FixedLowestFrequency : SimpleDoubleValueStore, ILowestFrequency {

        double ILowestFrequency.GetLowestFrequency(bool target) {
            return GetValue(target);
        }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Lowest Frequency Lower Bound", 200.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Lowest Frequency Upper Bound", 300.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Lowest Frequency Central Value", 200.0, 1.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Lowest Frequency Roving Radius", 50.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Lowest Frequency Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingLowestFrequency : RandomizingDoubleProperty, ILowestFrequency {

        double ILowestFrequency.GetLowestFrequency(bool target) {
            return DoubleValue;
        }
    }
}
