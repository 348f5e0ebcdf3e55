// Replacement for the maker's tools library (BGC.Audio): reading and writing WAV files.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace BGC.Audio
{
    /// <summary>
    /// Writes streams as 16-bit PCM WAV files and reads WAV files back as interleaved float
    /// samples. SaveStream drains the stream from its current position into memory first, because
    /// the header's chunk sizes need the byte count; each sample is clamped to [-1, 1], scaled by
    /// 32767 and stored low byte first. Loading walks the chunks in order and takes channels, rate
    /// and width from the fmt chunk. It skips other chunks with their pad byte, converts 8, 16, 24
    /// or 32-bit integer or 32-bit float data, and drops a partial last frame. Read errors are
    /// logged and give false.
    /// </summary>
    public static class WaveEncoding
    {
        /// <summary>Writes the stream, from its current position, as a 16-bit PCM WAV file.</summary>
        public static bool SaveStream(string filepath, IBGCStream stream, bool overwrite = false)
        {
            if (File.Exists(filepath) && !overwrite)
            {
                Debug.LogError($"File already exists: {filepath}");
                return false;
            }

            MemoryStream data = new MemoryStream();
            float[] buffer = new float[4096 * stream.Channels];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    short value = (short)Math.Round(32767 * Math.Max(-1f, Math.Min(1f, buffer[i])));
                    data.WriteByte((byte)value);
                    data.WriteByte((byte)(value >> 8));
                }
            }

            int rate = (int)stream.SamplingRate;
            using (BinaryWriter writer = new BinaryWriter(File.Create(filepath)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write((int)(36 + data.Length));
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)stream.Channels);
                writer.Write(rate);
                writer.Write(rate * stream.Channels * 2);
                writer.Write((short)(stream.Channels * 2));
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write((int)data.Length);
                data.WriteTo(writer.BaseStream);
            }

            return true;
        }

        /// <summary>Loads a WAV file as a stream; false if the file is missing or not a WAV file this can read.</summary>
        public static bool LoadBGCStream(string filepath, out IBGCStream stream)
        {
            stream = null;
            if (!LoadFile(filepath, out int channels, out float[] samples, out int samplingRate))
            {
                return false;
            }

            stream = new SimpleAudioClip(samples, channels, samplingRate);
            return true;
        }

        /// <summary>Loads a WAV file's interleaved samples; false if the file is missing or not a WAV file this can read.</summary>
        public static bool LoadFile(string filepath, out int channels, out float[] samples) =>
            LoadFile(filepath, out channels, out samples, out _);

        private static bool LoadFile(string filepath, out int channels, out float[] samples, out int samplingRate)
        {
            channels = 0;
            samples = null;
            samplingRate = 0;
            if (!File.Exists(filepath))
            {
                Debug.LogError($"File not found: {filepath}");
                return false;
            }

            try
            {
                using BinaryReader reader = new BinaryReader(File.OpenRead(filepath));
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "RIFF")
                {
                    throw new InvalidDataException("not a RIFF file");
                }

                reader.ReadInt32();
                if (Encoding.ASCII.GetString(reader.ReadBytes(4)) != "WAVE")
                {
                    throw new InvalidDataException("not a WAVE file");
                }

                int format = 0, bits = 0;
                while (true)
                {
                    string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                    int size = reader.ReadInt32();
                    if (chunk == "fmt ")
                    {
                        format = reader.ReadInt16();
                        channels = reader.ReadInt16();
                        samplingRate = reader.ReadInt32();
                        reader.ReadBytes(6);
                        bits = reader.ReadInt16();
                        byte[] extra = reader.ReadBytes(size - 16 + (size & 1));
                        if (format == 0xFFFE && extra.Length >= 10)
                        {
                            format = BitConverter.ToInt16(extra, 8);
                        }
                    }
                    else if (chunk == "data")
                    {
                        if (channels <= 0 || !(format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32) || format == 3 && bits == 32))
                        {
                            throw new InvalidDataException($"unsupported format {format} with {bits} bits and {channels} channels");
                        }

                        byte[] bytes = reader.ReadBytes(size);
                        int width = bits / 8;
                        samples = new float[bytes.Length / width / channels * channels];
                        for (int i = 0; i < samples.Length; i++)
                        {
                            int at = i * width;
                            samples[i] = format == 3 ? BitConverter.ToSingle(bytes, at) : bits switch
                            {
                                8 => (bytes[at] - 128) / 128f,
                                16 => BitConverter.ToInt16(bytes, at) / 32768f,
                                24 => ((bytes[at] | bytes[at + 1] << 8 | bytes[at + 2] << 16) << 8 >> 8) / 8388608f,
                                _ => BitConverter.ToInt32(bytes, at) / 2147483648f
                            };
                        }

                        return true;
                    }
                    else
                    {
                        reader.ReadBytes(size + (size & 1));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is ArgumentException)
            {
                Debug.LogError($"Unable to read WAV file {filepath}: {e.Message}");
                channels = 0;
                samples = null;
                return false;
            }
        }
    }
}
