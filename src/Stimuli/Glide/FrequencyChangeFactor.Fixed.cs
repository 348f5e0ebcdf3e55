/*
 * Constant unitless change factor from the inherited GetValue for target or standard; Value and
 * StandardValue both default to 0.25, a 25% change once 1 is added.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [DoubleFieldDisplay("Value", "Change Factor", 0.25, 0.0, 10000.0, "")]
    [DoubleFieldDisplay("StandardValue", "Standard Change Factor", 0.25, 0.0, 10000.0, "")]
    public class FixedFrequencyChangeFactor : SimpleDoubleValueStore, IFrequencyChangeFactor {

        double IFrequencyChangeFactor.GetFrequencyChangeFactor(bool target) {
            return GetValue(target);
        }
    }
}
