/*
 * Builds the audio for a spectrotemporal modulation stimulus by reading each configured part for
 * target or standard and passing the values to ChiSTMAudioClip. The stimulus-level ripple
 * direction is translated to the clip's own enum, and an unexpected value is logged and treated as
 * Up. Component distribution values take no target flag, so target and standard share bandwidth,
 * spacing and spacing kind.
 */
using UnityEngine;
using BGC.Audio;
using BGC.Audio.Synthesis;

namespace Stimuli.STM {
    public class ChiSTMRenderer : SoundBase {

        private ChiSTMStimulus Stimulus { get { return stimBase as ChiSTMStimulus; } }

        public ChiSTMRenderer(ChiSTMStimulus stimulus)
            : base(stimulus) { }

        protected override IBGCStream BuildBuffer(bool target, int index) {
            var tempModRate = Stimulus.TemporalModulationRate.GetTemporalModulationRate(target);
            var specModRate = Stimulus.SpectralModulationRate.GetSpectralModulationRate(target);
            ChiSTMAudioClip.RippleDirection ripDir;

            switch (Stimulus.RippleDirection.GetRippleDirection(target)) {
                default:
                    Debug.LogError(string.Format("Unexpected RippleDirection: {0}",
                        Stimulus.RippleDirection.GetRippleDirection(target)));
                    goto case RippleDirection.Up;
                case RippleDirection.Up:
                    ripDir = ChiSTMAudioClip.RippleDirection.Up;
                    break;
                case RippleDirection.Down:
                    ripDir = ChiSTMAudioClip.RippleDirection.Down;
                    break;
            }

            // The arguments are positional and several are plain doubles, so their order
            // (bandwidth before frequency spacing, spectral rate before temporal rate) has to stay
            // aligned with the clip constructor.
            return new ChiSTMAudioClip(Stimulus.StimulusDuration.GetStimulusDuration(target),
                Stimulus.LowestFrequency.GetLowestFrequency(target),
                Stimulus.ComponentDistribution.GetBandwidth(),
                Stimulus.ComponentDistribution.GetFrequencySpacing(),
                Stimulus.ModulationDepth.GetModulationDepth(target),
                specModRate,
                tempModRate,
                120.0,
                ripDir,
                Stimulus.ComponentDistribution.GetComponentSpacing(),
                Randomizer);
        }
    }
}
