/*
 * Supplies a constant, non-dichotic level from the stored Value, which defaults to 50 dB, and
 * gives both ears that same level in GetStimulusLevels.
 */
using UnityEngine;

namespace Stimuli
{
    [DoubleFieldDisplay(nameof(Value), "Presentation Level", 50, -100, 200, "dB")]
    public class FixedStimulusLevel : SimpleValueStore<double>, IStimulusLevel
    {
        double IStimulusLevel.GetStimulusLevel()
            => Value;

        bool IStimulusLevel.IsDichotic()
            => false;

        (double, double) IStimulusLevel.GetStimulusLevels()
        {
            var l = Value;
            return (l, l);
        }
    }
}
