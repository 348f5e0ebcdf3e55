/*
 * Provides fixed, roving and controlled choices for three parameters of a modulated stimulus:
 * modulation depth, a linear value from 0 to 1; temporal rate in Hz; and spectral rate in cycles
 * per octave. Each method only forwards to its base class. The fixed and controlled forms pass the
 * target flag to GetValue, so target and standard may differ, while the roving form returns the
 * single drawn DoubleValue for both. Roving choices default to one draw per interval. Field names
 * are written as string literals, so renaming an inherited property means editing every matching
 * attribute.
 */
namespace Stimuli.STM {
    /// <summary>
    /// The defaults set the target depth to 1 and the standard depth to 0, so by default the two
    /// differ by the whole depth range.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Modulation Depth", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Depth", 0.0, 0.0, 1.0, "")]
    public class FixedModulation : SimpleDoubleValueStore, IModulationDepth {
        double IModulationDepth.GetModulationDepth(bool target) => GetValue(target);
    }

    /// <summary>
    /// The default bounds of 0.5 to 1 match the 0.75 central value plus or minus the 0.25 radius.
    /// Every depth field is confined to 0 to 1, except the radial factor.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Modulation Depth Lower Bound", 0.5, 0.0, 1.0, "")]
    [DoubleFieldDisplay("UpperBound", "Modulation Depth Upper Bound", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("CentralValue", "Modulation Depth Central Value", 0.75, 0.0, 1.0, "")]
    [DoubleFieldDisplay("RovingRadius", "Modulation Depth Roving Radius", 0.25, 0.0, 1.0, "")]
    [DoubleFieldDisplay("RovingRadialFactor", "Modulation Depth Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingModulation : RandomizingDoubleProperty, IModulationDepth {
        /// <summary>
        /// One roved depth is used for both target and standard.
        /// </summary>
        double IModulationDepth.GetModulationDepth(bool target) => DoubleValue;
    }

    /// <summary>
    /// The defaults start the target at depth 0.5 with a 0.1 base step inside a 0 to 1 range, while
    /// the standard field stays at 0.
    /// </summary>
    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    [DoubleFieldDisplay("BaseValue", "Base Modulation Depth", 0.5, 0.0, 1.0, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Depth", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Min", "Minimum Modulation Depth", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("Max", "Maximum Modulation Depth", 1.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("StandardValue", "Standard Modulation Depth", 0.0, 0.0, 1.0, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 1.0, "")]
    public class ControlledModulation : ControlledDoubleProperty, IModulationDepth {
        double IModulationDepth.GetModulationDepth(bool target) => GetValue(target);
    }

    /// <summary>
    /// Target and standard both default to 4 Hz, so with the defaults the rates differ only after
    /// one of them is changed.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Temporal Modulation Rate", 4.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Temporal Modulation Rate", 4.0, 0.0, 1000.0, "Hz")]
    public class FixedTemporalModulationRate : SimpleDoubleValueStore, ITemporalModulationRate {
        double ITemporalModulationRate.GetTemporalModulationRate(bool target) => GetValue(target);
    }

    /// <summary>
    /// The default bounds of 2 to 8 Hz equal the 4 Hz central value divided and multiplied by the
    /// radial factor 2. The central value plus or minus the radius would give only 2 to 6 Hz.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Temporal Modulation Rate Lower Bound", 2.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("UpperBound", "Temporal Modulation Rate Upper Bound", 8.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("CentralValue", "Temporal Modulation Rate Central Value", 4.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadius", "Temporal Modulation Rate Roving Radius", 2.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("RovingRadialFactor", "Temporal Modulation Rate Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingTemporalModulationRate : RandomizingDoubleProperty, ITemporalModulationRate {
        double ITemporalModulationRate.GetTemporalModulationRate(bool target) => DoubleValue;
    }

    /// <summary>
    /// The temporal rate defaults allow 0 to 64 Hz, with a 4 Hz base and a 1 Hz base step. The
    /// standard keeps its own 4 Hz field.
    /// </summary>
    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    [DoubleFieldDisplay("BaseValue", "Base Temporal Modulation Rate", 4.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Temporal Modulation Rate", 0.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Temporal Modulation Rate", 0.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Temporal Modulation Rate", 64.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Temporal Modulation Rate", 4.0, 0.0, 1000.0, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 1.0, 0.0, 1000.0, "Hz")]
    public class ControlledTemporalModulationRate : ControlledDoubleProperty, ITemporalModulationRate {
        double ITemporalModulationRate.GetTemporalModulationRate(bool target) => GetValue(target);
    }

    /// <summary>
    /// As with the temporal rate, target and standard share a default, here 2 cycles per octave.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [DoubleFieldDisplay("Value", "Spectral Modulation Rate", 2.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("StandardValue", "Standard Spectral Modulation Rate", 2.0, 0.0, 100.0, "cyc/oct")]
    public class FixedSpectralModulationRate : SimpleDoubleValueStore, ISpectralModulationRate {
        double ISpectralModulationRate.GetSpectralModulationRate(bool target) => GetValue(target);
    }

    /// <summary>
    /// The default bounds of 1 to 4 cycles per octave equal the central value 2 divided and
    /// multiplied by the radial factor 2. The 1-cycle radius alone would give 1 to 3.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "Spectral Modulation Rate Lower Bound", 1.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("UpperBound", "Spectral Modulation Rate Upper Bound", 4.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("CentralValue", "Spectral Modulation Rate Central Value", 2.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("RovingRadius", "Spectral Modulation Rate Roving Radius", 1.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("RovingRadialFactor", "Spectral Modulation Rate Roving Radial Factor", 2.0, 1.0, 100000.0, "")]
    public class RovingSpectralModulationRate : RandomizingDoubleProperty, ISpectralModulationRate {
        double ISpectralModulationRate.GetSpectralModulationRate(bool target) => DoubleValue;
    }

    /// <summary>
    /// The spectral rate defaults allow 0 to 16 cycles per octave around a 2-cycle base, moving in
    /// 0.5-cycle base steps.
    /// </summary>
    [PropertyChoiceTitle("Controlled", "", ChoiceRenderingModifier.Controlled)]
    [DoubleFieldDisplay("BaseValue", "Base Spectral Modulation Rate", 2.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Spectral Modulation Rate", 0.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("Min", "Minimum Spectral Modulation Rate", 0.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("Max", "Maximum Spectral Modulation Rate", 16.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("StandardValue", "Standard Spectral Modulation Rate", 2.0, 0.0, 100.0, "cyc/oct")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.5, 0.0, 100.0, "cyc/oct")]
    public class ControlledSpectralModulationRate : ControlledDoubleProperty, ISpectralModulationRate {
        double ISpectralModulationRate.GetSpectralModulationRate(bool target) => GetValue(target);
    }
}
