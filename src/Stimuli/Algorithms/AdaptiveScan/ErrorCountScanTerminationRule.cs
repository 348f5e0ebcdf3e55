using UnityEngine;

namespace Stimuli.Algorithms.AdaptiveScan
{
  [PropertyChoiceTitle("Error Count", "", ChoiceRenderingModifier.Normal)]
  [IntFieldDisplay(
    "Value",
    "Error Count",
    3,
    1,
    10000,
    "errors"
  )]
  /// <summary>
  /// Defines a stopping rule for a scan based on error count from its start.
  /// </summary>
  public class ErrorCountScanTerminationRule : SimpleValueStore<int>, IScanTerminationRule
  {
    /// <summary>
    /// Ends the scan once errors since its start reach Value; with Value 3, the third error stops
    /// it.
    /// </summary>
    bool IScanTerminationRule.IsDone(int errorCount)
    {
      return errorCount >= Value;
    }
  }
}
