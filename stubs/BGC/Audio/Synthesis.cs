// Replacement for the maker's tools library (BGC.Audio.Synthesis): silence, white noise and spectro-temporal ripples.
using System;
using System.Collections.Generic;
using BGC.Mathematics;

namespace BGC.Audio.Synthesis
{
    public class SilenceStream : BGCStream
    {
        private readonly int channels;
        private readonly int channelSamples;
        private int position;

        public SilenceStream(int channels, int channelSamples)
        {
            this.channels = channels;
            this.channelSamples = Math.Max(0, channelSamples);
        }

        public override int Channels => channels;
        public override int ChannelSamples => channelSamples;

        public override int Read(float[] data, int offset, int count)
        {
            int read = Math.Min(count, (channelSamples - position) * channels);
            Array.Clear(data, offset, read);
            position += read / channels;
            return read;
        }

        public override void Reset() => position = 0;
        public override IEnumerable<double> GetChannelRMS() => new double[channels];
    }

    /// <summary>Endless mono white noise, uniform in [-1, 1], drawn from the given random source.</summary>
    public class ContinuousWhiteNoiseStream : BGCStream
    {
        private readonly System.Random randomizer;

        public ContinuousWhiteNoiseStream(System.Random randomizer)
        {
            this.randomizer = randomizer;
        }

        public override int Channels => 1;
        public override int ChannelSamples => int.MaxValue;

        public override int Read(float[] data, int offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                data[offset + i] = (float)(2.0 * randomizer.NextDouble() - 1.0);
            }

            return count;
        }

        public override void Reset() { }
        public override IEnumerable<double> GetChannelRMS() => new[] { 1.0 / Math.Sqrt(3.0) };
    }

    /// <summary>
    /// Spectro-temporal ripple after Chi et al.: tones from the lowest frequency up over the
    /// bandwidth (octaves), spaced in octaves (Log) or in Hz (Linear), each with a random phase
    /// and an amplitude 1 + depth * sin(2π(temporalRate * t ∓ spectralRate * octave) + ripplePhase),
    /// so the ripple drifts up or down in frequency over time. Mono.
    /// </summary>
    public class ChiSTMAudioClip : SimpleAudioClip
    {
        public enum RippleDirection
        {
            Up = 0,
            Down
        }

        public enum ComponentSpacing
        {
            Log = 0,
            Linear
        }

        /// <param name="duration">seconds</param>
        /// <param name="lowestFrequency">Hz</param>
        /// <param name="bandwidth">octaves above the lowest frequency</param>
        /// <param name="frequencySpacing">octaves (Log) or Hz (Linear) between components</param>
        /// <param name="modulationDepth">ripple depth, 0 (none) to 1 (full)</param>
        /// <param name="spectralModulationRate">ripple density, cycles per octave</param>
        /// <param name="temporalModulationRate">ripple velocity, Hz</param>
        /// <param name="ripplePhase">ripple phase at the lowest frequency at the start, degrees</param>
        public ChiSTMAudioClip(
            double duration,
            double lowestFrequency,
            double bandwidth,
            double frequencySpacing,
            double modulationDepth,
            double spectralModulationRate,
            double temporalModulationRate,
            double ripplePhase,
            RippleDirection rippleDirection,
            ComponentSpacing componentSpacing,
            System.Random randomizer)
            : base(Synthesize(duration, lowestFrequency, bandwidth, frequencySpacing, modulationDepth,
                spectralModulationRate, temporalModulationRate, ripplePhase, rippleDirection, componentSpacing, randomizer), 1)
        {
        }

        private static float[] Synthesize(
            double duration, double lowestFrequency, double bandwidth, double frequencySpacing, double depth,
            double spectralRate, double temporalRate, double ripplePhase, RippleDirection direction,
            ComponentSpacing spacing, System.Random randomizer)
        {
            const double rate = StandardSamplingRate;
            int samples = Math.Max(0, (int)Math.Round(duration * rate));
            double highestFrequency = lowestFrequency * Math.Pow(2.0, bandwidth);

            List<double> frequencies = new List<double>();
            for (int i = 0; frequencySpacing > 0; i++)
            {
                double frequency = spacing == ComponentSpacing.Log
                    ? lowestFrequency * Math.Pow(2.0, i * frequencySpacing)
                    : lowestFrequency + i * frequencySpacing;
                if (frequency > highestFrequency * (1 + 1e-9) || frequency >= rate / 2)
                {
                    break;
                }

                frequencies.Add(frequency);
            }

            float[] output = new float[samples];
            if (frequencies.Count == 0)
            {
                return output;
            }

            double gain = 1.0 / Math.Sqrt(frequencies.Count);
            double directionSign = direction == RippleDirection.Up ? -1.0 : 1.0;
            Complex64 envelopeStep = Complex64.FromPolarCoordinates(1, 2 * Math.PI * temporalRate / rate);

            foreach (double frequency in frequencies)
            {
                double octave = Math.Log(frequency / lowestFrequency, 2);
                Complex64 carrier = Complex64.FromPolarCoordinates(1, 2 * Math.PI * randomizer.NextDouble());
                Complex64 carrierStep = Complex64.FromPolarCoordinates(1, 2 * Math.PI * frequency / rate);
                Complex64 envelope = Complex64.FromPolarCoordinates(1,
                    directionSign * 2 * Math.PI * spectralRate * octave + ripplePhase * Math.PI / 180.0);

                // Both oscillators advance by complex rotation, written out on doubles for speed.
                double cr = carrier.Real, ci = carrier.Imaginary, csr = carrierStep.Real, csi = carrierStep.Imaginary;
                double er = envelope.Real, ei = envelope.Imaginary, esr = envelopeStep.Real, esi = envelopeStep.Imaginary;
                for (int t = 0; t < samples; t++)
                {
                    output[t] += (float)(gain * (1.0 + depth * ei) * ci);
                    double next = cr * csr - ci * csi;
                    ci = cr * csi + ci * csr;
                    cr = next;
                    next = er * esr - ei * esi;
                    ei = er * esi + ei * esr;
                    er = next;
                }
            }

            return output;
        }
    }
}
