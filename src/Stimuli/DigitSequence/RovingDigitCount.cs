/*
 * Supplies a randomized digit count with defaults from 2 to 4 around a central 3 with radius 1,
 * regenerated per trial by default; GetDigitCount returns the base property's current IntValue.
 */
namespace Stimuli.DigitSequence
{
    [EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [IntFieldDisplay("LowerBound", "Digit Count Lower Bound", 2,1,20, "digits")]
    [IntFieldDisplay("UpperBound", "Digit Count Upper Bound", 4,1,20, "digits")]
    [IntFieldDisplay("CentralValue", "Digit Count Central Value", 3,1,20, "digits")]
    [IntFieldDisplay("RovingRadius", "Digit Count Roving Radius", 1,0,20,"digits")]
    public class RovingDigitCount : RandomizingIntProperty, IDigitCount
    {
        int IDigitCount.GetDigitCount() { return IntValue; }
    }
}
