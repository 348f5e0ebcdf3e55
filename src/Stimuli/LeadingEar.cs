/*
 * Decides which ear gets the louder level. Two choices fix the channel. The two randomizing
 * choices draw it once per task, per interval, per trial or on every read, depending on
 * GenerationFrequency. Each randomizing class keeps a cached channel that InitiatePhase refreshes
 * when the matching phase starts, and the Channel accessor returns either that cache or, for
 * Instance, a new draw. The two randomizing classes share the same logic and differ only in the
 * frequency list their dropdown offers.
 */
using BGC.Audio;
using UnityEngine;

namespace Stimuli
{
    [PropertyChoiceTitle("Left")]
    public class LeftLeadingEar : StimulusPropertyGroup, ILeadingEar
    {
        AudioChannel ILeadingEar.Channel()
            => AudioChannel.Left;
    }

    [PropertyChoiceTitle("Right")]
    public class RightLeadingEar : StimulusPropertyGroup, ILeadingEar
    {
        AudioChannel ILeadingEar.Channel()
            => AudioChannel.Right;
    }

    /// <summary>
    /// This uses GenFreq0123 and so may also choose Instance, which redraws the channel on every
    /// read; the default is Trial.
    /// </summary>
    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, nameof(GenFreq0123))]
    public class RandomLeadingEar : RandomizingStimulusPropertyGroup, ILeadingEar
    {
        /// <summary>
        /// Cached channel used for the Task, Interval and Trial frequencies. It holds its default
        /// value until the first InitiatePhase call that draws.
        /// </summary>
        private AudioChannel _audioChannel;

        [DisplayInputField(nameof(GenerationFrequency))] 
        public GenerationPhase GenerationFrequency { get; set; }

        private AudioChannel AudioChannel
        {
            get
            {
                // With Instance, every read draws afresh, so two calls within the same trial may
                // disagree; the other frequencies return the cache.
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Instance:
                        return GetRandomValue();

                    case GenerationPhase.Task:
                    case GenerationPhase.Interval:
                    case GenerationPhase.Trial:
                        return _audioChannel;

                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _audioChannel;
                }
            }
        }

        /// <summary>
        /// The drawn integer is cast straight to AudioChannel, with no mapping in between.
        /// </summary>
        private AudioChannel GetRandomValue()
            => (AudioChannel)Randomizer.Next(0, 2);
   
        public override void InitiatePhase(GenerationPhase phase)
        {
            // Task start always redraws whatever the frequency, so each task begins with a fresh
            // channel. Interval and Trial redraw only when they equal GenerationFrequency.
            // Example: with Trial frequency, task start draws, each trial start redraws, and
            // interval starts leave the channel alone.
            switch (phase)
            {
                case GenerationPhase.Task:
                    _audioChannel = GetRandomValue();
                    break;

                case GenerationPhase.Interval:
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                    {
                        _audioChannel = GetRandomValue();
                    }
                    break;

                // Nothing is needed here, because the getter draws on every read for Instance.
                case GenerationPhase.Instance:
                    break;

                default:
                    Debug.LogError($"Unexpected GenerationPhase: {phase}");
                    break;
            }
        }

        AudioChannel ILeadingEar.Channel()
            => AudioChannel;
    }

    /// <summary>
    /// Same caching and drawing behaviour as RandomLeadingEar; only the dropdown's choice list,
    /// GenFreq123, differs.
    /// </summary>
    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, nameof(GenFreq123))]
    public class ReducedRandomLeadingEar : RandomizingStimulusPropertyGroup, ILeadingEar
    {
        private AudioChannel _audioChannel;

        [DisplayInputField(nameof(GenerationFrequency))] 
        public GenerationPhase GenerationFrequency { get; set; }

        private AudioChannel AudioChannel
        {
            get
            {
                switch (GenerationFrequency)
                {
                    case GenerationPhase.Instance:
                        return GetRandomValue();

                    case GenerationPhase.Task:
                    case GenerationPhase.Interval:
                    case GenerationPhase.Trial:
                        return _audioChannel;

                    default:
                        Debug.LogError($"Unexpected GenerationPhase: {GenerationFrequency}");
                        return _audioChannel;
                }
            }
        }

        private AudioChannel GetRandomValue()
            => (AudioChannel)Randomizer.Next(0, 2);
   
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    _audioChannel = GetRandomValue();
                    break;

                case GenerationPhase.Interval:
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency)
                    {
                        _audioChannel = GetRandomValue();
                    }
                    break;

                case GenerationPhase.Instance:
                    break;

                default:
                    Debug.LogError($"Unexpected GenerationPhase: {phase}");
                    break;
            }
        }

        AudioChannel ILeadingEar.Channel()
            => AudioChannel;
    }
}
