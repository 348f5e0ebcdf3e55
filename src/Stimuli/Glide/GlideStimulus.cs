/*
 * Frequency-glide stimulus assembled from selectable parts: duration, direction, amount of
 * frequency change, glide shape and carrier. Each attribute lists the concrete types a user may
 * pick for that slot. ConstructSound returns a GlideRenderer that reads these parts every time it
 * builds a buffer, so all five must be set before rendering.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [PropertyChoiceTitle("Frequency Glide")]
    public class GlideStimulus : StimulusBase {

        [AppendSelection(typeof(FixedStimulusDuration),
            typeof(RovingStimulusDuration),
            typeof(ControlledStimulusDuration)
            )]
        public IStimulusDuration StimulusDuration { get; set; }

        [AppendSelection(typeof(FixedGlideDirection),
            typeof(RandomGlideDirection)
            )]
        public IGlideDirection GlideDirection { get; set; }

        [AppendSelection(typeof(ProportionalFrequencyChange),
            typeof(DeltaFrequencyChange)
            )]
        public IFrequencyChange FrequencyChange { get; set; }

        [AppendSelection(typeof(ExponentialGlide),
            typeof(LinearGlide)
            )]
        public IGlideFunction GlideFunction { get; set; }

        [AppendSelection(typeof(FixedSingleToneCarrierComposition),
            typeof(RovingSingleToneCarrierComposition),
            typeof(NoiseCarrierComposition),
            typeof(WhiteNoiseCarrierComposition),
            typeof(FixedHarmonicComplexCarrierComposition),
            typeof(RovingHarmonicComplexCarrierComposition)
            )]
        public ICarrierComposition CarrierComposition { get; set; }

        public override SoundBase ConstructSound() {
            return new GlideRenderer(this);
        }
    }
}
