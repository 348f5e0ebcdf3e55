using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;

namespace Stimuli.Synthesized
{
    [PropertyChoiceTitle("Sine")]
    public class SingleSineWaveform : StimulusPropertyGroup, IWaveform
    {
        IBGCStream IWaveform.GetStream(ComplexCarrierTone tone) =>
            new ToneStream(new[] { tone }, Math.Cos, Math.Sqrt(0.5));
    }

    [PropertyChoiceTitle("Square")]
    public class SquareWaveform : StimulusPropertyGroup, IWaveform
    {
        IBGCStream IWaveform.GetStream(ComplexCarrierTone tone) =>
            new ToneStream(new[] { tone }, phase => Math.Cos(phase) >= 0 ? 1.0 : -1.0, 1.0);
    }

    [PropertyChoiceTitle("Triangle")]
    public class TriangleWaveform : StimulusPropertyGroup, IWaveform
    {
        IBGCStream IWaveform.GetStream(ComplexCarrierTone tone) =>
            new ToneStream(new[] { tone }, phase => 2.0 / Math.PI * Math.Asin(Math.Cos(phase)), Math.Sqrt(1.0 / 3.0));
    }

    /// <summary>
    /// Endless mono stream summing periodic waves, one per tone, each scaled by the tone's amplitude
    /// magnitude and started at its phase. The shape takes the phase in radians and peaks at 1.
    /// </summary>
    public class ToneStream : BGCStream
    {
        private readonly (double frequency, double magnitude, double phase)[] tones;
        private readonly Func<double, double> shape;
        private readonly double shapeRMS;
        private int position = 0;

        public override int Channels => 1;
        public override int ChannelSamples => int.MaxValue;

        public ToneStream(IEnumerable<ComplexCarrierTone> carrierTones, Func<double, double> shape, double shapeRMS)
        {
            tones = carrierTones
                .Select(x => (x.frequency, x.amplitude.Magnitude, Math.Atan2(x.amplitude.Imaginary, x.amplitude.Real)))
                .ToArray();
            this.shape = shape;
            this.shapeRMS = shapeRMS;
        }

        /// <summary>
        /// Sums sine tones, the form every tone carrier uses for its stream.
        /// </summary>
        public static IBGCStream Sines(IEnumerable<ComplexCarrierTone> carrierTones) =>
            new ToneStream(carrierTones, Math.Cos, Math.Sqrt(0.5));

        public override int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++, position++)
            {
                double t = position / (double)SamplingRate;
                double value = 0.0;
                foreach (var (frequency, magnitude, phase) in tones)
                {
                    value += magnitude * shape(2.0 * Math.PI * frequency * t + phase);
                }
                data[offset + i] = (float)value;
            }

            return count;
        }

        public override void Reset() => position = 0;


        /// <summary>
        /// Components at distinct frequencies add in power.
        /// </summary>
        public override IEnumerable<double> GetChannelRMS()
        {
            yield return shapeRMS * Math.Sqrt(tones.Sum(x => x.magnitude * x.magnitude));
        }
    }
}
