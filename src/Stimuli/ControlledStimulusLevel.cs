/*
 * Supplies a single, non-dichotic presentation level whose value comes from the
 * ControlledSimpleDoubleProperty base. The attributes set its editable settings, starting from a
 * 50 dB base level inside a −20 to 90 dB range.
 */
using UnityEngine;

namespace Stimuli
{
    [DoubleFieldDisplay("BaseValue", "Base Presentation Level", 50, -100, 200, "dB")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Presentation Level", 0, -100, 200, "dB")]
    [DoubleFieldDisplay("Min", "Minimum Presentation Level", -20, -100, 200, "dB")]
    [DoubleFieldDisplay("Max", "Maximum Presentation Level", 90, -100, 200, "dB")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2, 1, 200, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10, 1, 200, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2, 0, 200, "dB")]
    public class ControlledStimulusLevel : ControlledSimpleDoubleProperty, IStimulusLevel
    {
        double IStimulusLevel.GetStimulusLevel()
            => GetValue();

        bool IStimulusLevel.IsDichotic()
            => false;

        (double, double) IStimulusLevel.GetStimulusLevels()
        {
            // GetValue is called once, so both ears receive the same number.
            var l = GetValue();
            return (l, l);
        }
    }
}
