/*
 * Supplies a randomized inter-digit gap set in milliseconds, by default 300 to 700 around a
 * central 500 with radius 200 and regenerated per trial; GetDuration converts the current value to
 * seconds, so 650 becomes 0.65.
 */
namespace Stimuli.DigitSequence
{
    [EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq023")]
    [DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 300,0,10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 700,0,10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Duration Central Value", 500,0,10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 200,0,10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingInterDigitInterval : RandomizingDoubleProperty, IInterDigitInterval
    {
        double IInterDigitInterval.GetDuration() { return .001 * DoubleValue; }
    }
}
