using UnityEngine;

namespace Stimuli.Algorithms.AdaptiveScan
{
  [PropertyChoiceTitle("None", "", ChoiceRenderingModifier.Normal)]
  /// <summary>
  /// Defines a rule that never signals to stop a scan.
  /// </summary>
  public class NoAdditionalStoppingRule : StimulusPropertyGroup, IStoppingRule
  {
    /// <summary>
    /// Always false, so this choice never asks the scan algorithm to stop.
    /// </summary>
    bool IStoppingRule.IsDone(int totalScans)
    {
      return false;
    }
  }
}
