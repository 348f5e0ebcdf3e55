/*
 * Declares the gap-in-noise stimulus as a set of user-selectable properties and hands itself to
 * GapDetectionRenderer, which reads the duration, gap depth, gap duration, gap position and
 * carrier when building each buffer.
 */
using UnityEngine;

namespace Stimuli.GapDetection {
	[PropertyChoiceTitle("Gap In Noise Detection", "GapInNoise")]
	public class GapDetectionStimulus : StimulusBase {
		[AppendSelection(typeof(FixedStimulusDuration), typeof(RovingStimulusDuration), typeof(ControlledStimulusDuration))]
		public IStimulusDuration StimulusDuration { get; set; }


		[AppendSelection(typeof(FixedLinearGapDepth), typeof(FixedExponentialGapDepth), typeof(RovingLinearGapDepth), typeof(RovingExponentialGapDepth), typeof(ControlledLinearGapDepth), typeof(ControlledExponentialGapDepth))]
		public IGapDepth GapDepth { get; set; }
		[AppendSelection(typeof(FixedGapDuration), typeof(RovingGapDuration), typeof(ControlledGapDuration))]
		public IGapDuration GapDuration { get; set; }
		[AppendSelection(typeof(FixedGapPosition), typeof(RovingGapPosition))]
		public IGapPosition GapPosition { get; set; }

		[AppendSelection(typeof(NoiseCarrierComposition), typeof(WhiteNoiseCarrierComposition), typeof(FixedSingleToneCarrierComposition), typeof(RovingSingleToneCarrierComposition), typeof(FixedHarmonicComplexCarrierComposition), typeof(RovingHarmonicComplexCarrierComposition))]
		public ICarrierComposition CarrierComposition { get; set; }

		/// <summary>
		/// The renderer always reads StimulusDuration, CarrierComposition and GapDuration. It reads
		/// GapPosition and GapDepth only when the gap spans at least one sample.
		/// </summary>
		public override SoundBase ConstructSound() {
			return new GapDetectionRenderer(this);
		}
	}
}
