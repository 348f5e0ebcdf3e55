/*
 * Supplies the glide's change in hertz from the inherited controlled-property GetValue, with a
 * separate result for target and standard. The attributes set the editable fields and defaults:
 * base 20 Hz, convergence 0, limits 0–10000 Hz, standard 0 Hz, base major factor 2, steps to major
 * factor 10 and step size 2 Hz.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [DoubleFieldDisplay("BaseValue", "Base Frequency Change", 20.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Frequency Change", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Min", "Minimum Frequency Change", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("Max", "Maximum Frequency Change", 10000.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Frequency Change", 0.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 100000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 2.0, 0.0, 100000.0, "Hz")]
    public class ControlledFrequencyChangeDelta : ControlledDoubleProperty, IFrequencyChangeDelta {

        double IFrequencyChangeDelta.GetFrequencyChangeDelta(bool target) {
            return GetValue(target);
        }
    }
}
