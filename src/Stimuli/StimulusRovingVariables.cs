/*
 * Supplies the selectable stimulus settings: carrier sources (roving pure tone, white noise),
 * fixed and roving numeric values, inter-stimulus and intertrial durations, standard-value rules,
 * ear presentation choices and a linear radial rove. The attributes on each class declare the
 * editor field, its default, minimum, maximum and unit. The roving classes read DoubleValue or
 * IntValue from their randomizing base classes. The duration classes store milliseconds and return
 * seconds. RandomizedLateralization keeps state: InitiatePhase draws a channel, and
 * GenerationFrequency decides whether that draw is kept per thread, shared, or ignored in favour
 * of a fresh draw on every read.
 */
using BGC.Audio;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Stimuli
{
    /// <summary>
    /// The defaults agree with each other: a central value of 300 Hz with a radius of 100 Hz spans
    /// the 200 to 400 Hz bounds. The radial factor has a minimum of 1, unlike the other fields,
    /// which start at 0.
    /// </summary>
    [PropertyChoiceTitle("Pure Tone (Roving)")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay(nameof(LowerBound), "Frequency Lower Bound", 200.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(UpperBound), "Frequency Upper Bound", 400.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(CentralValue), "Frequency Central Value", 300.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Frequency Roving Radius", 100.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Frequency Roving Radial Factor", 2.0, 1, 100000, "")]
    public class RovingSingleToneCarrierComposition : RandomizingDoubleProperty, ICarrierComposition
    {
        /// <summary>
        /// Starts as null, so a waveform must be chosen from the three listed types before
        /// GetCarrierStream is called, because that method calls Waveform.GetStream directly.
        /// </summary>
        [AppendSelection(
            typeof(Synthesized.SingleSineWaveform),
            typeof(Synthesized.SquareWaveform),
            typeof(Synthesized.TriangleWaveform))]
        public Synthesized.IWaveform Waveform { get; set; } = null;

        /// <summary>
        /// Builds one carrier at the frequency now held in DoubleValue, and returns the same
        /// frequency whether target is true or false.
        /// </summary>
        public BGC.Audio.ComplexCarrierTone GetCarrierTone(bool target)
        {
            return new BGC.Audio.ComplexCarrierTone(this.DoubleValue);
        }

        /// <summary>
        /// Because this is an iterator, DoubleValue is read only when enumeration starts, not when
        /// the method is called, and exactly one tone is yielded.
        /// </summary>
        IEnumerable<BGC.Audio.ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target)
        {
            yield return new BGC.Audio.ComplexCarrierTone(this.DoubleValue);
        }

        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Tone;

        /// <summary>
        /// Passes the single tone from GetCarrierTone to the selected waveform, which turns it into
        /// a playable stream.
        /// </summary>
        BGC.Audio.IBGCStream ICarrierComposition.GetCarrierStream(bool target)
        {
            return this.Waveform.GetStream(this.GetCarrierTone(target));
        }

        Synthesized.IWaveform ICarrierComposition.GetWaveform()
        {
            return this.Waveform;
        }
    }

    /// <summary>
    /// Has the same fields and defaults as the roving composition above but implements the
    /// distribution interface, so it offers no waveform and no stream.
    /// </summary>
    [PropertyChoiceTitle("Pure Tone (Roving)")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [DoubleFieldDisplay(nameof(LowerBound), "Frequency Lower Bound", 200.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(UpperBound), "Frequency Upper Bound", 400.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(CentralValue), "Frequency Central Value", 300.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Frequency Roving Radius", 100.0, 0, 100000, "Hz")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Frequency Roving Radial Factor", 2.0, 1, 100000, "")]
    public class RovingSingleToneCarrierDistribution : RandomizingDoubleProperty, ICarrierDistribution
    {
        /// <summary>
        /// Returns one tone at the current DoubleValue, whatever the target flag.
        /// </summary>
        public BGC.Audio.ComplexCarrierTone GetCarrierTone(bool target)
        {
            return new BGC.Audio.ComplexCarrierTone(this.DoubleValue);
        }

        /// <summary>
        /// Yields exactly one tone, read lazily when enumeration begins.
        /// </summary>
        IEnumerable<BGC.Audio.ComplexCarrierTone> ICarrierDistribution.GetCarrierTones(bool target)
        {
            yield return new BGC.Audio.ComplexCarrierTone(this.DoubleValue);
        }

        CarrierScheme ICarrierDistribution.CarrierScheme => CarrierScheme.Tone;
    }

    /// <summary>
    /// Noise can only be produced as a stream; the tone, tone-list and waveform requests throw
    /// StimulusCompositionException carrying this group's path.
    /// </summary>
    [PropertyChoiceTitle("White Noise")]
    public class WhiteNoiseCarrierComposition : RandomizingStimulusPropertyGroup, ICarrierComposition
    {
        /// <summary>
        /// Reports Stream, the one carrier query this class answers without throwing.
        /// </summary>
        CarrierScheme ICarrierComposition.CarrierScheme => CarrierScheme.Stream;

        public BGC.Audio.ComplexCarrierTone GetCarrierTone(bool target)
        {
            throw new Exceptions.StimulusCompositionException("WhiteNoiseCarrierCompositions cannot return pure tones", this.GetGroupPath());
        }

        IEnumerable<BGC.Audio.ComplexCarrierTone> ICarrierComposition.GetCarrierTones(bool target)
        {
            throw new Exceptions.StimulusCompositionException("WhiteNoiseCarrierCompositions cannot return carrier tone collections", this.GetGroupPath());
        }

        Synthesized.IWaveform ICarrierComposition.GetWaveform()
        {
            throw new Exceptions.StimulusCompositionException("WhiteNoiseCarrierCompositions cannot return waveforms", this.GetGroupPath());
        }

        /// <summary>
        /// Each call creates a new noise stream that draws from this group's Randomizer, so all
        /// streams made by one instance share that generator.
        /// </summary>
        BGC.Audio.IBGCStream ICarrierComposition.GetCarrierStream(bool target)
        {
            return new BGC.Audio.Synthesis.ContinuousWhiteNoiseStream(this.Randomizer);
        }
    }

    /// <summary>
    /// Returns the stored Value unchanged every time it is asked.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [FieldMirrorDisplay(nameof(Value), "Value", "Value")]
    public class FixedSimpleValueBehavior<T> : SimpleValueStore<T>, ISimpleValueBehavior<T>
    {
        T ISimpleValueBehavior<T>.GetValue()
        {
            return this.Value;
        }
    }

    /// <summary>
    /// Shows the randomizing base class's fields through mirror displays instead of declaring its
    /// own defaults, unlike the roving classes above.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [FieldMirrorDisplay(nameof(GenerationFrequency), nameof(GenerationFrequency), "Generation Frequency")]
    [FieldMirrorDisplay(nameof(LowerBound), nameof(LowerBound), "Lower Bound")]
    [FieldMirrorDisplay(nameof(UpperBound), nameof(UpperBound), "Upper Bound")]
    [FieldMirrorDisplay(nameof(CentralValue), nameof(CentralValue), "Central Value")]
    [FieldMirrorDisplay(nameof(RovingRadius), nameof(RovingRadius), "Roving Radius")]
    [FieldMirrorDisplay(nameof(RovingRadialFactor), nameof(RovingRadialFactor), "Roving Radial Factor")]
    public class RovingSimpleDoubleValueBehavior : RandomizingDoubleProperty, IValueBehavior<double>, ISimpleValueBehavior<double>
    {
        /// <summary>
        /// Both interface methods return the same DoubleValue; the target flag in the other
        /// overload does not change the result.
        /// </summary>
        double ISimpleValueBehavior<double>.GetValue()
        {
            return this.DoubleValue;
        }

        double IValueBehavior<double>.GetValue(bool target)
        {
            return this.DoubleValue;
        }
    }


    /// <summary>
    /// Holds a fixed integer and exposes it through IValueBehavior&lt;int&gt;.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [FieldMirrorDisplay(nameof(Value), "Value", "Value")]
    public class FixedIntValueBehavior : SimpleIntValueStore, IValueBehavior<int>
    {
        int IValueBehavior<int>.GetValue(bool target)
        {
            // An explicit interface member cannot be reached through this, so the call resolves to
            // the GetValue(bool) inherited from SimpleIntValueStore and does not recurse.
            return this.GetValue(target);
        }
    }

    /// <summary>
    /// Has no radial factor field, unlike the double-valued roving classes.
    /// </summary>
    [PropertyChoiceTitle("Roving")]
    [FieldMirrorDisplay(nameof(GenerationFrequency), nameof(GenerationFrequency), "Generation Frequency")]
    [FieldMirrorDisplay(nameof(LowerBound), nameof(LowerBound), "Lower Bound")]
    [FieldMirrorDisplay(nameof(UpperBound), nameof(UpperBound), "Upper Bound")]
    [FieldMirrorDisplay(nameof(CentralValue), nameof(CentralValue), "Central Value")]
    [FieldMirrorDisplay(nameof(RovingRadius), nameof(RovingRadius), "Roving Radius")]
    public class RovingIntValueBehavior : RandomizingIntProperty, IValueBehavior<int>, ISimpleValueBehavior<int>
    {
        /// <summary>
        /// Both interface methods return the same IntValue, whatever the target flag.
        /// </summary>
        int IValueBehavior<int>.GetValue(bool target)
        {
            return this.IntValue;
        }

        int ISimpleValueBehavior<int>.GetValue()
        {
            return this.IntValue;
        }
    }

    /// <summary>
    /// Stores the gap in milliseconds as the editor shows it.
    /// </summary>
    [DoubleFieldDisplay(nameof(Value), "Duration", 500.0, 0, 10000, "ms")]
    public class FixedInterStimulusDuration : SimpleValueStore<double>, IInterStimulusDuration
    {
        double IInterStimulusDuration.GetDuration()
        {
            // Converts milliseconds to seconds: the 500 ms default becomes 0.5.
            return 0.001 * this.Value;
        }
    }

    /// <summary>
    /// The defaults are consistent: 500 ms plus or minus 100 ms gives the 400 and 600 ms bounds.
    /// </summary>
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay(nameof(LowerBound), "Duration Lower Bound", 400.0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(UpperBound), "Duration Upper Bound", 600.0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(CentralValue), "Duration Central Value", 500.0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Duration Roving Radius", 100.0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Duration Roving Radial Factor", 2.0, 1, 100000, "")] 
    public class RovingInterStimulusDuration : RandomizingDoubleProperty, IInterStimulusDuration
    {
        double IInterStimulusDuration.GetDuration()
        {
            // The roved value is in milliseconds, so a draw of 437 ms returns 0.437 seconds.
            return 0.001 * this.DoubleValue;
        }
    }

    [DoubleFieldDisplay(nameof(Value), "Duration", 1000.0, 0, 10000, "ms")]
    public class FixedIntertrialInterval : SimpleValueStore<double>, IIntertrialInterval
    {
        double IIntertrialInterval.GetDuration()
        {
            // The 1000 ms default becomes 1.0 second.
            return 0.001 * this.Value;
        }
    }

    /// <summary>
    /// The defaults are consistent: 1000 ms plus or minus 150 ms gives the 850 and 1150 ms bounds.
    /// </summary>
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [DoubleFieldDisplay(nameof(LowerBound), "Interval Lower Bound", 850.0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(UpperBound), "Interval Upper Bound", 1150.0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(CentralValue), "Interval Central Value", 1000.0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(RovingRadius), "Interval Roving Radius", 150.0, 0, 10000, "ms")]
    [DoubleFieldDisplay(nameof(RovingRadialFactor), "Interval Roving Radial Factor", 2.0, 1, 100000, "")]
    public class RovingIntertrialInterval : RandomizingDoubleProperty, IIntertrialInterval
    {
        double IIntertrialInterval.GetDuration()
        {
            // Scales the roved millisecond value to seconds, in the same way as the roving
            // inter-stimulus duration.
            return 0.001 * this.DoubleValue;
        }
    }

    /// <summary>
    /// The standard always equals the target value passed in, so both stimuli share one value.
    /// </summary>
    [PropertyChoiceTitle("Mirrored")]
    public class MirroredStandardBehavior<T> : StimulusPropertyGroup, IStandardBehavior<T>
    {
        T IStandardBehavior<T>.GetStandard(T targetValue)
        {
            return targetValue;
        }
    }

    /// <summary>
    /// The standard is a separately entered fixed value and ignores the target.
    /// </summary>
    [PropertyChoiceTitle("Fixed")]
    [FieldMirrorDisplay(nameof(StandardValue), nameof(StandardValue), "Standard Value")]
    public class SplitStandardBehavior<T> : StimulusPropertyGroup, IStandardBehavior<T>
    {
        [DisplayInputField(nameof(StandardValue))]
        public T StandardValue { get; set; }

        /// <summary>
        /// Paired with StandardValue through DisplayInputFieldKey so the editor can link the field
        /// to its key.
        /// </summary>
        [DisplayInputFieldKey(nameof(StandardValue))]
        public string StandardValueKey { get; set; }

        T IStandardBehavior<T>.GetStandard(T targetValue)
        {
            return this.StandardValue;
        }
    }

    [PropertyChoiceTitle("Fixed", "Fixed Lateralization")]
    [EnumDropdownDisplay(nameof(Value), "Presentation", 2, "AudioChannelPresentationNames")]
    public class FixedLateralization : SimpleValueStore<BGC.Audio.AudioChannel>, IPresentationOptions
    {
        BGC.Audio.AudioChannel IPresentationOptions.GetAudioChannel()
        {
            // Returns whichever channel was picked in the dropdown.
            return this.Value;
        }
    }

    /// <summary>
    /// Always presents on the left channel.
    /// </summary>
    [PropertyChoiceTitle("Monaural Left")]
    public class MonauralLeftPresentation : StimulusPropertyGroup, IPresentationOptions
    {
        BGC.Audio.AudioChannel IPresentationOptions.GetAudioChannel()
        {
            return AudioChannel.Left;
        }
    }

    /// <summary>
    /// Always presents on the right channel.
    /// </summary>
    [PropertyChoiceTitle("Monaural Right")]
    public class MonauralRightPresentation : StimulusPropertyGroup, IPresentationOptions
    {
        BGC.Audio.AudioChannel IPresentationOptions.GetAudioChannel()
        {
            return AudioChannel.Right;
        }
    }

    /// <summary>
    /// Always presents on both channels.
    /// </summary>
    [PropertyChoiceTitle("Binaural")]
    public class BinauralPresentation : StimulusPropertyGroup, IPresentationOptions
    {
        BGC.Audio.AudioChannel IPresentationOptions.GetAudioChannel()
        {
            return AudioChannel.Both;
        }
    }

    /// <summary>
    /// Picks the presentation channel at random, either at a chosen phase or on every read,
    /// depending on GenerationFrequency.
    /// </summary>
    [PropertyChoiceTitle("Randomized Lateralization", "Random")]
    [EnumDropdownDisplay(nameof(GenerationFrequency), "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq123")]
    [BoolDisplay(nameof(MonauralOnly), "Monaural Only", true)]
    public class RandomizedLateralization : RandomizingStimulusPropertyGroup, IPresentationOptions
    {
        /// <summary>
        /// Used only when GenerationFrequency is Interval, so each thread keeps its own drawn
        /// channel; a thread that has not stored one yet reads Both.
        /// </summary>
        private System.Threading.ThreadLocal<BGC.Audio.AudioChannel> _threadLocalAudioChannel 
            = new System.Threading.ThreadLocal<BGC.Audio.AudioChannel>(() => AudioChannel.Both);

        /// <summary>
        /// A single value shared by all threads, used for Trial and Task frequencies and as the
        /// fallback for unknown phases.
        /// </summary>
        private BGC.Audio.AudioChannel _audioChannel = AudioChannel.Both;

        [DisplayInputField(nameof(GenerationFrequency))]
        public GenerationPhase GenerationFrequency { get; set; }

        [DisplayInputField(nameof(MonauralOnly))]
        public bool MonauralOnly { get; set; }

        private BGC.Audio.AudioChannel AudioChannel
        {
            get
            {
                // With Instance every read draws a new channel, so two reads in a row can differ;
                // the other phases return the stored draw.
                switch (this.GenerationFrequency)
                {
                    case GenerationPhase.Instance:
                        return this.GetRandomValue();
                    case GenerationPhase.Interval:
                        return this._threadLocalAudioChannel.Value;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        return this._audioChannel;
                    default:
                        UnityEngine.Debug.LogError($"Unexpected GenerationPhase: {this.GenerationFrequency}");
                        return this._audioChannel;
                }
            }
            set
            {
                // With Instance the value is discarded, because the getter never reads stored
                // state for that phase.
                switch (this.GenerationFrequency)
                {
                    case GenerationPhase.Interval:
                        this._threadLocalAudioChannel.Value = value;
                        break;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        this._audioChannel = value;
                        break;
                    case GenerationPhase.Instance:
                        break;
                    default:
                        UnityEngine.Debug.LogError($"Unexpected GenerationPhase: {this.GenerationFrequency}");
                        this._audioChannel = value;
                        break;
                }
            }
        }

        BGC.Audio.AudioChannel IPresentationOptions.GetAudioChannel()
        {
            return this.AudioChannel;
        }

        private BGC.Audio.AudioChannel GetRandomValue()
        {
            // The return value of this.Randomizer.Next() is exclusive to the passed maxValue, so we must pass a value after the final option
            return this.MonauralOnly 
                ? (BGC.Audio.AudioChannel)this.Randomizer.Next((int)BGC.Audio.AudioChannel.Left, (int)BGC.Audio.AudioChannel.Right + 1) 
                : (BGC.Audio.AudioChannel)this.Randomizer.Next((int)BGC.Audio.AudioChannel.Left, (int)BGC.Audio.AudioChannel.Both + 1);
        }

        /// <summary>
        /// A Task start always draws, which gives a starting channel for every frequency. The
        /// setter then decides where the draw goes: with Interval it lands only in the current
        /// thread's slot, and with Instance it is dropped.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase)
        {
            switch (phase)
            {
                case GenerationPhase.Task:
                    this.AudioChannel = this.GetRandomValue();
                    break;
                case GenerationPhase.Interval:
                case GenerationPhase.Trial:
                    // Redraws only when the starting phase matches the configured frequency. For
                    // example, with Trial, each trial gets a new channel and Interval starts leave
                    // it unchanged.
                    if (phase == this.GenerationFrequency)
                        this.AudioChannel = this.GetRandomValue();
                    break;
                case GenerationPhase.Instance:
                    // Do nothing
                    break;
                default:
                    UnityEngine.Debug.LogError($"Unexpected GenerationPhase value: {phase}");
                    break;
            }
        }
    }



    /// <summary>
    /// Draws values uniformly around a central value, within a radius on either side.
    /// </summary>
    [PropertyChoiceTitle("Linear Radial Rove")]
    [FieldMirrorDisplay(nameof(CentralValue), nameof(CentralValue), "Central Value")]
    [FieldMirrorDisplay(nameof(RovingRadius), nameof(RovingRadius), "Roving Radius")]
    public class LinearRadialRove : StimulusPropertyGroup, IRovingDoubleBehavior
    {
        [DisplayInputField(nameof(CentralValue))]
        public double CentralValue { get; set; }

        [DisplayInputField(nameof(RovingRadius))]
        public double RovingRadius { get; set; }

        [DisplayInputFieldKey(nameof(CentralValue))]
        public string CentralValueKey { get; set; }

        [DisplayInputFieldKey(nameof(RovingRadius))]
        public string RovingRadiusKey { get; set; }

        double IRovingDoubleBehavior.GetRandomValue(Random Randomizer)
        {
            // NextDouble lies in [0, 1), so the factor lies in [-1, 1). For example, with a centre
            // of 300, a radius of 100 and a draw of 0.25, the result is 300 + 100 × (−0.5) = 250.
            return this.CentralValue + this.RovingRadius * (2.0 * Randomizer.NextDouble() - 1.0);
        }

        /// <summary>
        /// The lower bound is reached only when NextDouble returns 0. The upper bound is approached
        /// but not reached, because NextDouble never returns 1.
        /// </summary>
        double IRovingDoubleBehavior.LowerBound => this.CentralValue - this.RovingRadius;

        double IRovingDoubleBehavior.UpperBound => this.CentralValue + this.RovingRadius;
    }
}
