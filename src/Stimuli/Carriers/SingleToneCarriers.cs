/*
 * Supplies one carrier tone whose frequency is the stored Value in Hz, in two forms: a composition
 * that can also render the tone through a chosen waveform, and a distribution that only lists it.
 * Both yield exactly one tone and report the Tone scheme. Neither varies with the target flag, so
 * target and standard intervals share the same carrier.
 */
using System.Collections.Generic;
using BGC.Audio;

namespace Stimuli
{
    [PropertyChoiceTitle("Pure Tone (Fixed)")]
    [DoubleFieldDisplay(nameof(Value), "Frequency", 1000.0, 0, 100000, "Hz")]
    public class FixedSingleToneCarrierComposition : SimpleValueStore<double>, ICarrierComposition
    {
        /// <summary>
        /// Waveform starts null and must be set to one of the three listed synthesizers before
        /// GetCarrierStream runs, because that method calls it directly.
        /// </summary>
        [AppendSelection(
            typeof(Synthesized.SingleSineWaveform),
            typeof(Synthesized.SquareWaveform),
            typeof(Synthesized.TriangleWaveform))]
        public Synthesized.IWaveform Waveform { get; set; } = null;

        public ComplexCarrierTone GetCarrierTone(bool target) => new ComplexCarrierTone(Value);

        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target)
        {
            yield return new ComplexCarrierTone(Value);
        }

        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Tone;

        IBGCStream ICarrierComposition.GetCarrierStream(bool target) => Waveform.GetStream(GetCarrierTone(target));

        Synthesized.IWaveform ICarrierComposition.GetWaveform() => Waveform;
    }

    [PropertyChoiceTitle("Pure Tone (Fixed)")]
    [DoubleFieldDisplay(nameof(Value), "Frequency", 1000.0, 0, 100000, "Hz")]
    public class FixedSingleToneCarrierDistribution : SimpleValueStore<double>, ICarrierDistribution
    {
        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target)
        {
            yield return new ComplexCarrierTone(Value);
        }

        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.Tone;
    }
}
