/*
 * Two glide shapes that add one carrier tone into an interleaved two-channel buffer, writing the
 * same value to both samples of each pair, with sample index s timed at s / 88200 seconds (44.1
 * kHz per channel). In the exponential shape, the phase is the constant times (ratio^(s/N) − 1),
 * where N is the buffer length, which makes the instantaneous frequency start × ratio^(s/N), a
 * geometric sweep from start to end. The loops write s + 1, so the length is expected to be even,
 * as GlideRenderer allocates it.
 */
using UnityEngine;
using System;
using BGC.Audio;

namespace Stimuli.Glide {
    [PropertyChoiceTitle("Exponential")]
    public class ExponentialGlide : StimulusPropertyGroup, IGlideFunction {

        private const double SAMPLING_RATE = 44100.0;
        private const double TWO_SAMPLING_RATE = 88200.0;

        void IGlideFunction.PopulateSamples(float[] samples, ComplexCarrierTone tone, double finalFrequency) {
            var ratio = finalFrequency / tone.frequency;
            var phaseConstant = 2 * Math.PI * tone.frequency * samples.Length / (TWO_SAMPLING_RATE * Math.Log(ratio));
            // Equal frequencies give ratio 1 and Math.Log 0, so the constant above is not used and
            // a fixed-frequency tone is written instead.
            if (tone.frequency == finalFrequency) {
                phaseConstant = 2 * Math.PI * tone.frequency;
                for (var s = 0; s < samples.Length; s += 2) {
                    var t = s / TWO_SAMPLING_RATE;
                    for (var j = 0; j < 2; ++j) {
                        samples[s + j] += (float)tone.amplitude.RealRotation(phaseConstant * t);
                    }
                }
            } else {
                for (var s = 0; s < samples.Length; s += 2) {
                    for (var j = 0; j < 2; ++j) {
                        samples[s + j] += (float)tone.amplitude.RealRotation(phaseConstant * (Math.Pow(ratio, (double)s / samples.Length) - 1));
                    }
                }
            }
        }
    }

    [PropertyChoiceTitle("Linear")]
    public class LinearGlide : StimulusPropertyGroup, IGlideFunction {

        private const double SAMPLING_RATE = 44100.0;
        private const double TWO_SAMPLING_RATE = 88200.0;

        void IGlideFunction.PopulateSamples(float[] samples, ComplexCarrierTone tone, double finalFrequency) {
            var linConst = 2 * Math.PI * tone.frequency;
            // With N = 88200 × duration, this equals π·(end − start)/duration, so the frequency
            // rises linearly; for example, 1000 to 1200 Hz over 0.5 s is 1100 Hz midway.
            var quadConst = 2 * Math.PI * SAMPLING_RATE * (finalFrequency - tone.frequency);
            quadConst /= samples.Length;
            for (var s = 0; s < samples.Length; s += 2) {
                var t = s / TWO_SAMPLING_RATE;
                for (var j = 0; j < 2; ++j) {
                    samples[s + j] += (float)tone.amplitude.RealRotation(linConst * t + quadConst * t * t);
                }
            }
        }
    }
}
