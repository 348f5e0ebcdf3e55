/*
 * Spectrotemporal modulation stimulus whose seven selectable parts (ripple direction, duration,
 * modulation depth, temporal and spectral modulation rates, lowest frequency and component
 * distribution) are read by ChiSTMRenderer each time a buffer is built. The attributes give the
 * menu titles and the concrete types offered for each slot; lowest frequency and component
 * distribution offer no controlled variant.
 */
using UnityEngine;

namespace Stimuli.STM {
    [PropertyChoiceTitle("STM (Chi)", "ChiSTM")]
    [PropertyChoiceInfo("Spectrotemporal modulation implemented following the strategy of Chi et al. Information available at https://github.com/tel/NSLtools.")]
    public class ChiSTMStimulus : StimulusBase {

        [AppendSelection(typeof(FixedRippleDirection),
            typeof(RandomRippleDirection)
            )]
        public IRippleDirection RippleDirection { get; set; }

        [AppendSelection(typeof(FixedStimulusDuration),
            typeof(RovingStimulusDuration),
            typeof(ControlledStimulusDuration)
            )]
        public IStimulusDuration StimulusDuration { get; set; }

        [AppendSelection(typeof(FixedModulation),
            typeof(RovingModulation),
            typeof(ControlledModulation)
            )]
        public IModulationDepth ModulationDepth { get; set; }

        [AppendSelection(typeof(FixedTemporalModulationRate),
            typeof(RovingTemporalModulationRate),
            typeof(ControlledTemporalModulationRate)
            )]
        public ITemporalModulationRate TemporalModulationRate { get; set; }

        [AppendSelection(typeof(FixedSpectralModulationRate),
            typeof(RovingSpectralModulationRate),
            typeof(ControlledSpectralModulationRate)
            )]
        public ISpectralModulationRate SpectralModulationRate { get; set; }

        [AppendSelection(typeof(FixedLowestFrequency),
            typeof(RovingLowestFrequency)
            )]
        public ILowestFrequency LowestFrequency { get; set; }

        /// <summary>
        /// The chosen distribution decides whether carriers are spaced on a log scale in octaves or
        /// linearly in hertz.
        /// </summary>
        [AppendSelection(typeof(LogComponentDistribution),
            typeof(HarmonicComponentDistribution)
            )]
        public IComponentDistribution ComponentDistribution { get; set; }

        public override SoundBase ConstructSound() {
            return new ChiSTMRenderer(this);
        }
    }
}
