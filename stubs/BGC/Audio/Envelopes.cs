// Replacement for the maker's tools library (BGC.Audio.Envelopes): gain envelopes and their application to streams.
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio.Filters;

namespace BGC.Audio.Envelopes
{
    /// <summary>A gain per sample (frame) over a fixed number of samples.</summary>
    public abstract class BGCEnvelope
    {
        public abstract int Samples { get; }
        public abstract double GetGain(int sample);
    }

    public class ConstantEnvelope : BGCEnvelope
    {
        private readonly double value;
        private readonly int samples;

        public ConstantEnvelope(double value, int samples)
        {
            this.value = value;
            this.samples = Math.Max(0, samples);
        }

        public override int Samples => samples;
        public override double GetGain(int sample) => value;
    }

    /// <summary>Envelopes one after the other.</summary>
    public class EnvelopeConcatenator : BGCEnvelope
    {
        private readonly BGCEnvelope[] envelopes;

        public EnvelopeConcatenator(params BGCEnvelope[] envelopes)
        {
            this.envelopes = envelopes;
        }

        public override int Samples => envelopes.Sum(x => x.Samples);

        public override double GetGain(int sample)
        {
            foreach (BGCEnvelope envelope in envelopes)
            {
                if (sample < envelope.Samples)
                {
                    return envelope.GetGain(sample);
                }

                sample -= envelope.Samples;
            }

            return 0.0;
        }
    }

    public static class EnvelopeExtensions
    {
        /// <summary>Multiplies the stream by the envelope; the result lasts as long as the shorter of the two.</summary>
        public static IBGCStream ApplyEnvelope(this IBGCStream stream, BGCEnvelope envelope, TransformRMSBehavior rmsBehavior)
        {
            int samples = envelope.Samples;
            double[] gains = Enumerable.Range(0, samples).Select(envelope.GetGain).ToArray();
            Func<IEnumerable<double>> rms = null;
            if (rmsBehavior == TransformRMSBehavior.RMSUnchanged)
            {
                rms = stream.GetChannelRMS;
            }

            return new SampleMapFilter(stream, (frame, channel, x) => (float)(x * gains[frame]), rms, samples);
        }
    }
}
