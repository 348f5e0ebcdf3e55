/*
 * Stops an adaptive scan once a configured number of minutes has passed since the Task phase
 * began, timed by Unity's Time.time clock. The scan count passed to IsDone is ignored.
 */
using UnityEngine;

namespace Stimuli.Algorithms.AdaptiveScan
{
  [PropertyChoiceTitle("Test Duration", "", ChoiceRenderingModifier.Normal)]
  [DoubleFieldDisplay(
    "Value",
    "Duration",
    5,
    0,
    10000,
    "minutes"
  )]
  /// <summary>
  /// Defines a rule for a scan to end based on how long it's been running.
  /// </summary>
  public class TestDurationStoppingRule : SimpleValueStore<double>, IStoppingRule
  {
    private double endTime = 0;

    override public void InitiatePhase(GenerationPhase phase)
    {
      switch (phase)
      {
        // Calibration and Practice leave endTime as it is, so the timer starts only when the Task
        // phase begins.
        case GenerationPhase.Calibration:
        case GenerationPhase.Practice:
          break;
        case GenerationPhase.Task:
          // Value is in minutes and Time.time is in seconds. For example, Value 5 at Time.time 100
          // gives an endTime of 400.
          endTime = Time.time + (60 * Value);
          break;
        default:
          Debug.LogError($"Unsupported GenerationPhase: {phase}");
          break;
      }
    }

    bool IStoppingRule.IsDone(int totalScans)
    {
      // Until the Task phase sets endTime, it holds 0, so this returns true.
      return Time.time >= endTime;
    }
  }
}
