/*
 * Sets the presentation level, in dB, for the louder ear and, from it, the softer ear. A
 * louder-ear choice produces an absolute level on its own: fixed, roved or controlled. A
 * softer-ear choice receives that louder level and may use it or ignore it. Only the ratio form
 * depends on it, so callers must resolve the louder level first and pass it in. None of these
 * methods takes a target flag, so both intervals get the same ear levels.
 */
namespace Stimuli
{
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay(nameof(Value), "Louder Ear Level", 60, -100, 200, "dB")]
    public class FixedLouderEarLevel : SimpleValueStore<double>, ILouderEarLevel
    {
        double ILouderEarLevel.GetLevel() => Value;
    }

    /// <summary>
    /// Roves once per interval by default. The default bounds of 57 to 63 dB are the 60 dB central
    /// value plus or minus the 3 dB radius.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Interval, nameof(GenFreq123))]
    [DoubleFieldDisplay(nameof(LowerBound), "Louder Ear Level Lower Bound", 57, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(UpperBound), "Louder Ear Level Upper Bound", 63, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(CentralValue), "Louder Ear Level Central Value", 60, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Louder Ear Level Roving Radius", 3, 0, 200, "dB")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Louder Ear Level Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingLouderEarLevel : RandomizingDoubleProperty, ILouderEarLevel
    {
        double ILouderEarLevel.GetLevel() => DoubleValue;
    }

    /// <summary>
    /// Built on ControlledSimpleDoubleProperty and read through GetValue() with no target flag, so
    /// unlike the controlled duration there is no separate standard value.
    /// </summary>
    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    [DoubleFieldDisplay("BaseValue", "Base Louder Ear Level", 60, -100, 200, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Louder Ear Level", 0, -100, 200, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Louder Ear Level", -20, -100, 200, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Louder Ear Level", 90, -100, 200, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 200, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 200, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 200, "dB")]
    public class ControlledLouderEarLevel : ControlledSimpleDoubleProperty, ILouderEarLevel
    {
        double ILouderEarLevel.GetLevel() => GetValue();
    }

    /// <summary>
    /// The softer ear sits a fixed number of dB below the louder ear: a ratio of levels.
    /// </summary>
    [PropertyChoiceTitle("Ratio")]
    [DoubleFieldDisplay(nameof(Value), "Level Difference", 10, 0, 200, "dB")]
    public class RatioSofterEarLevel : SimpleValueStore<double>, ISofterEarLevel
    {
        /// <summary>
        /// Example: a louder level of 60 dB with the default 10 dB difference gives 50 dB. A roving
        /// or controlled louder level therefore carries the softer ear along with it.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => louderLevel - Value;
    }

    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay(nameof(Value), "Softer Ear Level", 50, -100, 200, "dB")]
    public class FixedSofterEarLevel : SimpleValueStore<double>, ISofterEarLevel
    {
        /// <summary>
        /// Ignores the louder level entirely, so the difference between the ears changes whenever
        /// the louder level roves or is controlled.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => Value;
    }

    /// <summary>
    /// The softer ear is silent: minus infinity dB is an amplitude of 0.
    /// </summary>
    [PropertyChoiceTitle("Disabled")]
    public class DisabledSofterEarLevel : StimulusPropertyGroup, ISofterEarLevel
    {
        /// <summary>
        /// Has no display fields, so it derives from StimulusPropertyGroup instead of a value
        /// store.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => double.NegativeInfinity;
    }

    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Interval, nameof(GenFreq123))]
    [DoubleFieldDisplay(nameof(LowerBound), "Softer Ear Level Lower Bound", 47, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(UpperBound), "Softer Ear Level Upper Bound", 53, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(CentralValue), "Softer Ear Level Central Value", 50, -100, 200, "dB")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Softer Ear Level Roving Radius", 3, 0, 200, "dB")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Softer Ear Level Roving Radial Factor", 2, 1, 100000, "")]
    public class RovingSofterEarLevel : RandomizingDoubleProperty, ISofterEarLevel
    {
        /// <summary>
        /// Roves independently of the louder ear and ignores louderLevel. When both ears rove, the
        /// difference between them varies with each draw. The defaults span 47 to 53 dB.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => DoubleValue;
    }

    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    [DoubleFieldDisplay("BaseValue", "Base Softer Ear Level", 50, -100, 200, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Softer Ear Level", 0, -100, 200, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Softer Ear Level", -20, -100, 200, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Softer Ear Level", 90, -100, 200, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 200, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 200, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 200, "dB")]
    public class ControlledSofterEarLevel : ControlledSimpleDoubleProperty, ISofterEarLevel
    {
        /// <summary>
        /// Like the controlled louder-ear form, this ignores louderLevel and takes no target flag.
        /// </summary>
        double ISofterEarLevel.GetLevel(double louderLevel) => GetValue();
    }
}
