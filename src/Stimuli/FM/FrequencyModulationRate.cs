/*
 * Offers controlled, fixed and roving sources for the frequency-modulation rate in hertz behind
 * IFrequencyModulationRate, mirroring the range sources. Controlled and fixed forward the target
 * flag to GetValue. Roving returns DoubleValue whatever the flag, so target and reference
 * intervals share the rate it last drew.
 */
using Stimuli.UI;

namespace Stimuli.FM {
	[InputFields.DoubleFieldDisplay("BaseValue", "Base Modulation Rate", 2, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Rate", 0, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("Min", "Minimum Modulation Rate", 0, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("Max", "Maximum Modulation Rate", 10000, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 0, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100000)]
	[InputFields.DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100000)]
	[InputFields.DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100000, "Hz")]
	public class ControlledFrequencyModulationRate : ControlledDoubleProperty, IFrequencyModulationRate {
		/// <summary>
		/// The renderer treats a rate of 0 returned here as no modulation: it substitutes rate 1
		/// and range 0 rather than dividing by zero.
		/// </summary>
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target) => GetValue(target);
	}

	[InputFields.DoubleFieldDisplay("Value", "Modulation Rate", 2, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Modulation Rate", 2, 0, 100000, "Hz")]
	public class FixedFrequencyModulationRate : SimpleDoubleValueStore, IFrequencyModulationRate {
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target) => GetValue(target);
	}

	[InputFields.EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
	[InputFields.DoubleFieldDisplay("LowerBound", "Modulation Rate Lower Bound", 1, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("UpperBound", "Modulation Rate Upper Bound", 4, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("CentralValue", "Modulation Rate Central Value", 2, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("RovingRadius", "Modulation Rate Roving Radius", 1, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("RovingRadialFactor", "Modulation Rate Roving Radial Factor", 2, 1, 100000)]
	public class RovingFrequencyModulationRate : RandomizingDoubleProperty, IFrequencyModulationRate {
		/// <summary>
		/// Because the flag is ignored, this variant cannot make target and reference differ in
		/// rate; only the drawn value changes between draws.
		/// </summary>
		double IFrequencyModulationRate.GetFrequencyModulationRate(bool target) => DoubleValue;
	}
}
