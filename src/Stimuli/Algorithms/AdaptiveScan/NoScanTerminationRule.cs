using UnityEngine;

namespace Stimuli.Algorithms.AdaptiveScan
{
  [PropertyChoiceTitle("None", "", ChoiceRenderingModifier.Normal)]
  /// <summary>
  /// Defines a rule that does not terminate a scan.
  /// </summary>
  public class NoScanTerminationRule : StimulusPropertyGroup, IScanTerminationRule
  {
    /// <summary>
    /// Always false, whatever errorCount is, so choosing this never ends a scan.
    /// </summary>
    bool IScanTerminationRule.IsDone(int errorCount)
    {
      return false;
    }
  }
}
