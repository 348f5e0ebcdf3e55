/*
 * Builds the gap-detection stimulus by multiplying the carrier stream by a three-part step
 * envelope: unity, then the gap depth, then unity again. The gap is centred in the stimulus and
 * shifted by the gap position offset. With no gap, a unity envelope of the full length is used
 * instead.
 */
using BGC.Audio;
using BGC.Audio.Envelopes;
using BGC.Mathematics;
using System;
using UnityEngine;

namespace Stimuli.GapDetection {
	public class GapDetectionRenderer : SoundBase {
		private GapDetectionStimulus Stimulus => stimBase as GapDetectionStimulus;

		public GapDetectionRenderer(GapDetectionStimulus stimulus) : base(stimulus) {
		}

		protected override IBGCStream BuildBuffer(bool target, int index) {
			double stimulusDuration = Stimulus.StimulusDuration.GetStimulusDuration(target);
			int length = (int)Math.Floor(Stimulus.SamplingRate * stimulusDuration + 1);

			IBGCStream bodyStream = Stimulus.CarrierComposition.GetCarrierStream(target);
			int gapLength = (int)(Stimulus.GapDuration.GetDuration(target) * Stimulus.SamplingRate);
			if (gapLength > 0) {
				// For example, 44100 Hz and 0.5 s give 22051 samples, and a 4 ms gap gives 176
				// samples. With zero offset that leaves 11025 - 88 = 10937 samples before the gap
				// and 10938 after it.
				int preGapLength = (int)(Stimulus.GapPosition.GetOffset(target) * Stimulus.SamplingRate) + length / 2 - gapLength / 2;
				double depth = Stimulus.GapDepth.GetDepth(target);
				if (depth > 1 || depth < 0) {
					Debug.LogError($"Invalid gap depth returned: {depth}");
					depth = depth.Clamp01();
				}
				EnvelopeConcatenator gapEnvelope = new EnvelopeConcatenator(
					new ConstantEnvelope(1, preGapLength),
					new ConstantEnvelope(depth, gapLength),
					new ConstantEnvelope(1, length - gapLength - preGapLength)
				);
				bodyStream = bodyStream.ApplyEnvelope(gapEnvelope, TransformRMSBehavior.RMSUnchanged);
			} else {
				bodyStream = bodyStream.ApplyEnvelope(new ConstantEnvelope(1, length), TransformRMSBehavior.RMSUnchanged);
			}

			return bodyStream;
		}
	}
}
