/*
 * Finds a threshold by repeated upward scans over the steps, one trial per step. StartScan resets
 * the per-scan state (scanStart, scanErrors, bestCorrectStep). scanResults keeps every finished
 * scan for the whole run and is cleared only in Start. Each answer either moves one StepSize up or
 * closes the scan. A closed scan records its result and starts the next scan StartOffset lower,
 * until two results converge or the stopping rule ends the run.
 */
using System.Collections.Generic;
using System.Linq;

namespace Stimuli.Algorithms.AdaptiveScan
{
    [PropertyChoiceTitle("Adaptive Scan", "")]
    [PropertyChoiceInfo("Scans up through the steps, one trial per step, until the scan termination rule or the end of the range ends the scan.\n" +
                        "A scan's result is its highest correctly answered step; the next scan starts the offset below it.\n" +
                        "Ends when two scans in a row agree within the convergence range or the additional stopping rule says so, and reports the mean of the scans' results.")]
    [IntFieldDisplay("StepSize", "Scan Step Size", 1, 1, 1000, "steps")]
    [IntFieldDisplay("StartOffset", "Scan Start Offset", 4, 0, 10000, "steps")]
    [IntFieldDisplay("ConvergenceRange", "Convergence Range", 1, 0, 10000, "steps")]
    public class AdaptiveScanAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("StartOffset")]
        public int StartOffset { get; set; }

        [DisplayInputField("ConvergenceRange")]
        public int ConvergenceRange { get; set; }

        [AppendSelection(typeof(ErrorCountScanTerminationRule),
                         typeof(NoScanTerminationRule))]
        public IScanTerminationRule ScanTerminationRule { get; set; }

        [AppendSelection(typeof(NoAdditionalStoppingRule),
                         typeof(TotalScansStoppingRule),
                         typeof(TestDurationStoppingRule))]
        public IStoppingRule StoppingRule { get; set; }

        /// <summary>
        /// One result per finished scan, in order; the last two are compared for convergence.
        /// </summary>
        private readonly List<int> scanResults = new List<int>();
        private int scanStart;
        private int scanErrors;
        private int bestCorrectStep;
        private bool done;

        protected override int Start()
        {
            scanResults.Clear();
            done = false;
            return StartScan(0);
        }

        private int StartScan(int step)
        {
            scanStart = step;
            scanErrors = 0;
            // -1 marks a scan with no correct answer yet.
            bestCorrectStep = -1;
            return step;
        }

        public override bool IsDone() => done;

        public override void SubmitTrialResult(bool correct)
        {
            if (done)
            {
                return;
            }

            if (correct)
            {
                bestCorrectStep = System.Math.Max(bestCorrectStep, CurrentStep);
            }
            else
            {
                scanErrors++;
            }

            // The rule is checked first. The next step is tried only if the scan goes on, and a
            // refused step also closes the scan.
            if (!ScanTerminationRule.IsDone(scanErrors) && TryStepTo(CurrentStep + StepSize))
            {
                return;
            }

            // The scan is over: by its rule, or at the end of the parameters' range.
            int result = bestCorrectStep >= 0 ? bestCorrectStep : scanStart;
            scanResults.Add(result);
            // The first scan can never converge. With results 10 then 11 and a convergence range
            // of 1, |11 - 10| = 1 is in range and the run ends.
            done = (scanResults.Count > 1 && System.Math.Abs(result - scanResults[scanResults.Count - 2]) <= ConvergenceRange) ||
                StoppingRule.IsDone(scanResults.Count);

            if (!done)
            {
                // The next scan starts StartOffset below the result, floored at 0: a result of 10
                // with an offset of 4 starts at 6, and a result of 2 starts at 0.
                TryStepTo(StartScan(System.Math.Max(0, result - StartOffset)));
            }
        }

        /// <summary>
        /// Reports the mean of all scan results, so 10 and 11 give 10.5; before any scan ends, it
        /// reports the current step.
        /// </summary>
        protected override double GetOutputStepValue() => scanResults.Count > 0 ? scanResults.Average() : CurrentStep;
    }
}
