/*
 * Provides the gap's offset from the stimulus centre in seconds, from a fixed value or a linear
 * roving draw entered in milliseconds. Negative values move the gap earlier.
 */
using Stimuli.UI;

namespace Stimuli.GapDetection {
	[InputFields.DoubleFieldDisplay("Value", "Gap Offset", 0, -10000, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("StandardValue", "Standard Gap Offset", 0, -10000, 10000, "ms")]
	public class FixedGapPosition : SimpleDoubleValueStore, IGapPosition {
		double IGapPosition.GetOffset(bool target) => 0.001 * GetValue(target);
	}
	[InputFields.EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
	[InputFields.DoubleFieldDisplay("LowerBound", "Gap Offset Lower Bound", -100, -10000, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("UpperBound", "Gap Offset Upper Bound", 100, -10000, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("CentralValue", "Gap Offset Central Value", 0, -10000, 10000, "ms")]
	[InputFields.DoubleFieldDisplay("RovingRadius", "Gap Offset Roving Radius", 100, 0, 10000, "ms")]
	public class RovingGapPosition : RandomizingLinearDoubleProperty, IGapPosition {
		/// <summary>
		/// Ignores the target flag. For example, a draw of -100 ms gives -0.1 s, which moves the
		/// gap 4410 samples earlier at 44100 Hz.
		/// </summary>
		double IGapPosition.GetOffset(bool target) => 0.001 * DoubleValue;
	}
}
