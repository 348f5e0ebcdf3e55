/*
 * Defines six interchangeable gap-depth sources: fixed, roving and controlled, each in a linear
 * form and a decibel form. Whatever the form, GetDepth returns the amplitude multiplier applied
 * inside the gap, where 1 leaves the signal intact and 0 removes it. The gap renderer clamps any
 * result outside 0 to 1 and logs an error. The user-facing value is a depth, so the linear forms
 * invert it and the decibel forms convert attenuation to gain. Roving forms ignore the target flag
 * and use the value last drawn.
 */
using Stimuli.UI;
using System;

namespace Stimuli.GapDetection {
	[PropertyChoiceTitle("Controlled (Linear)", "", ChoiceRenderingModifier.Controlled), PropertyChoiceInfo("A value between 0 and 1 specifying the amplitude change during the gap region. A depth of 1 is maximum (total elimination of the signal within the gap region).")]
	[InputFields.DoubleFieldDisplay("BaseValue", "Base Gap Depth", 0.5, 0, 1)]
	[InputFields.DoubleFieldDisplay("ConvergenceValue", "Convergence Gap Depth", 1, 0, 1)]
	[InputFields.DoubleFieldDisplay("Min", "Minimum Gap Depth", 0, 0, 1)]
	[InputFields.DoubleFieldDisplay("Max", "Maximum Gap Depth", 1, 0, 1)]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Gap Depth", 1, 0, 1)]
	[InputFields.DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 10, 1, 100000)]
	[InputFields.DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100000)]
	[InputFields.DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.125, 0, 1)]
	public class ControlledLinearGapDepth : ControlledDoubleProperty, IGapDepth {
		/// <summary>
		/// Inverts depth to gain: depth 1 gives 0 (a silent gap), depth 0.25 gives 0.75, and depth
		/// 0 leaves the gap unchanged.
		/// </summary>
		double IGapDepth.GetDepth(bool target) => 1 - GetValue(target);
	}

	/// <summary>
	/// Exponential forms store attenuation in decibels; only GetDepth turns it into the multiplier
	/// the renderer expects.
	/// </summary>
	[PropertyChoiceTitle("Controlled (Exponential)", "", ChoiceRenderingModifier.Controlled), PropertyChoiceInfo("A value between 0 and 140 specifying the level drop during the gap region. A depth of 20dB means the amplitude in the gap region is reduced by a factor of 10.")]
	[InputFields.DoubleFieldDisplay("BaseValue", "Base Gap Depth", 30, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("ConvergenceValue", "Convergence Gap Depth", 0, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("Min", "Minimum Gap Depth", 0, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("Max", "Maximum Gap Depth", 140, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Gap Depth", 30, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100000)]
	[InputFields.DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 100000)]
	[InputFields.DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 140, "dB")]
	public class ControlledExponentialGapDepth : ControlledDoubleProperty, IGapDepth {
		/// <summary>
		/// Converts attenuation in dB to amplitude gain. For example, 20 dB gives 10^-1 = 0.1, 6 dB
		/// gives about 0.5 and 0 dB gives 1; any non-negative value stays within 0 to 1.
		/// </summary>
		double IGapDepth.GetDepth(bool target) => Math.Pow(10, -GetValue(target) / 20);
	}

	[PropertyChoiceTitle("Fixed (Linear)"), PropertyChoiceInfo("A value between 0 and 1 specifying the amplitude change during the gap region. A depth of 1 is maximum (total elimination of the signal within the gap region).")]
	[InputFields.DoubleFieldDisplay("Value", "Gap Depth", 1, 0, 1)]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Gap Depth", 1, 0, 1)]
	public class FixedLinearGapDepth : SimpleDoubleValueStore, IGapDepth {
		/// <summary>
		/// Uses the same depth-to-gain inversion as the controlled linear form. A value above 1
		/// would give a negative gain, which the renderer clamps to 0.
		/// </summary>
		double IGapDepth.GetDepth(bool target) => 1 - GetValue(target);
	}

	[PropertyChoiceTitle("Fixed (Exponential)"), PropertyChoiceInfo("A value between 0 and 140 specifying the level drop during the gap region. A depth of 20dB means the amplitude in the gap region is reduced by a factor of 10.")]
	[InputFields.DoubleFieldDisplay("Value", "Gap Depth", 30, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Gap Depth", 30, 0, 140, "dB")]
	public class FixedExponentialGapDepth : SimpleDoubleValueStore, IGapDepth {
		/// <summary>
		/// A negative dB value would give a gain above 1, which the renderer clamps back to 1 with
		/// an error.
		/// </summary>
		double IGapDepth.GetDepth(bool target) => Math.Pow(10, -GetValue(target) / 20);
	}

	[PropertyChoiceTitle("Roving (Linear)"), PropertyChoiceInfo("A value between 0 and 1 specifying the amplitude change during the gap region. A depth of 1 is maximum (total elimination of the signal within the gap region).")]
	[InputFields.EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
	[InputFields.DoubleFieldDisplay("LowerBound", "Gap Depth Lower Bound", 0.125, 0, 1)]
	[InputFields.DoubleFieldDisplay("UpperBound", "Gap Depth Upper Bound", 0.875, 0, 1)]
	[InputFields.DoubleFieldDisplay("CentralValue", "Gap Depth Central Value", 0.5, 0, 1)]
	[InputFields.DoubleFieldDisplay("RovingRadius", "Gap Depth Roving Radius", 0.125, 0, 1)]
	[InputFields.DoubleFieldDisplay("RovingRadialFactor", "Gap Depth Roving Radial Factor", 2, 1, 100000)]
	public class RovingLinearGapDepth : RandomizingDoubleProperty, IGapDepth {
		/// <summary>
		/// Uses the current DoubleValue for both target and reference, so a drawn depth of 0.5
		/// gives gain 0.5 in every interval that shares the draw.
		/// </summary>
		double IGapDepth.GetDepth(bool target) => 1 - DoubleValue;
	}

	[PropertyChoiceTitle("Roving (Exponential)"), PropertyChoiceInfo("A value between 0 and 140 specifying the level drop during the gap region. A depth of 20dB means the amplitude in the gap region is reduced by a factor of 10.")]
	[InputFields.EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
	[InputFields.DoubleFieldDisplay("LowerBound", "Gap Depth Lower Bound", 10, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("UpperBound", "Gap Depth Upper Bound", 30, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("CentralValue", "Gap Depth Central Value", 20, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("RovingRadius", "Gap Depth Roving Radius", 10, 0, 140, "dB")]
	[InputFields.DoubleFieldDisplay("RovingRadialFactor", "Gap Depth Roving Radial Factor", 2, 1, 100000, "dB")]
	public class RovingExponentialGapDepth : RandomizingDoubleProperty, IGapDepth {
		/// <summary>
		/// Converts the drawn depth in dB to gain. For example, a draw of 10 dB gives about 0.316
		/// and 30 dB about 0.0316.
		/// </summary>
		double IGapDepth.GetDepth(bool target) => Math.Pow(10, -DoubleValue / 20);
	}
}
