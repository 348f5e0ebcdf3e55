/*
 * Sets a single-ear modulation whose modulated ear is picked at random, with the other ear given
 * the reference or silence. GenerationFrequency decides where the chosen channel is stored and
 * when it changes. InitiatePhase draws a new channel at the start of a matching phase, and the
 * AudioChannel property reads and writes the store for that frequency. GetBehavior reads the
 * channel once and builds the two-element per-ear array from it.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using BGC.Audio;
namespace Stimuli.FM
{
    [PropertyChoiceTitle("Randomized Lateralization", "")]
    [EnumDropdownDisplayAttribute("Contralateral", "Contralateral Presentation", 0, "GetModulationContraLatChoices")]
    [EnumDropdownDisplayAttribute("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    public class OneEarRandomizedModulation : RandomizingStimulusPropertyGroup, IModulationPresentation
    {
        private AudioChannel _audioChannel;
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }
        [DisplayInputField("Contralateral")]
        public FMOtherEar OtherEar { get; set; }

        /// <summary>
        /// Instance draws anew on every read and ignores writes; Interval keeps one value per
        /// thread; Trial and Task share the field _audioChannel. An unknown frequency logs an error
        /// and falls back to the field.
        /// </summary>
        private AudioChannel AudioChannel {
            get {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Instance:
                        return GetRandomValue();
                    case GenerationPhase.Interval:
                        return _threadLocalAudioChannel.Value;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        return _audioChannel;
                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _audioChannel;
                }
            }

            set {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Interval:
                        _threadLocalAudioChannel.Value = value;
                        break;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        _audioChannel = value;
                        break;
                    case GenerationPhase.Instance:
                        break;
                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        _audioChannel = value;
                        break;
                }
            }
        }

        /// <summary>
        /// Each thread starts with Both until an Interval phase sets a value on it.
        /// </summary>
        private readonly ThreadLocal<AudioChannel> _threadLocalAudioChannel =
            new ThreadLocal<AudioChannel>(() => BGC.Audio.AudioChannel.Both);

        private AudioChannel GetRandomValue()
        {
            // Next(0, 2) yields 0 or 1 under an exclusive upper bound, cast directly to the
            // channel.
            return (AudioChannel)Randomizer.Next(0, 2);
        }
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                // A Task phase always draws, whatever the frequency, so every task starts with a
                // fresh channel; under Instance the write is discarded.
                case GenerationPhase.Task:
                    AudioChannel = GetRandomValue();
                    break;
                case GenerationPhase.Trial:
                case GenerationPhase.Interval:
                    // Trial and Interval phases draw only when they match GenerationFrequency, so
                    // under Task frequency the channel drawn at task start holds for all trials.
                    if (phase == GenerationFrequency)
                    {
                        AudioChannel = GetRandomValue();
                    }
                    break;
                case GenerationPhase.Instance:
                    break;
                default:
                    Debug.LogError($"Unexpected GenerationPhase: {phase}");
                    break;
            }
        }

        public static List<ValueNamePair> GetModulationContraLatChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)FMOtherEar.Reference, FMOtherEar.Reference.ToDisplayName()),
                new ValueNamePair((int)FMOtherEar.Silence, FMOtherEar.Silence.ToDisplayName()),
            };
        }

        FMBehavior[] IModulationPresentation.GetBehavior()
        {
            var behaviors = new FMBehavior[2];
            // A single read matters under Instance, where every read draws again; it keeps the
            // target and other-ear indices consistent.
            int targetIndex = (int)AudioChannel;
            int otherIndex = 1 - targetIndex;
            behaviors[targetIndex] = FMBehavior.Modulated;
            behaviors[otherIndex] = OtherEar == FMOtherEar.Silence
                ? FMBehavior.Silence
                : FMBehavior.Reference;
            return behaviors;
        }
    }
}
