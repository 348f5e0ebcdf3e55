/*
 * Supplies click-duration settings and builds Gaussian-windowed click streams. Each of the three
 * duration classes answers IClickDuration in seconds, converting from millisecond settings. One
 * reads a controlled value that can differ between target and standard, one reads fixed values,
 * and one reads a roving value held by its randomizing base. The ConstructClick overloads take a
 * carrier in one of three forms, may phase-align or time-shift it, and then multiply it by a
 * GaussianEnvelope centred on peakTime.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using BGC.Audio;
using BGC.Audio.Envelopes;
using BGC.Audio.Filters;
using BGC.Debug;
using BGC.Localization;
using BGC.Mathematics;
using BGC.UI.Panels;
using BGC.UI.Panels.Supplementary;
using BGC.Utility;

using Stimuli;
using Stimuli.Synthesized;
using Stimuli.Localization;
using Stimuli.StimulusPresentation;

namespace Stimuli.Clicks
{
    [DoubleFieldDisplay("BaseValue", "Base Click Duration", 4.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Click Duration", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("Min", "Minimum Click Duration", 0.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("Max", "Maximum Click Duration", 20.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Click Duration", 4.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 10000.0, "ms")]
    public class ControlledClickDuration : ControlledDoubleProperty, IClickDuration
    {
        /// <summary>
        /// Settings are in milliseconds, and 0.001 turns them into seconds, so a 4 ms base becomes
        /// 0.004 s; target picks the target or the standard value.
        /// </summary>
        double IClickDuration.GetDuration(bool target) { return 0.001 * GetValue(target); }

        /// <summary>
        /// Takes the longer of the target and standard values, so one size covers either interval;
        /// e.g. a 4 ms target and a 6 ms standard give 0.006 s.
        /// </summary>
        double IClickDuration.GetMaxDuration() { return 0.001 * System.Math.Max(GetValue(true), GetValue(false)); }
    }

    [DoubleFieldDisplay("Value", "Click Duration", 4.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("StandardValue", "Standard Click Duration", 4.0, 0.0, 10000.0, "ms")]
    public class FixedClickDuration : SimpleDoubleValueStore, IClickDuration
    {
        double IClickDuration.GetDuration(bool target) { return 0.001 * GetValue(target); }

        double IClickDuration.GetMaxDuration() { return 0.001 * System.Math.Max(GetValue(true), GetValue(false)); }
    }

    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq0123")]
    [DoubleFieldDisplay("LowerBound", "Click Duration Lower Bound", 2.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("UpperBound", "Click Duration Upper Bound", 6.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("CentralValue", "Click Duration Central Value", 4.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadius", "Click Duration Roving Radius", 2.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("RovingRadialFactor", "Click Duration Roving Radial Factor", 2.0, 1.0, 1.0e5, "")]
    public class RovingClickDuration : RandomizingDoubleProperty, IClickDuration
    {
        /// <summary>
        /// target is ignored here: both intervals read the same current DoubleValue.
        /// </summary>
        double IClickDuration.GetDuration(bool target) { return 0.001 * DoubleValue; }

        /// <summary>
        /// Reports UpperBound rather than the current draw; the default 6 ms gives 0.006 s.
        /// </summary>
        double IClickDuration.GetMaxDuration() { return 0.001 * UpperBound; }
    }


    public static class ClickStimulus
    {
        public static IBGCStream ConstructClick(double gaussianWidth, double peakTime, IWaveform waveform, ComplexCarrierTone carrierTone, bool peakAlign = true, double sigmaFloor = 3.0)
        {
            if(peakAlign)
            {
                // Sets the phase so that 2π·f·peakTime plus the phase equals π/2 at the envelope
                // peak; e.g. f = 500 Hz and peakTime = 0.01 s give π/2 − 10π.
                carrierTone = carrierTone.WithNewPhase(0.5 * System.Math.PI - 2.0 * System.Math.PI * carrierTone.frequency * peakTime);
            }

            // The carrier stream is built first and the Gaussian then multiplies all of it;
            // sigmaFloor passes through unchanged.
            return waveform.GetStream(carrierTone).ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor));
        }

        public static IBGCStream ConstructClick(double gaussianWidth, double peakTime, IWaveform waveform, IEnumerable<ComplexCarrierTone> carrierTones, double timeShift = 0.0, double sigmaFloor = 3.0)
        {
            // Copied to a new array so each tone can be replaced in place without touching the
            // caller's sequence.
            ComplexCarrierTone[] toneArray = carrierTones.ToArray();
            if(timeShift != 0.0)
            {
                for(int index = 0; index < toneArray.Length; ++index)
                {
                    // Every tone moves by the same amount, but the envelope does not, so the
                    // window still peaks at peakTime.
                    toneArray[index] = toneArray[index].TimeShift(timeShift);
                }
            }

            return waveform.GetStream(toneArray).ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor));
        }

        public static IBGCStream ConstructClick(double gaussianWidth, double peakTime, IBGCStream carrierStream, double timeShift = 0.0, double sigmaFloor = 3.0)
        {
            if(timeShift != 0.0)
            {
                // Only the carrier moves; the envelope below still peaks at peakTime.
                carrierStream = carrierStream.TimeShift(timeShift);
            }

            return carrierStream.ApplyEnvelope(new GaussianEnvelope(gaussianWidth, peakTime, sigmaFloor));
        }
    }
}
