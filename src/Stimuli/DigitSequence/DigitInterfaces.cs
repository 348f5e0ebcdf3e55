/*
 * Property groups that give a digit sequence its digit count and its inter-digit interval, the
 * interval in seconds.
 */
namespace Stimuli.DigitSequence
{
    [PropertyGroupTitle("Digit Count", "")]
    public interface IDigitCount : IPropertyGroup
    {
        int GetDigitCount();
    }

    [PropertyGroupTitle("Inter-Digit Interval", "")]
    public interface IInterDigitInterval : IPropertyGroup
    {
        /// <summary>In seconds.</summary>
        double GetDuration();
    }
}
