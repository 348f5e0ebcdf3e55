/*
 * Stores a fixed digit count, 3 by default within 1 to 20, returned as stored.
 */
namespace Stimuli.DigitSequence
{
    [IntFieldDisplay("Value", "Digit Count", 3,1,20, "digits")]
    public class FixedDigitCount : SimpleValueStore<int>, IDigitCount
    {
        int IDigitCount.GetDigitCount() { return Value; }
    }
}
