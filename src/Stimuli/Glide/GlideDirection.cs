/*
 * Supplies the up or down direction of a glide, either fixed or random, plus display names for the
 * two directions. The fixed provider gives its configured direction to the target and lets a
 * chosen standard behavior derive the standard's direction from it. The random provider draws a
 * direction from the values below MAX and keeps it according to its generation frequency. Under
 * Instance it draws fresh on every read, under Interval it keeps a value per thread, and under
 * Trial and Task it keeps one shared field. InitiatePhase is what draws new stored values.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [EnumDropdownDisplay("Value", "Direction", 0, "GetGlideChoices")]
    public class FixedGlideDirection : SimpleValueStore<GlideDirection>, IGlideDirection {

        [AppendSelection(typeof(Stimuli.MirroredStandardBehavior<GlideDirection>),
            typeof(Stimuli.SplitStandardBehavior<GlideDirection>)
            )]
        public IStandardBehavior<GlideDirection> StandardBehavior { get; set; }

        /// <summary>
        /// Dropdown choices named by the attribute on this class: only Up and Down, so MAX is never
        /// offered.
        /// </summary>
        public static System.Collections.Generic.List<ValueNamePair> GetGlideChoices() =>
            new System.Collections.Generic.List<ValueNamePair> {
                new ValueNamePair((int)GlideDirection.Up, GlideDirection.Up.ToDisplayName()),
                new ValueNamePair((int)GlideDirection.Down, GlideDirection.Down.ToDisplayName())
            };
        
        GlideDirection IGlideDirection.GetGlideDirection(bool target) {
            // The target uses the configured value as is; the standard comes from StandardBehavior
            // applied to that value.
            return target ? Value : StandardBehavior.GetStandard(Value);
        }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Interval, "GenFreq0123")]
    public class RandomGlideDirection : RandomizingStimulusPropertyGroup, IGlideDirection {

        [DisplayInputField("GenerationFrequency")]
        public GenerationPhase GenerationFrequency { get; set; }

        GlideDirection IGlideDirection.GetGlideDirection(bool target) {
            // Ignores the target flag: within a stored phase, target and standard get the same
            // direction, while under Instance each call draws anew.
            return Direction;
        }

        private GlideDirection _direction;
        /// <summary>
        /// Per-thread store for the Interval case; a thread that reads before its own value is set
        /// gets MAX, which is neither Up nor Down.
        /// </summary>
        private System.Threading.ThreadLocal<GlideDirection> _threadLocalDirection = new System.Threading.ThreadLocal<GlideDirection>(() => GlideDirection.MAX);

        private GlideDirection Direction {
            get {
                switch (GenerationFrequency) {
                    default:
                        Debug.LogError(string.Format("Unexpected GenerationPhase: {0}", GenerationFrequency));
                        goto case GenerationPhase.Trial;
                    case GenerationPhase.Instance:
                        return GetRandomValue();
                    case GenerationPhase.Interval:
                        return _threadLocalDirection.Value;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        return _direction;
                }
            }
            set {
                switch (GenerationFrequency) {
                    default:
                        Debug.LogError(string.Format("Unexpected GenerationPhase: {0}", GenerationFrequency));
                        _direction = value;
                        break;
                    case GenerationPhase.Instance:
                        // no-op
                        break;
                    case GenerationPhase.Interval:
                        _threadLocalDirection.Value = value;
                        break;
                    case GenerationPhase.Trial:
                    case GenerationPhase.Task:
                        _direction = value;
                        break;
                }
            }
        }

        private GlideDirection GetRandomValue() {
            return (GlideDirection)Randomizer.Next(0, (int)GlideDirection.MAX);
        }

        /// <summary>
        /// Task always redraws, while Interval and Trial redraw only when they match
        /// GenerationFrequency; for example, with frequency Trial an Interval start leaves the
        /// direction alone. The setter routes the draw by GenerationFrequency, so a Task draw under
        /// Instance is discarded and under Interval lands only in the calling thread's slot.
        /// </summary>
        public override void InitiatePhase(GenerationPhase phase) {
            switch (phase) {
                default:
                    Debug.LogError(string.Format("Unexpected GenerationPhase value: {0}", phase));
                    break;
                case GenerationPhase.Instance:
                    break;
                case GenerationPhase.Task:
                    Direction = GetRandomValue();
                    break;
                case GenerationPhase.Interval:
                case GenerationPhase.Trial:
                    if (phase == GenerationFrequency) {
                        Direction = GetRandomValue();
                    }
                    break;
            }
        }
    }

    public static class GlideExtensions {
        /// <summary>
        /// Unknown values, MAX included, are logged and get an empty name.
        /// </summary>
        public static string ToDisplayName(this GlideDirection direction) {
            switch (direction) {
                default:
                    Debug.LogError(string.Format("Unexpected GlideDirection: {0}", direction));
                    return "";
                case GlideDirection.Up:
                    return "Up";
                case GlideDirection.Down:
                    return "Down";
            }
        }
    }
}
