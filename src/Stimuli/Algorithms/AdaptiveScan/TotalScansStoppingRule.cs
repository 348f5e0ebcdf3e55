using UnityEngine;

namespace Stimuli.Algorithms.AdaptiveScan
{
  [PropertyChoiceTitle("Total Scans", "", ChoiceRenderingModifier.Normal)]
  [IntFieldDisplay(
    "Value",
    "Total Scans",
    4,
    1,
    10000,
    "scans"
  )]
  /// <summary>
  /// Defines a rule that decides whether a scan algorithm should end based on aggregate stats.
  /// </summary>
  public class TotalScansStoppingRule : SimpleValueStore<int>, IStoppingRule
  {
    /// <summary>
    /// Stops once totalScans reaches Value; with Value 4, counts 0 to 3 continue and 4 stops.
    /// </summary>
    bool IStoppingRule.IsDone(int totalScans)
    {
      return totalScans >= Value;
    }
  }
}
