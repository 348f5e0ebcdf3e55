/*
 * Supplies a digit count driven by the controlled integer property, starting at 3 and limited to 1
 * to 20 digits; GetDigitCount returns its current value.
 */
using UnityEngine;
namespace Stimuli.DigitSequence
{
    [IntFieldDisplay("BaseValue", "Base Digit Count", 3, 1, 20, "digits")]
    [IntFieldDisplay("Min", "Minimum Digit Count", 1, 1, 20, "digits")]
    [IntFieldDisplay("Max", "Maximum Digit Count", 20, 1, 20, "digits")]
    public class ControlledDigitCount : ControlledSimpleIntProperty, IDigitCount
    {
        int IDigitCount.GetDigitCount() { return GetValue(); }
    }
}
