/*
 * Renders one glide buffer for target or standard. It allocates 2 × ceil(rate × duration) floats
 * as a two-channel clip, then for each carrier tone computes the end frequency from the change and
 * direction providers and adds that tone's glide into the shared buffer.
 */
using UnityEngine;
using System;
using BGC.Audio;

namespace Stimuli.Glide {
    public class GlideRenderer : SoundBase {

        private GlideStimulus Stimulus { get { return stimBase as GlideStimulus; } }

        public GlideRenderer(GlideStimulus stimulus)
            : base(stimulus) { }

        protected override IBGCStream BuildBuffer(bool target, int index) {
            var duration = Stimulus.StimulusDuration.GetStimulusDuration(target);
            var buffer = new SimpleAudioClip(new float[2 * (int)Math.Ceiling(Stimulus.SamplingRate * duration)], 2);
            foreach (var comp in Stimulus.CarrierComposition.GetCarrierTones(target)) {
                // The direction is requested per tone, so an Instance-random direction can differ
                // between tones of one buffer.
                var finalFrequency = Stimulus.FrequencyChange.GetFinalFrequency(comp.frequency, target, Stimulus.GlideDirection.GetGlideDirection(target));
                Stimulus.GlideFunction.PopulateSamples(buffer.Samples, comp, finalFrequency);
            }
            return buffer;
        }
    }
}
