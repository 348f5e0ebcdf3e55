/*
 * Provides three interchangeable sources for the frequency-modulation range in hertz. Each one
 * adapts a generic double property to IFrequencyModulationRange, so the FM renderer can ask for a
 * target or a reference value. The controlled and fixed variants pass the target flag through to
 * GetValue, so they can answer differently for target and reference intervals. The roving variant
 * ignores the flag and returns its current DoubleValue, so both intervals get the same drawn
 * value.
 */
using Stimuli.UI;
using System;

namespace Stimuli.FM {
	[InputFields.DoubleFieldDisplay("BaseValue", "Base Modulation Range", 20, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("ConvergenceValue", "Convergence Modulation Range", 0, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("Min", "Minimum Modulation Range", 0, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("Max", "Maximum Modulation Range", 10000, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Modulation Range", 0, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100000)]
	[InputFields.DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100000)]
	[InputFields.DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 100000, "Hz")]
	public class ControlledFrequencyModulationRange : ControlledDoubleProperty, IFrequencyModulationRange {
		/// <summary>
		/// The renderer turns this range into a peak frequency deviation, so a range of 20 Hz
		/// swings the carrier 20 Hz to either side of its frequency.
		/// </summary>
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target) => GetValue(target);
	}

	[InputFields.DoubleFieldDisplay("Value", "Modulation Range", 20, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Modulation Range", 20, 0, 100000, "Hz")]
	public class FixedFrequencyModulationRange : SimpleDoubleValueStore, IFrequencyModulationRange {
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target) => GetValue(target);
	}

	[InputFields.EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq123")]
	[InputFields.DoubleFieldDisplay("LowerBound", "Modulation Range Lower Bound", 10, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("UpperBound", "Modulation Range Upper Bound", 40, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("CentralValue", "Modulation Range Central Value", 20, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("RovingRadius", "Modulation Range Roving Radius", 10, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("RovingRadialFactor", "Modulation Range Roving Radial Factor", 2, 1, 100000)]
	public class RovingFrequencyModulationRange : RandomizingDoubleProperty, IFrequencyModulationRange {
		double IFrequencyModulationRange.GetFrequencyModulationRange(bool target) => DoubleValue;
	}
}
