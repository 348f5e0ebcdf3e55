/*
 * Chooses the ripple direction, Up or Down, for the target and standard intervals. The fixed
 * choice returns its stored direction for the target and asks a pluggable standard behavior to
 * derive the standard from it. The random choice draws a direction and keeps it according to its
 * generation frequency: drawn fresh on every read, held per thread for an interval, or shared for
 * a trial or the whole task. InitiatePhase must be called as each phase begins so the stored draw
 * is refreshed before it is read.
 */
using UnityEngine;

namespace Stimuli.STM {
    [PropertyChoiceTitle("Fixed")]
    [EnumDropdownDisplay("Value", "Direction", 0, "GetRippleChoices")]
    public class FixedRippleDirection : SimpleValueStore<RippleDirection>, IRippleDirection {

        /// <summary>
        /// StandardBehavior has no default and is read only for the standard interval, so it must
        /// be chosen before a standard is requested.
        /// </summary>
        [AppendSelection(typeof(Stimuli.MirroredStandardBehavior<RippleDirection>),
            typeof(Stimuli.SplitStandardBehavior<RippleDirection>)
            )]
        public IStandardBehavior<RippleDirection> StandardBehavior { get; set; }

        /// <summary>
        /// The dropdown attribute above refers to this method by name. It lists only Up and Down,
        /// so MAX is never offered.
        /// </summary>
        public static System.Collections.Generic.List<ValueNamePair> GetRippleChoices() =>
            new System.Collections.Generic.List<ValueNamePair> {
                new ValueNamePair((int)RippleDirection.Up, RippleDirection.Up.ToDisplayName()),
                new ValueNamePair((int)RippleDirection.Down, RippleDirection.Down.ToDisplayName())
            };

        RippleDirection IRippleDirection.GetRippleDirection(bool target) {
            return target ? Value : StandardBehavior.GetStandard(Value);
        }
    }

    [PropertyChoiceTitle("Random")]
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq0123")]
    public class RandomRippleDirection : RandomizingStimulusPropertyGroup, IRippleDirection {

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        /// <summary>
        /// Target and standard share the drawn direction.
        /// </summary>
        RippleDirection IRippleDirection.GetRippleDirection(bool target) {
            return RippleDirection;
        }

        private RippleDirection _rippleDirection;
        /// <summary>
        /// Each thread's value starts as MAX until InitiatePhase(Interval) assigns a draw on that
        /// thread, so intervals built on different threads keep their own directions.
        /// </summary>
        private System.Threading.ThreadLocal<RippleDirection> _threadLocalRippleDirection =
            new System.Threading.ThreadLocal<RippleDirection>(() => RippleDirection.MAX);

        /// <summary>
        /// Instance draws on every read, Interval keeps one value per thread, Trial and Task
        /// share one field.
        /// </summary>
        private RippleDirection RippleDirection {
            get {
                switch (GenerationFrequency) {
                    default:
                        Debug.LogError(string.Format("Unexpected GenerationPhase: {0}", GenerationFrequency));
                        // An unknown phase is logged and then handled as Trial, reading the shared
                        // field.
                        goto case GenerationPhase.Trial;
                    case GenerationPhase.Instance:
                        return GetRandomValue();
                    case GenerationPhase.Interval:
                        return _threadLocalRippleDirection.Value;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        return _rippleDirection;
                }
            }
            set {
                switch (GenerationFrequency) {
                    default:
                        Debug.LogError(string.Format("Unexpected GenerationPhase: {0}", GenerationFrequency));
                        _rippleDirection = value;
                        break;
                    case GenerationPhase.Instance:
                        // Instance mode stores nothing, since every read draws anew, so any
                        // assignment is discarded.
                        break;
                    case GenerationPhase.Interval:
                        _threadLocalRippleDirection.Value = value;
                        break;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        _rippleDirection = value;
                        break;
                }
            }
        }

        private RippleDirection GetRandomValue() {
            // Draws from 0 up to MAX, which the enum notes is never drawn, giving Up or Down.
            return (RippleDirection)Randomizer.Next(0, (int)RippleDirection.MAX);
        }

        public override void InitiatePhase(GenerationPhase phase) {
            switch (phase) {
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
                case GenerationPhase.Instance:
                    break;
                // Task draws once whatever the GenerationFrequency, and the setter routes the
                // value. In Trial or Task mode this seeds the shared field; in Interval mode it
                // sets the current thread's value.
                case GenerationPhase.Task:
                    RippleDirection = GetRandomValue();
                    break;
                case GenerationPhase.Interval:
                case GenerationPhase.Trial:
                    // Interval and Trial redraw only when they match the chosen frequency. A
                    // Task-mode direction therefore survives every trial, and a Trial-mode
                    // direction survives every interval.
                    if (phase == GenerationFrequency) {
                        RippleDirection = GetRandomValue();
                    }
                    break;
            }
        }
    }

    public static class RippleExtensions {
        public static string ToDisplayName(this RippleDirection direction) {
            switch (direction) {
                default:
                    Debug.LogError(string.Format("Unexpected RippleDirection: {0}", direction));
                    // MAX or any other value logs an error and yields an empty name.
                    return "";
                case RippleDirection.Up:
                    return "Up";
                case RippleDirection.Down:
                    return "Down";
            }
        }
    }
}
