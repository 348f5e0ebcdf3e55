/*
 * Synthesizes a two-channel FM tone by summing every carrier oscillator, with each ear's phase
 * offset by a sinusoidal term set from the modulation rate and range. The presentation behaviours
 * pick one of three treatments per ear: silence, the reference modulation, or the target
 * modulation, sign-flipped when inverse. For a non-target buffer the modulated cases fall back to
 * the reference. Samples are written interleaved, with the first channel at even indices and the
 * second at odd indices.
 */
using BGC.Audio;
using System;
using UnityEngine;

namespace Stimuli.FM {
	public class FrequencyModulationRenderer : SoundBase {
		private FrequencyModulationStimulus Stimulus => stimBase as FrequencyModulationStimulus;

		public FrequencyModulationRenderer(FrequencyModulationStimulus stimulus) : base(stimulus) {
		}

		protected override IBGCStream BuildBuffer(bool target, int index) {
			double stimulusDuration = Stimulus.StimulusDuration.GetStimulusDuration(target);
			// Duration in samples plus one, times the channel count. For example, 44100 Hz, 0.5 s
			// and 2 channels give floor(22050 + 1) * 2 = 44102 floats.
			int length = (int)Math.Floor(Stimulus.SamplingRate * stimulusDuration + 1) * Stimulus.Channels;

			float[] samples = new float[length];
			FMBehavior[] presentation = Stimulus.ModulationPresentation.GetBehavior();

			double modulationRateRef = Stimulus.FrequencyModulationRate.GetFrequencyModulationRate(false);
			double modulationRateTar = Stimulus.FrequencyModulationRate.GetFrequencyModulationRate(true);
			double modulationRangeRef = Stimulus.FrequencyModulationRange.GetFrequencyModulationRange(false);
			double modulationRangeTar = Stimulus.FrequencyModulationRange.GetFrequencyModulationRange(true);

			// A zero rate would divide by zero below. Rate 1 with range 0 makes the modulation
			// term vanish, which leaves a steady carrier.
			if (modulationRateRef == 0) {
				modulationRateRef = 1;
				modulationRangeRef = 0;
			}
			if (modulationRateTar == 0) {
				modulationRateTar = 1;
				modulationRangeTar = 0;
			}

			double[] amplitudeScalings = new double[2];
			double[] frequencyAdjustments = new double[2];
			double[] angularFrequencyScalings = new double[2];

			for (int i = 0; i < 2; i++) {
				amplitudeScalings[i] = 1;
				frequencyAdjustments[i] = 0;
				angularFrequencyScalings[i] = 0;
				switch (presentation[i]) {
					case FMBehavior.Silence:
						amplitudeScalings[i] = 0;
						break;
					case FMBehavior.Reference:
						// The phase deviation is range / rate, so the instantaneous frequency
						// swings by plus or minus the range. For example, a range of 20 Hz at a
						// rate of 2 Hz gives 10 rad.
						frequencyAdjustments[i] = modulationRangeRef / modulationRateRef;
						angularFrequencyScalings[i] = 2 * Math.PI * modulationRateRef;
						break;
					case FMBehavior.Modulated:
						if (target) {
							frequencyAdjustments[i] = modulationRangeTar / modulationRateTar;
							angularFrequencyScalings[i] = 2 * Math.PI * modulationRateTar;
						} else {
							goto case FMBehavior.Reference;
						}
						break;
					case FMBehavior.InverseModulated:
						if (target) {
							frequencyAdjustments[i] = -modulationRangeTar / modulationRateTar;
							angularFrequencyScalings[i] = 2 * Math.PI * modulationRateTar;
						} else {
							goto case FMBehavior.Reference;
						}
						break;

					default:
						Debug.LogError($"Unexpected FMBehavior: {presentation[i]}");
						break;
				}
			}

			foreach (var oscillator in Stimulus.CarrierDistribution.GetCarrierTones(target)) {
				double carrierAngularFrequency = 2 * Math.PI * oscillator.frequency;
				for (int j = 0; j < length; j += 2) {
					// j steps through interleaved pairs, so j / 2 is the frame index and t is that
					// frame's time in seconds.
					double t = (double)(j) / (Stimulus.SamplingRate * 2);
					for (int i = 0; i < 2; i++) {
						samples[j + i] += (float)(amplitudeScalings[i] * oscillator.amplitude.RealRotation(
							carrierAngularFrequency * t + frequencyAdjustments[i] * (1 - Math.Cos(angularFrequencyScalings[i] * t))
						));
					}
				}
			}

			return new SimpleAudioClip(samples, 2);
		}
	}
}
