/*
 * Computes a glide's end frequency by shifting the start frequency by an absolute number of hertz
 * from the selected delta provider; an unexpected direction is logged and handled as Up.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [PropertyChoiceTitle("Delta")]
    public class DeltaFrequencyChange : StimulusPropertyGroup, IFrequencyChange {

        [AppendSelection(typeof(FixedFrequencyChangeDelta),
            typeof(RovingFrequencyChangeDelta),
            typeof(ControlledFrequencyChangeDelta))]
        public IFrequencyChangeDelta FrequencyChangeDelta { get; set; }

        double IFrequencyChange.GetFinalFrequency(double frequency, bool target, GlideDirection direction) {
            var delta = FrequencyChangeDelta.GetFrequencyChangeDelta(target);
            switch (direction) {
                default:
                    Debug.LogError(string.Format("Unexpected GlideDirection: {0}", direction));
                    goto case GlideDirection.Up;
                case GlideDirection.Up:
                    // Example: start 1000 Hz with delta 20 gives 1020 Hz up and 980 Hz down; the
                    // result has no lower limit applied here.
                    return frequency + delta;
                case GlideDirection.Down:
                    return frequency - delta;
            }
        }
    }
}
