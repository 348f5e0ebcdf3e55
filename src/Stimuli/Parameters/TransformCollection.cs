using System;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;

namespace Stimuli.Transforms
{
    /// <summary>
    /// The presentation level and lateralization of a stream: the stream is brought to the
    /// calibrated level of each ear (BGC.Audio Normalization) and the ear it is not presented to is
    /// silenced. The result is stereo.
    /// </summary>
    [PropertyChoiceTitle("Transforms")]
    public class TransformCollection : StimulusPropertyGroup
    {
        /// <summary>RMS the amplitude factors of Normalization apply to.</summary>
        private const double REFERENCE_RMS = 1.0;

        [PropertyGroupTitle("Presentation Level")]
        [AppendSelection(typeof(FixedStimulusLevel),
                         typeof(RovingStimulusLevel),
                         typeof(ControlledStimulusLevel),
                         typeof(DichoticStimulusLevel))]
        public IStimulusLevel StimulusLevel { get; set; }

        [PropertyGroupTitle("Lateralization")]
        [AppendSelection(typeof(FixedLateralization),
                         typeof(RandomizedLateralization))]
        public IPresentationOptions Lateralization { get; set; }

        public bool HasLevelRegulation() => StimulusLevel != null;

        /// <summary>
        /// The level is left alone when there is none, or when this is a collection's transform and
        /// every stimulus of it regulates its own level.
        /// </summary>
        private bool AppliesLevel => HasLevelRegulation() &&
            !(ParentGroup is StimulusCollection collection && collection.Stimuli.Count > 0 &&
              collection.Stimuli.All(x => x.HasLevelRegulation()));

        public IBGCStream ApplyTransforms(IBGCStream stream, bool target)
        {
            double leftFactor = 1.0;
            double rightFactor = 1.0;
            float[] input = stream.Cache().Samples;
            int channels = stream.Channels;
            int frames = input.Length / channels;

            if (AppliesLevel)
            {
                (double leftLevel, double rightLevel) = StimulusLevel.IsDichotic()
                    ? StimulusLevel.GetStimulusLevels()
                    : (StimulusLevel.GetStimulusLevel(), StimulusLevel.GetStimulusLevel());

                Normalization.GetAmplitudeFactors(leftLevel, rightLevel, out leftFactor, out rightFactor,
                    Calibration.Source.RMS, StimulusCollectionRenderer.cachedSafetyLimit);

                // The loudest channel is brought to the reference RMS, so the ears keep their ratio.
                double[] sumSquares = new double[channels];
                for (int i = 0; i < frames * channels; i++)
                {
                    sumSquares[i % channels] += (double)input[i] * input[i];
                }

                double rms = frames > 0 ? Math.Sqrt(sumSquares.Max() / frames) : 0.0;
                double scale = rms > 0.0 ? REFERENCE_RMS / rms : 0.0;
                leftFactor *= scale;
                rightFactor *= scale;
            }

            switch (Lateralization?.GetAudioChannel() ?? AudioChannel.Both)
            {
                case AudioChannel.Left:
                    rightFactor = 0.0;
                    break;
                case AudioChannel.Right:
                    leftFactor = 0.0;
                    break;
            }

            float[] output = new float[2 * frames];
            for (int frame = 0; frame < frames; frame++)
            {
                output[2 * frame] = (float)(leftFactor * input[frame * channels]);
                output[2 * frame + 1] = (float)(rightFactor * input[frame * channels + channels - 1]);
            }

            return new SimpleAudioClip(output, 2, stream.SamplingRate);
        }
    }
}
