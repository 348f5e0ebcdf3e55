/*
 * Two component distributions for the STM stimulus that differ in the spacing kind they report.
 * The log one spaces carriers in octaves, by default 2/32 = 0.0625 octave, and the harmonic one
 * reports Linear spacing in hertz, by default 1 Hz. Both report a bandwidth in octaves, default 5.
 * Every getter returns its stored field without a target flag, so target and standard share these
 * values.
 */
using UnityEngine;
using BGC.Audio.Synthesis;

namespace Stimuli.STM {
    [PropertyChoiceTitle("Log")]
    [DoubleFieldDisplay("CarrierSpacing", "Carrier Spacing", 2.0 / 32.0, 0.0, 100000.0, "octaves")]
    [DoubleFieldDisplay("Bandwidth", "Carrier Bandwidth", 5.0, 0.0, 100000.0, "octaves")]
    public class LogComponentDistribution : StimulusPropertyGroup, IComponentDistribution {

        [DisplayInputField("CarrierSpacing")]
        public double CarrierSpacing { get; set; }
        /// <summary>
        /// Key string paired with CarrierSpacing through its display attribute; the interface
        /// methods here never read it.
        /// </summary>
        [DisplayInputFieldKey("CarrierSpacing")]
        public string CarrierSpacingKey { get; set; }

        [DisplayInputField("Bandwidth")]
        public double Bandwidth { get; set; }
        [DisplayInputFieldKey("Bandwidth")]
        public string BandwidthKey { get; set; }

        ChiSTMAudioClip.ComponentSpacing IComponentDistribution.GetComponentSpacing() {
            return ChiSTMAudioClip.ComponentSpacing.Log;
        }

        double IComponentDistribution.GetFrequencySpacing() {
            return CarrierSpacing;
        }

        double IComponentDistribution.GetBandwidth() {
            return Bandwidth;
        }
    }

    [PropertyChoiceTitle("Harmonic")]
    [DoubleFieldDisplay("CarrierSpacing", "Carrier Spacing", 1.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Bandwidth", "Carrier Bandwidth", 5.0, 0.0, 100000.0, "octaves")]
    public class HarmonicComponentDistribution : StimulusPropertyGroup, IComponentDistribution {

        [DisplayInputField("CarrierSpacing")]
        public double CarrierSpacing { get; set; }
        [DisplayInputFieldKey("CarrierSpacing")]
        public string CarrierSpacingKey { get; set; }

        [DisplayInputField("Bandwidth")]
        public double Bandwidth { get; set; }
        [DisplayInputFieldKey("Bandwidth")]
        public string BandwidthKey { get; set; }

        ChiSTMAudioClip.ComponentSpacing IComponentDistribution.GetComponentSpacing() {
            // Harmonic maps to the clip's Linear spacing, so CarrierSpacing is taken as hertz here
            // rather than octaves.
            return ChiSTMAudioClip.ComponentSpacing.Linear;
        }

        double IComponentDistribution.GetFrequencySpacing() {
            return CarrierSpacing;
        }

        double IComponentDistribution.GetBandwidth() {
            return Bandwidth;
        }
    }
}
