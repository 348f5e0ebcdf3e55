/*
 * Supplies a unitless frequency-change factor from the inherited controlled-property GetValue,
 * separately for target and standard. ProportionalFrequencyChange adds 1 to it, so the default
 * base of 0.1 means a 10% change. Other defaults are limits 0–2, standard 0, step size 0.1, base
 * major factor 2 and steps to major factor 10.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [DoubleFieldDisplay("BaseValue", "Base Change Factor", 0.1, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("ConvergenceValue", "Convergence Change Factor", 0.0, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("Min", "Minimum Change Factor", 0.0, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("Max", "Maximum Change Factor", 2.0, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("StandardValue", "Standard Change Factor", 0.0, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseMajorFactor", "Base Major Factor", 2.0, 1.0, 100.0, "")]
    [DoubleFieldDisplay("StepsToMajorFactor", "Steps To Major Factor", 10.0, 1.0, 10000.0, "")]
    [DoubleFieldDisplay("BaseStepSize", "Base Step Size", 0.1, 0.0, 10000.0, "")]
    public class ControlledFrequencyChangeFactor : ControlledDoubleProperty, IFrequencyChangeFactor {

        double IFrequencyChangeFactor.GetFrequencyChangeFactor(bool target) {
            return GetValue(target);
        }
    }
}
