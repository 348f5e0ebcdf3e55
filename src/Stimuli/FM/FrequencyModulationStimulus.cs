/*
 * Holds the settings for the frequency modulation stimulus: duration, per-ear modulation
 * presentation, modulation rate, modulation range and carrier distribution, each chosen from the
 * listed types. ConstructSound hands the whole object to FrequencyModulationRenderer, which reads
 * these settings when it renders. ModulationPresentation supplies a two-element behaviour array
 * indexed by ear.
 */
using UnityEngine;
namespace Stimuli.FM
{
    [PropertyChoiceTitle("Frequency Modulation", "FM")]
    public class FrequencyModulationStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedStimulusDuration),
                         typeof(RovingStimulusDuration),
                         typeof(ControlledStimulusDuration))]
        public IStimulusDuration StimulusDuration { get; set; }

        [AppendSelection(typeof(OneEarFixedModulation),
                         typeof(OneEarRandomizedModulation),
                         typeof(BothEarsModulation))]
        public IModulationPresentation ModulationPresentation { get; set; }

        [AppendSelection(typeof(FixedFrequencyModulationRate),
                         typeof(RovingFrequencyModulationRate),
                         typeof(ControlledFrequencyModulationRate))]
        public IFrequencyModulationRate FrequencyModulationRate { get; set; }

        [AppendSelection(typeof(FixedFrequencyModulationRange),
                         typeof(RovingFrequencyModulationRange),
                         typeof(ControlledFrequencyModulationRange))]
        public IFrequencyModulationRange FrequencyModulationRange { get; set; }

        /// <summary>
        /// Six carrier kinds: single tones fixed or roving, a band, noise, and harmonic complexes
        /// fixed or roving.
        /// </summary>
        [AppendSelection(typeof(FixedSingleToneCarrierDistribution),
                         typeof(RovingSingleToneCarrierDistribution),
                         typeof(BandCarrierDistribution),
                         typeof(NoiseCarrierDistribution),
                         typeof(FixedHarmonicComplexCarrierDistribution),
                         typeof(RovingHarmonicComplexCarrierDistribution)
        )]
        public ICarrierDistribution CarrierDistribution { get; set; }

        public override SoundBase ConstructSound() { return new FrequencyModulationRenderer(this); }
    }
}
