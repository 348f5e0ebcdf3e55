/*
 * Supplies the gap duration in seconds from controlled, fixed or roving values entered in
 * milliseconds. GetDuration gives the length for the requested interval, which the renderer
 * converts to whole samples. GetMaxDuration gives an upper bound across intervals.
 */
using Stimuli.UI;
using System;
using UnityEngine;

namespace Stimuli.GapDetection {
	[InputFields.DoubleFieldDisplay("BaseValue", "Base Gap Duration", 4, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("ConvergenceValue", "Convergence Gap Duration", 0, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("Min", "Minimum Gap Duration", 0, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("Max", "Maximum Gap Duration", 20, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Gap Duration", 4, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 100000)]
	[InputFields.DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 10000)]
	[InputFields.DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 10000, "ms")]
	public class ControlledGapDuration : ControlledDoubleProperty, IGapDuration {
		/// <summary>
		/// Converts milliseconds to seconds: 4 ms gives 0.004 s, which at 44100 Hz truncates to 176
		/// gap samples.
		/// </summary>
		double IGapDuration.GetDuration(bool target) => 0.001 * GetValue(target);
		/// <summary>
		/// Takes the larger of the target and reference values so the bound covers both intervals.
		/// </summary>
		double IGapDuration.GetMaxDuration() => 0.001 * Math.Max(GetValue(true), GetValue(false));
	}

	[InputFields.DoubleFieldDisplay("Value", "Gap Duration", 4, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Gap Duration", 4, 0, 10000, "ms")]
	public class FixedGapDuration : SimpleDoubleValueStore, IGapDuration {
		double IGapDuration.GetDuration(bool target) => 0.001 * GetValue(target);
		double IGapDuration.GetMaxDuration() => 0.001 * Math.Max(GetValue(true), GetValue(false));
	}

	[InputFields.EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
	[InputFields.DoubleFieldDisplay("LowerBound", "Gap Duration Lower Bound", 2, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("UpperBound", "Gap Duration Upper Bound", 6, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("CentralValue", "Gap Duration Central Value", 4, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("RovingRadius", "Gap Duration Roving Radius", 2, 0, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("RovingRadialFactor", "Gap Duration Roving Radial Factor", 2, 1, 100000)]
	public class RovingGapDuration : RandomizingDoubleProperty, IGapDuration {
		/// <summary>
		/// Ignores the target flag, so both intervals use the current draw.
		/// </summary>
		double IGapDuration.GetDuration(bool target) => 0.001 * DoubleValue;
		/// <summary>
		/// Reports UpperBound rather than the current draw, so the bound still holds for values
		/// drawn later, provided draws stay within the bounds.
		/// </summary>
		double IGapDuration.GetMaxDuration() => 0.001 * UpperBound;
	}
}
