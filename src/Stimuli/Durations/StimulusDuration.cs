/*
 * Defines three timing slots, stimulus, interstimulus and intertrial, each returning seconds, plus
 * three selectable ways to set the stimulus duration. Every implementation takes milliseconds from
 * its display fields and multiplies by 0.001, so a 500 ms entry returns 0.5. The fixed and
 * controlled forms pass the target flag to GetValue, so target and standard may differ. The roving
 * form returns one drawn value for both.
 */
namespace Stimuli
{
    [PropertyGroupTitle("Stimulus Duration", "")]
    public interface IStimulusDuration : IPropertyGroup
    {
        /// <summary>
        /// Duration of the target or standard interval, in seconds.
        /// </summary>
        double GetStimulusDuration(bool target);
    }

    /// <summary>
    /// This is a separate interface from IIntertrialInterval even though both have the same shape,
    /// so each appears as its own titled property group.
    /// </summary>
    [PropertyGroupTitle("Interstimulus Duration", "")]
    public interface IInterStimulusDuration : IPropertyGroup
    {
        /// <summary>In seconds.</summary>
        double GetDuration();
    }

    [PropertyGroupTitle("Intertrial Interval", "")]
    public interface IIntertrialInterval : IPropertyGroup
    {
        /// <summary>In seconds.</summary>
        double GetDuration();
    }

    /// <summary>
    /// The field names here are plain strings, so they must be kept in step with the property names
    /// by hand.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Duration", 500.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Duration", 500.0, 0, 10000, "ms")]
    public class FixedStimulusDuration : SimpleDoubleValueStore, IStimulusDuration
    {
        /// <summary>
        /// Entered in milliseconds, returned in seconds.
        /// </summary>
        double IStimulusDuration.GetStimulusDuration(bool target) => 0.001 * GetValue(target);
    }

    /// <summary>
    /// Draws once per trial by default. The default bounds of 400 to 600 ms are the 500 ms central
    /// value plus or minus the 100 ms radius.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Duration Lower Bound", 400.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("UpperBound", "Duration Upper Bound", 600.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("CentralValue", "Duration Central Value", 500.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Duration Roving Radius", 100.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Duration Roving Radial Factor", 2.0, 1, 100000, "")]
    public class RovingStimulusDuration : RandomizingDoubleProperty, IStimulusDuration
    {
        /// <summary>
        /// Target and standard share the roved duration.
        /// </summary>
        double IStimulusDuration.GetStimulusDuration(bool target) => 0.001 * DoubleValue;
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    [DoubleFieldDisplay("BaseValue", "Base Duration", 500.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Duration", 0.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Duration", 10.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Duration", 2000.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Duration", 500.0, 0, 10000, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1, 100000, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1, 100000, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 20.0, 0, 10000, "ms")]
    public class ControlledStimulusDuration : ControlledDoubleProperty, IStimulusDuration
    {
        /// <summary>
        /// The target follows the controlled step and the standard uses StandardValue.
        /// </summary>
        double IStimulusDuration.GetStimulusDuration(bool target) => 0.001 * GetValue(target);
    }
}
