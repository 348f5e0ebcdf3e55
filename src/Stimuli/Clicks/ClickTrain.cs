/*
 * Decides which ear each click of a two-click presentation goes to, and supplies interaural delay
 * settings. The FollowingChannelBehavior extensions map a behavior to its display name and, given
 * the leading channel, to the following channel. FixedDoubleClickPresentation keeps a chosen
 * leading channel. RandomizedDoubleClickPresentation redraws the leading channel at the phase set
 * by GenerationFrequency and keeps it in storage that matches that phase. Both answer
 * IDoubleClickPresentationOptions by returning the leading channel and then passing it through
 * ToChannel for the second click. The three delay classes convert millisecond settings to seconds
 * through IInterAuralDelay.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Localization;
using BGC.UI.Panels;
using BGC.UI.Panels.Supplementary;
using BGC.Utility;

using Stimuli;
using Stimuli.Synthesized;
using Stimuli.Localization;
using Stimuli.StimulusPresentation;

namespace Stimuli.Clicks
{
    public static class ClickTrainEnumExtensions
    {
        public static string ToDisplayName(this FollowingChannelBehavior behavior)
        {
            switch(behavior)
            {
                case FollowingChannelBehavior.Same:
                    return "Same";
                case FollowingChannelBehavior.Opposite:
                    return "Opposite";
                case FollowingChannelBehavior.Both:
                    return "Both";
                case FollowingChannelBehavior.MAX:
                // MAX, which the dropdown lists never offer, shares the error branch with unknown
                // values and yields an empty name.
                default:
                    Debug.LogError("Unexpected FollowingChannelBehavior: " + behavior);

                    return "";
            }
        }

        public static AudioChannel ToChannel(this FollowingChannelBehavior behavior, AudioChannel primaryChannel)
        {
            switch(behavior)
            {
                case FollowingChannelBehavior.Same:
                    return primaryChannel;
                case FollowingChannelBehavior.Opposite:
                    // Opposite swaps Left and Right; Both has no opposite and stays Both.
                    switch(primaryChannel)
                    {
                        case AudioChannel.Left:
                            return AudioChannel.Right;
                        case AudioChannel.Right:
                            return AudioChannel.Left;
                        case AudioChannel.Both:
                            return AudioChannel.Both;
                        default:
                            // An unknown primary channel is logged and played on both ears.
                            Debug.LogError("Unexpected AudioChannel: " + primaryChannel);

                            return AudioChannel.Both;
                    }
                case FollowingChannelBehavior.Both:
                    return AudioChannel.Both;
                case FollowingChannelBehavior.MAX:
                default:
                    // Unknown behaviors are logged and fall back to following the primary channel.
                    Debug.LogError("Unexpected FollowingChannelBehavior: " + behavior);

                    return primaryChannel;
            }
        }
    }

    [PropertyChoiceTitle("Fixed Channels")]
    [EnumDropdownDisplay("LeadingChannel", "Leading Click Channel", (int)AudioChannel.Left, "AudioChannelLRBPresentationNames")]
    [EnumDropdownDisplay("FollowingChannel", "Following Click Channel", (int)FollowingChannelBehavior.Same, "GetFollowingChoices")]
    public class FixedDoubleClickPresentation : StimulusPropertyGroup, IDoubleClickPresentationOptions
    {
        [DisplayInputField("LeadingChannel")]
        public AudioChannel LeadingChannel { get; set; } = AudioChannel.Left;

        [DisplayInputField("FollowingChannel")]
        public FollowingChannelBehavior FollowingChannel { get; set; } = FollowingChannelBehavior.Same;


        AudioChannel IDoubleClickPresentationOptions.GetPrimaryAudioChannel() { return LeadingChannel; }

        /// <summary>
        /// The following channel is derived on every call, so changing LeadingChannel moves it too;
        /// e.g. Left with Opposite gives Right.
        /// </summary>
        AudioChannel IDoubleClickPresentationOptions.GetSecondaryAudioChannel() { return FollowingChannel.ToChannel(LeadingChannel); }


        /// <summary>
        /// Named by the FollowingChannel dropdown attribute; lists Same, Opposite and Both with
        /// their display names and leaves out MAX.
        /// </summary>
        public static List<ValueNamePair> GetFollowingChoices()
        {
            return new List<ValueNamePair>{new ValueNamePair((int)FollowingChannelBehavior.Same, FollowingChannelBehavior.Same.ToDisplayName()),
                                           new ValueNamePair((int)FollowingChannelBehavior.Opposite, FollowingChannelBehavior.Opposite.ToDisplayName()),
                                           new ValueNamePair((int)FollowingChannelBehavior.Both, FollowingChannelBehavior.Both.ToDisplayName())};
        }
    }

    [PropertyChoiceTitle("Randomized Leading Channel")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [EnumDropdownDisplay("FollowingChannel", "Following Click Channel", (int)FollowingChannelBehavior.Same, "GetFollowingChoices")]
    public class RandomizedDoubleClickPresentation : RandomizingStimulusPropertyGroup, IDoubleClickPresentationOptions
    {
        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField("FollowingChannel")]
        public FollowingChannelBehavior FollowingChannel { get; set; } = FollowingChannelBehavior.Same;


        /// <summary>
        /// Per-thread channel used when GenerationFrequency is Interval; a thread that has not yet
        /// drawn reads Both.
        /// </summary>
        private System.Threading.ThreadLocal<AudioChannel> _threadLocalAudioChannel = new System.Threading.ThreadLocal<AudioChannel>(() => AudioChannel.Both);
        /// <summary>
        /// Single channel shared by all threads when GenerationFrequency is Trial or Task.
        /// </summary>
        private AudioChannel _audioChannel;

        /// <summary>
        /// Reads and writes go to different stores depending on GenerationFrequency, so changing
        /// that setting switches which stored value is seen.
        /// </summary>
        private AudioChannel AudioChannel
        {
            get
            {
                switch(this.GenerationFrequency)
                {
                    case GenerationPhase.Instance:
                        // Instance draws afresh on every read, so the primary and secondary
                        // lookups each get their own draw.
                        return this.GetRandomValue();
                    case GenerationPhase.Interval:
                        return _threadLocalAudioChannel.Value;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        return _audioChannel;
                    default:
                        Debug.LogError("Unexpected GenerationPhase: " + this.GenerationFrequency);
                        return _audioChannel;
                }
            }
            set
            {
                switch(this.GenerationFrequency)
                {
                    case GenerationPhase.Interval:
                        _threadLocalAudioChannel.Value = value;
                        break;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        _audioChannel = value;
                        break;
                    case GenerationPhase.Instance:
                        // Instance keeps no stored value, so assignments are dropped.
                        break;
                    default:
                        Debug.LogError("Unexpected GenerationPhase: " + this.GenerationFrequency);
                        _audioChannel = value;
                        break;
                }
            }
        }

        AudioChannel IDoubleClickPresentationOptions.GetPrimaryAudioChannel() { return this.AudioChannel; }

        AudioChannel IDoubleClickPresentationOptions.GetSecondaryAudioChannel() { return this.FollowingChannel.ToChannel(this.AudioChannel); }


        /// <summary>
        /// Casts the integer from Randomizer.Next(0, 2) directly to AudioChannel.
        /// </summary>
        private AudioChannel GetRandomValue() { return (AudioChannel)this.Randomizer.Next(0, 2); }

        public override void InitiatePhase(GenerationPhase phase)
        {
            switch(phase)
            {
                case GenerationPhase.Task:
                    // A Task phase always redraws, whatever GenerationFrequency is. Under Interval
                    // the draw lands only in the calling thread's slot, and under Instance the
                    // setter drops it.
                    AudioChannel = GetRandomValue();
                    break;
                case GenerationPhase.Trial:
                    // Trial and Interval phases redraw only when they match GenerationFrequency;
                    // e.g. with Trial frequency, Interval phases leave the channel alone, so it
                    // holds for the whole trial.
                    if(phase == GenerationFrequency)
                    {
                        AudioChannel = GetRandomValue();
                    }

                    break;
                case GenerationPhase.Interval:
                    if(phase == GenerationFrequency)
                    {
                        AudioChannel = GetRandomValue();
                    }

                    break;
                case GenerationPhase.Instance:
                    break;
                default:
                    Debug.LogError("Unexpected GenerationPhase value: " + phase);
                    break;
            }
        }

        /// <summary>
        /// Same list as the fixed presentation's, named by this class's own FollowingChannel
        /// dropdown.
        /// </summary>
        public static List<ValueNamePair> GetFollowingChoices()
        {
            return new List<ValueNamePair>{new ValueNamePair((int)FollowingChannelBehavior.Same, FollowingChannelBehavior.Same.ToDisplayName()),
                                           new ValueNamePair((int)FollowingChannelBehavior.Opposite, FollowingChannelBehavior.Opposite.ToDisplayName()),
                                           new ValueNamePair((int)FollowingChannelBehavior.Both, FollowingChannelBehavior.Both.ToDisplayName())};
        }
    }


    [DoubleFieldDisplay("BaseValue", "Base ITD", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence ITD", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("Min", "Minimum ITD", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("Max", "Maximum ITD", 100.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard ITD", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 10000.0, "ms")]
    public class ControlledInterAuralDelay : ControlledDoubleProperty, IInterAuralDelay
    {
        /// <summary>
        /// Delay settings are in milliseconds and are returned in seconds, so the 20 ms base
        /// becomes 0.02 s; target picks the target or the standard value.
        /// </summary>
        double IInterAuralDelay.GetDelay(bool target) { return 0.001 * GetValue(target); }
    }

    [DoubleFieldDisplay("Value", "ITD", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard ITD", 0.0, 0.0, 10000.0, "ms")]
    public class FixedInterAuralDelay : SimpleDoubleValueStore, IInterAuralDelay
    {
        double IInterAuralDelay.GetDelay(bool target) { return 0.001 * GetValue(target); }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay("LowerBound", "ITD Lower Bound", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "ITD Upper Bound", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "ITD Central Value", 10.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "ITD Roving Radius", 10.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "ITD Roving Radial Factor", 2.0, 1.0, 1.0e5, "")]
    public class RovingInterAuralDelay : RandomizingDoubleProperty, IInterAuralDelay
    {
        /// <summary>
        /// Target and standard share the current roved delay; target is not consulted.
        /// </summary>
        double IInterAuralDelay.GetDelay(bool target) { return 0.001 * DoubleValue; }
    }
}
