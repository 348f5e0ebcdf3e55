/*
 * Builds the tone lists behind the noise, noise-band and harmonic-complex carriers. CarrierTones
 * holds the two generators: random log-spaced noise tones and a harmonic series. Each carrier
 * class feeds them its own settings. The distribution forms give tones only; the composition forms
 * also give a tone stream and throw when asked for a waveform. Noise forms draw from the group's
 * Randomizer on every call, and harmonic forms take their fundamental from the inherited Value or
 * DoubleValue. No class here reads the target flag, so target and other intervals get the same
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Mathematics;

namespace Stimuli
{
    /// <summary>
    /// Tone sets shared by the complex carriers.
    /// </summary>
    public static class CarrierTones
    {
        /// <summary>
        /// Noise as componentCount tones at log-uniform random frequencies in [lowerFreq, upperFreq)
        /// with random phases; the amplitudes are 1/sqrt(count), so the summed RMS stays near 0.7.
        /// </summary>
        public static IEnumerable<ComplexCarrierTone> Noise(Random randomizer, double lowerFreq, double upperFreq, int componentCount)
        {
            // Frequencies are spread evenly in log frequency: lower * (upper / lower)^u for u in
            // [0, 1), so upper itself is never reached. From 200 to 8000 Hz, u = 0.5 gives about
            // 1265 Hz, the geometric mean.
            double logRatio = Math.Log(upperFreq / lowerFreq);
            // Max keeps a count of 0 from dividing by zero; 200 components get a magnitude of
            // about 0.0707 each.
            double magnitude = 1.0 / Math.Sqrt(Math.Max(componentCount, 1));
            // A negative count makes the List constructor throw.
            var tones = new List<ComplexCarrierTone>(componentCount);
            for (int i = 0; i < componentCount; i++)
            {
                double frequency = lowerFreq * Math.Exp(logRatio * randomizer.NextDouble());
                // Each tone gets a phase drawn uniformly over a full turn.
                tones.Add(new ComplexCarrierTone(frequency,
                    Complex64.FromPolarCoordinates(magnitude, 2.0 * Math.PI * randomizer.NextDouble())));
            }
            // Returns a built list, so enumerating it twice yields the same tones.
            return tones;
        }

        /// <summary>
        /// Harmonics 1 to harmonicCount of fundamental, in sine phase and equal amplitude.
        /// </summary>
        public static IEnumerable<ComplexCarrierTone> Harmonics(double fundamental, int harmonicCount) =>
            Enumerable.Range(1, harmonicCount).Select(n => new ComplexCarrierTone(n * fundamental)).ToList();
    }

    /// <summary>
    /// Broadband noise offered as a carrier distribution; the frequency range and component count
    /// go straight to CarrierTones.Noise.
    /// </summary>
    [PropertyChoiceTitle("Noise")]
    [DoubleFieldDisplay(nameof(LowerFrequency), "Lower Frequency", 200.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(UpperFrequency), "Upper Frequency", 8000.0, 0, 100000, "Hz")]
    [IntFieldDisplay(nameof(ComponentCount), "Component Count", 200, 1, 10000, "")]
    public class NoiseCarrierDistribution : RandomizingStimulusPropertyGroup, ICarrierDistribution
    {
        [DisplayInputField(nameof(LowerFrequency))]
        public double LowerFrequency { get; set; }

        [DisplayInputField(nameof(UpperFrequency))]
        public double UpperFrequency { get; set; }

        [DisplayInputField(nameof(ComponentCount))]
        public int ComponentCount { get; set; }

        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.Tone;

        /// <summary>
        /// Every call draws new noise, so each interval gets its own sample.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target) =>
            CarrierTones.Noise(Randomizer, LowerFrequency, UpperFrequency, ComponentCount);
    }

    /// <summary>
    /// The same noise offered as a carrier composition.
    /// </summary>
    [PropertyChoiceTitle("Noise")]
    [DoubleFieldDisplay(nameof(LowerFrequency), "Lower Frequency", 200.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(UpperFrequency), "Upper Frequency", 8000.0, 0, 100000, "Hz")]
    [IntFieldDisplay(nameof(ComponentCount), "Component Count", 200, 1, 10000, "")]
    public class NoiseCarrierComposition : RandomizingStimulusPropertyGroup, ICarrierComposition
    {
        [DisplayInputField(nameof(LowerFrequency))]
        public double LowerFrequency { get; set; }

        [DisplayInputField(nameof(UpperFrequency))]
        public double UpperFrequency { get; set; }

        [DisplayInputField(nameof(ComponentCount))]
        public int ComponentCount { get; set; }

        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Tone;

        /// <summary>
        /// Each call draws its own noise.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target) =>
            CarrierTones.Noise(Randomizer, LowerFrequency, UpperFrequency, ComponentCount);

        /// <summary>
        /// The stream makes its own draw, so it is not built from the tones GetCarrierTones
        /// returned.
        /// </summary>
        IBGCStream ICarrierComposition.GetCarrierStream(bool target) =>
            Synthesized.ToneStream.Sines(CarrierTones.Noise(Randomizer, LowerFrequency, UpperFrequency, ComponentCount));

        Synthesized.IWaveform ICarrierComposition.GetWaveform()
        {
            // Only tone-based output is offered; a waveform request throws with this group's path.
            throw new Exceptions.StimulusCompositionException("NoiseCarrierCompositions cannot return waveforms", this.GetGroupPath());
        }
    }

    /// <summary>
    /// Noise limited to a band around CenterFrequency, the band edges given by the chosen
    /// bandwidth.
    /// </summary>
    [PropertyChoiceTitle("Noise Band")]
    [DoubleFieldDisplay(nameof(CenterFrequency), "Center Frequency", 1000.0, 0, 100000, "Hz")]
    [IntFieldDisplay(nameof(ComponentCount), "Component Count", 50, 1, 10000, "")]
    public class BandCarrierDistribution : RandomizingStimulusPropertyGroup, ICarrierDistribution
    {
        [DisplayInputField(nameof(CenterFrequency))]
        public double CenterFrequency { get; set; }

        [DisplayInputField(nameof(ComponentCount))]
        public int ComponentCount { get; set; }

        /// <summary>
        /// The chosen bandwidth turns the center frequency into band edges through GetRange.
        /// </summary>
        [AppendSelection(
            typeof(Synthesized.FixedExponentialBandwidth),
            typeof(Synthesized.FixedLinearBandwidth),
            typeof(Synthesized.RovingExponentialBandwidth),
            typeof(Synthesized.RovingLinearBandwidth))]
        public Synthesized.IBandwidth Bandwidth { get; set; }

        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.Tone;

        /// <summary>
        /// The band edges are requested on each call, and the band is then filled with
        /// ComponentCount noise tones.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target)
        {
            (double lower, double upper) = Bandwidth.GetRange(CenterFrequency);
            return CarrierTones.Noise(Randomizer, lower, upper, ComponentCount);
        }
    }

    /// <summary>
    /// A harmonic series on a fixed fundamental, stored as the inherited Value that the first
    /// display attribute binds to.
    /// </summary>
    [PropertyChoiceTitle("Harmonic Complex (Fixed)")]
    [DoubleFieldDisplay(nameof(Value), "Fundamental Frequency", 200.0, 0, 100000, "Hz")]
    [IntFieldDisplay(nameof(HarmonicCount), "Harmonic Count", 10, 1, 1000, "")]
    public class FixedHarmonicComplexCarrierComposition : SimpleValueStore<double>, ICarrierComposition
    {
        [DisplayInputField(nameof(HarmonicCount))]
        public int HarmonicCount { get; set; }

        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Tone;

        /// <summary>
        /// A fundamental of 200 Hz with 10 harmonics gives 200, 400, and so on up to 2000 Hz.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target) =>
            CarrierTones.Harmonics(Value, HarmonicCount);

        /// <summary>
        /// Built from the same harmonics as the tones, so the stream and the tones agree.
        /// </summary>
        IBGCStream ICarrierComposition.GetCarrierStream(bool target) =>
            Synthesized.ToneStream.Sines(CarrierTones.Harmonics(Value, HarmonicCount));

        Synthesized.IWaveform ICarrierComposition.GetWaveform()
        {
            throw new Exceptions.StimulusCompositionException("HarmonicComplexCarrierCompositions cannot return waveforms", this.GetGroupPath());
        }
    }

    /// <summary>
    /// The roving form takes its fundamental from the inherited DoubleValue; its bounds and roving
    /// settings are base-class members bound through nameof.
    /// </summary>
    [PropertyChoiceTitle("Harmonic Complex (Roving)")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay(nameof(LowerBound), "Fundamental Lower Bound", 150.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(UpperBound), "Fundamental Upper Bound", 250.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(CentralValue), "Fundamental Central Value", 200.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Fundamental Roving Radius", 50.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Fundamental Roving Radial Factor", 2.0, 1, 100000, "")]
    [IntFieldDisplay(nameof(HarmonicCount), "Harmonic Count", 10, 1, 1000, "")]
    public class RovingHarmonicComplexCarrierComposition : RandomizingDoubleProperty, ICarrierComposition
    {
        [DisplayInputField(nameof(HarmonicCount))]
        public int HarmonicCount { get; set; }

        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Tone;

        /// <summary>
        /// DoubleValue is read on each call, and the tones and the stream each read it separately.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target) =>
            CarrierTones.Harmonics(DoubleValue, HarmonicCount);

        IBGCStream ICarrierComposition.GetCarrierStream(bool target) =>
            Synthesized.ToneStream.Sines(CarrierTones.Harmonics(DoubleValue, HarmonicCount));

        Synthesized.IWaveform ICarrierComposition.GetWaveform()
        {
            throw new Exceptions.StimulusCompositionException("HarmonicComplexCarrierCompositions cannot return waveforms", this.GetGroupPath());
        }
    }

    /// <summary>
    /// The tone-only counterpart of the fixed harmonic composition.
    /// </summary>
    [PropertyChoiceTitle("Harmonic Complex (Fixed)")]
    [DoubleFieldDisplay(nameof(Value), "Fundamental Frequency", 200.0, 0, 100000, "Hz")]
    [IntFieldDisplay(nameof(HarmonicCount), "Harmonic Count", 10, 1, 1000, "")]
    public class FixedHarmonicComplexCarrierDistribution : SimpleValueStore<double>, ICarrierDistribution
    {
        [DisplayInputField(nameof(HarmonicCount))]
        public int HarmonicCount { get; set; }

        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.Tone;

        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target) =>
            CarrierTones.Harmonics(Value, HarmonicCount);
    }

    /// <summary>
    /// The tone-only counterpart of the roving harmonic composition, with the same fields.
    /// </summary>
    [PropertyChoiceTitle("Harmonic Complex (Roving)")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay(nameof(LowerBound), "Fundamental Lower Bound", 150.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(UpperBound), "Fundamental Upper Bound", 250.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(CentralValue), "Fundamental Central Value", 200.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Fundamental Roving Radius", 50.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Fundamental Roving Radial Factor", 2.0, 1, 100000, "")]
    [IntFieldDisplay(nameof(HarmonicCount), "Harmonic Count", 10, 1, 1000, "")]
    public class RovingHarmonicComplexCarrierDistribution : RandomizingDoubleProperty, ICarrierDistribution
    {
        [DisplayInputField(nameof(HarmonicCount))]
        public int HarmonicCount { get; set; }

        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.Tone;

        /// <summary>
        /// Returns the harmonics of the current DoubleValue.
        /// </summary>
        IEnumerable<ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target) =>
            CarrierTones.Harmonics(DoubleValue, HarmonicCount);
    }
}
