/*
 * Stores a fixed gap between digits in milliseconds and returns it in seconds: 500 gives 0.5.
 */
namespace Stimuli.DigitSequence
{
    [DoubleFieldDisplay("Value", "Duration", 500,0,10000, "ms")]
    public class FixedInterDigitInterval : SimpleValueStore<double>, IInterDigitInterval
    {
        double IInterDigitInterval.GetDuration() { return .001 * Value; }
    }
}
