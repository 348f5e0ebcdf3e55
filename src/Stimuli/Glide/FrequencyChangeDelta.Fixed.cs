/*
 * Constant change in hertz returned by the inherited GetValue for target or standard; Value and
 * StandardValue both default to 20 Hz.
 */
using UnityEngine;

namespace Stimuli.Glide {
    [DoubleFieldDisplay("Value", "Frequency Change", 20.0, 0.0, 100000.0, "Hz")]
    [DoubleFieldDisplay("StandardValue", "Standard Frequency Change", 20.0, 0.0, 100000.0, "Hz")]
    public class FixedFrequencyChangeDelta : SimpleDoubleValueStore, IFrequencyChangeDelta {

        double IFrequencyChangeDelta.GetFrequencyChangeDelta(bool target) {
            return GetValue(target);
        }
    }
}
