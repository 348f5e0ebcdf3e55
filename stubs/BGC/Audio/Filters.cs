// Replacement for the maker's tools library (BGC.Audio.Filters): stream combiners and filters.
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio.Synthesis;
using BGC.Audio.Windowing;

namespace BGC.Audio.Filters
{
    /// <summary>Sums its streams; a mono stream is added to every channel. Shorter streams end in silence.</summary>
    public class StreamAdder : BGCStream
    {
        private readonly List<IBGCStream> streams = new List<IBGCStream>();
        private float[] buffer = new float[0];

        public StreamAdder(params IBGCStream[] streams) : this((IEnumerable<IBGCStream>)streams) { }

        public StreamAdder(IEnumerable<IBGCStream> streams)
        {
            this.streams.AddRange(streams);
        }

        public void AddStream(IBGCStream stream) => streams.Add(stream);

        public override int Channels => streams.Count == 0 ? 1 : streams.Max(x => x.Channels);
        public override int ChannelSamples => streams.Count == 0 ? 0 : streams.Max(x => x.ChannelSamples);
        public override float SamplingRate => streams.Count == 0 ? StandardSamplingRate : streams[0].SamplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            int channels = Channels;
            int frames = count / channels;
            int maxFrames = 0;
            Array.Clear(data, offset, frames * channels);
            foreach (IBGCStream stream in streams)
            {
                int inChannels = stream.Channels;
                if (buffer.Length < frames * inChannels)
                {
                    buffer = new float[frames * inChannels];
                }

                int readFrames = ReadFully(stream, buffer, frames * inChannels) / inChannels;
                maxFrames = Math.Max(maxFrames, readFrames);
                for (int f = 0; f < readFrames; f++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        data[offset + f * channels + c] += buffer[f * inChannels + (inChannels == 1 ? 0 : c % inChannels)];
                    }
                }
            }

            return maxFrames * channels;
        }

        internal static int ReadFully(IBGCStream stream, float[] buffer, int count)
        {
            int total = 0, read;
            while (total < count && (read = stream.Read(buffer, total, count - total)) > 0)
            {
                total += read;
            }

            return total;
        }

        public override void Reset() => streams.ForEach(x => x.Reset());

        public override IEnumerable<double> GetChannelRMS()
        {
            if (ChannelSamples != int.MaxValue)
            {
                return this.CalculateRMS();
            }

            // Endless inputs are taken as uncorrelated, so their powers add.
            int channels = Channels;
            double[] power = new double[channels];
            foreach (IBGCStream stream in streams)
            {
                double[] rms = stream.GetChannelRMS().ToArray();
                for (int c = 0; c < channels; c++)
                {
                    power[c] += Math.Pow(rms[rms.Length == 1 ? 0 : c % rms.Length], 2);
                }
            }

            return power.Select(Math.Sqrt).ToArray();
        }
    }

    /// <summary>Plays its streams one after the other.</summary>
    public class StreamConcatenator : BGCStream
    {
        private readonly List<IBGCStream> streams = new List<IBGCStream>();
        private int current;

        public StreamConcatenator(params IBGCStream[] streams)
        {
            this.streams.AddRange(streams);
        }

        public void AddStream(IBGCStream stream) => streams.Add(stream);

        public override int Channels => streams.Count == 0 ? 1 : streams[0].Channels;
        public override int ChannelSamples =>
            streams.Any(x => x.ChannelSamples == int.MaxValue) ? int.MaxValue : streams.Sum(x => x.ChannelSamples);
        public override float SamplingRate => streams.Count == 0 ? StandardSamplingRate : streams[0].SamplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            int total = 0;
            while (total < count && current < streams.Count)
            {
                int read = streams[current].Read(data, offset + total, count - total);
                if (read == 0)
                {
                    current++;
                }

                total += read;
            }

            return total;
        }

        public override void Reset()
        {
            streams.ForEach(x => x.Reset());
            current = 0;
        }
    }

    /// <summary>Interleaves mono streams into one stream with a channel per input.</summary>
    public class StreamMergeFilter : BGCStream
    {
        private readonly IBGCStream[] streams;
        private float[] buffer = new float[0];

        public StreamMergeFilter(params IBGCStream[] streams)
        {
            this.streams = streams;
        }

        public override int Channels => streams.Length;
        public override int ChannelSamples => streams.Max(x => x.ChannelSamples);
        public override float SamplingRate => streams[0].SamplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            int frames = count / streams.Length;
            if (buffer.Length < frames)
            {
                buffer = new float[frames];
            }

            int maxFrames = 0;
            for (int c = 0; c < streams.Length; c++)
            {
                int read = StreamAdder.ReadFully(streams[c], buffer, frames);
                maxFrames = Math.Max(maxFrames, read);
                for (int f = 0; f < frames; f++)
                {
                    data[offset + f * streams.Length + c] = f < read ? buffer[f] : 0f;
                }
            }

            return maxFrames * streams.Length;
        }

        public override void Reset() => Array.ForEach(streams, x => x.Reset());
        public override IEnumerable<double> GetChannelRMS() => streams.Select(x => x.GetChannelRMS().First()).ToArray();
    }

    /// <summary>Maps each sample of its input through a function of (frame, channel, sample), optionally cut to a length.</summary>
    internal sealed class SampleMapFilter : BGCStream
    {
        private readonly IBGCStream stream;
        private readonly Func<int, int, float, float> map;
        private readonly Func<IEnumerable<double>> rms;
        private readonly int length;
        private int position;

        public SampleMapFilter(IBGCStream stream, Func<int, int, float, float> map, Func<IEnumerable<double>> rms = null, int length = int.MaxValue)
        {
            this.stream = stream;
            this.map = map;
            this.rms = rms;
            this.length = Math.Min(length, stream.ChannelSamples);
        }

        public override int Channels => stream.Channels;
        public override int ChannelSamples => length;
        public override float SamplingRate => stream.SamplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            int channels = stream.Channels;
            count = (int)Math.Min(count, (long)(length - position) * channels);
            int read = stream.Read(data, offset, count);
            for (int i = 0; i < read; i++)
            {
                data[offset + i] = map(position + i / channels, i % channels, data[offset + i]);
            }

            position += read / channels;
            return read;
        }

        public override void Reset()
        {
            stream.Reset();
            position = 0;
        }

        public override IEnumerable<double> GetChannelRMS() => rms?.Invoke() ?? base.GetChannelRMS();
    }

    /// <summary>Builds each output channel from one input channel.</summary>
    internal sealed class ChannelMapFilter : BGCStream
    {
        private readonly IBGCStream stream;
        private readonly int[] map;
        private float[] buffer = new float[0];

        public ChannelMapFilter(IBGCStream stream, int[] map)
        {
            this.stream = stream;
            this.map = map;
        }

        public override int Channels => map.Length;
        public override int ChannelSamples => stream.ChannelSamples;
        public override float SamplingRate => stream.SamplingRate;

        public override int Read(float[] data, int offset, int count)
        {
            int inChannels = stream.Channels;
            int frames = count / map.Length;
            if (buffer.Length < frames * inChannels)
            {
                buffer = new float[frames * inChannels];
            }

            int read = StreamAdder.ReadFully(stream, buffer, frames * inChannels) / inChannels;
            for (int f = 0; f < read; f++)
            {
                for (int c = 0; c < map.Length; c++)
                {
                    data[offset + f * map.Length + c] = buffer[f * inChannels + map[c]];
                }
            }

            return read * map.Length;
        }

        public override void Reset() => stream.Reset();

        public override IEnumerable<double> GetChannelRMS()
        {
            double[] rms = stream.GetChannelRMS().ToArray();
            return map.Select(c => rms[c]).ToArray();
        }
    }

    public static class FilterExtensions
    {
        public const double DefaultRMS = 0.0078125;

        /// <summary>Scales every channel by one factor so the loudest channel has the given RMS.</summary>
        public static IBGCStream StandardizeRMS(this IBGCStream stream, double rms = DefaultRMS)
        {
            double current = stream.GetChannelRMS().Max();
            if (current <= 0 || double.IsNaN(current))
            {
                return stream;
            }

            return stream.Scale(rms / current);
        }

        internal static IBGCStream Scale(this IBGCStream stream, double factor)
        {
            float f = (float)factor;
            return new SampleMapFilter(stream, (frame, channel, x) => x * f,
                () => stream.GetChannelRMS().Select(x => x * Math.Abs(factor)).ToArray());
        }

        /// <summary>Fades the start and the end of the stream in and out over the given number of samples.</summary>
        public static IBGCStream Window(this IBGCStream stream, Function function, int smoothingSamples)
        {
            int length = stream.ChannelSamples;
            int ramp = Math.Max(0, Math.Min(smoothingSamples, length / 2));
            return new SampleMapFilter(stream, (frame, channel, x) =>
            {
                if (frame < ramp)
                {
                    return (float)(x * WindowFunctions.Ramp(function, frame, ramp));
                }

                if (frame >= length - ramp)
                {
                    return (float)(x * WindowFunctions.Ramp(function, length - 1 - frame, ramp));
                }

                return x;
            });
        }

        /// <summary>Surrounds the stream with the given numbers of silent samples.</summary>
        public static IBGCStream Center(this IBGCStream stream, int preSamples, int postSamples) =>
            new StreamConcatenator(new SilenceStream(stream.Channels, preSamples), stream, new SilenceStream(stream.Channels, postSamples));

        /// <summary>Reads the whole stream into memory.</summary>
        public static SimpleAudioClip Cache(this IBGCStream stream) =>
            new SimpleAudioClip(stream.ReadAll(), stream.Channels, stream.SamplingRate);

        /// <summary>Holds the stream in memory so it can be read again and split.</summary>
        public static IBGCStream StreamCache(this IBGCStream stream) => stream as SimpleAudioClip ?? stream.Cache();

        /// <summary>Mono becomes two identical channels; stereo is kept.</summary>
        public static IBGCStream SafeStereoUpChannel(this IBGCStream stream)
        {
            switch (stream.Channels)
            {
                case 1: return stream.UpChannel(2);
                case 2: return stream;
                default: throw new ArgumentException($"Cannot make a stereo stream of {stream.Channels} channels");
            }
        }

        /// <summary>Copies a mono stream into the given number of channels.</summary>
        public static IBGCStream UpChannel(this IBGCStream stream, int channels)
        {
            if (stream.Channels != 1)
            {
                throw new ArgumentException($"UpChannel expects a mono stream, not {stream.Channels} channels");
            }

            return new ChannelMapFilter(stream, new int[channels]);
        }

        public static IBGCStream IsolateChannel(this IBGCStream stream, int channel) =>
            new ChannelMapFilter(stream, new[] { channel });

        /// <summary>Splits a stereo stream into its left (returned) and right channels.</summary>
        public static IBGCStream Split(this IBGCStream stream, out IBGCStream right)
        {
            float[] samples = stream.ReadAll();
            int channels = stream.Channels;
            int frames = samples.Length / channels;
            float[] l = new float[frames], r = new float[frames];
            for (int f = 0; f < frames; f++)
            {
                l[f] = samples[f * channels];
                r[f] = samples[f * channels + Math.Min(1, channels - 1)];
            }

            right = new SimpleAudioClip(r, 1, stream.SamplingRate);
            return new SimpleAudioClip(l, 1, stream.SamplingRate);
        }

        /// <summary>Limits every sample to [-1, 1].</summary>
        public static IBGCStream HardClip(this IBGCStream stream) =>
            new SampleMapFilter(stream, (frame, channel, x) => Math.Max(-1f, Math.Min(1f, x)));

        /// <summary>Scales the stream down, if needed, so its peak fits in [-1, 1] (reads the stream once to find it).</summary>
        public static IBGCStream SlowRangeFitter(this IBGCStream stream)
        {
            float peak = stream.ReadAll().Select(Math.Abs).DefaultIfEmpty(0f).Max();
            return peak > 1f ? stream.Scale(1.0 / peak) : stream;
        }

        /// <summary>Scales mono samples in place to an RMS of 1.</summary>
        public static void NormalizeRMSMono(this float[] samples)
        {
            double sum = 0;
            foreach (float x in samples)
            {
                sum += x * x;
            }

            if (sum <= 0)
            {
                return;
            }

            float factor = (float)Math.Sqrt(samples.Length / sum);
            for (int i = 0; i < samples.Length; i++)
            {
                samples[i] *= factor;
            }
        }
    }
}
