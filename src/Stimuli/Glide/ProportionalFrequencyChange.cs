/*
 * Computes a glide's end frequency by scaling the start frequency by 1 + factor, with the scale
 * never below 1, so a negative factor yields no change. Up multiplies and Down divides: a start of
 * 1000 Hz with factor 0.25 gives 1250 Hz up and 800 Hz down. An unexpected direction is logged and
 * treated as Up.
 */
using UnityEngine;
using System;
using System.Linq;

namespace Stimuli.Glide {
    [PropertyChoiceTitle("Proportional")]
    public class ProportionalFrequencyChange : StimulusPropertyGroup, IFrequencyChange {

        [AppendSelection(typeof(FixedFrequencyChangeFactor),
            typeof(RovingFrequencyChangeFactor),
            typeof(ControlledFrequencyChangeFactor))]
        public IFrequencyChangeFactor FrequencyChangeFactor { get; set; }

        double IFrequencyChange.GetFinalFrequency(double frequency, bool target, GlideDirection direction) {
            var proportion = 1 + FrequencyChangeFactor.GetFrequencyChangeFactor(target);
            proportion = Math.Max(1, proportion);
            switch (direction) {
                default:
                    Debug.LogError(string.Format("Unexpected GlideDirection: {0}", direction));
                    goto case GlideDirection.Up;
                case GlideDirection.Up:
                    return frequency * proportion;
                case GlideDirection.Down:
                    return frequency / proportion;
            }
        }
    }
}
