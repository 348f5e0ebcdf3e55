/*
 * Runs constant stimuli: Start lays out the whole shuffled trial list, and each answer is tallied
 * under the step just presented. The run ends when the list is used up. The tallies in scores feed
 * GetOutputStepValue, which finds where the share correct drops below StepFraction.
 */
using System.Collections.Generic;
using System.Linq;

namespace Stimuli.Algorithms.ConstantStimulus
{
    [PropertyChoiceTitle("Constant Stimulus", "")]
    [PropertyChoiceInfo("Presents each of a fixed set of steps the same number of times, in random order.\n" +
                        "Reports the step where the share of correct answers falls through the step fraction, interpolated between steps.")]
    [IntFieldDisplay("FirstStep", "First Step", 0, 0, 10000, "")]
    [IntFieldDisplay("StepSpacing", "Step Spacing", 2, 1, 1000, "steps")]
    [IntFieldDisplay("StepCount", "Step Count", 5, 1, 100, "steps")]
    [IntFieldDisplay("Repetitions", "Repetitions per Step", 10, 1, 1000, "trials")]
    public class ConstantStimulusAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("FirstStep")]
        public int FirstStep { get; set; }

        [DisplayInputField("StepSpacing")]
        public int StepSpacing { get; set; }

        [DisplayInputField("StepCount")]
        public int StepCount { get; set; }

        [DisplayInputField("Repetitions")]
        public int Repetitions { get; set; }

        /// <summary>
        /// Unseeded, so each run gets a new order.
        /// </summary>
        private readonly System.Random random = new System.Random();
        private List<int> order = new List<int>();
        private int trial;
        /// <summary>
        /// Kept sorted by step, lowest first; the interpolation walks the steps in this order.
        /// </summary>
        private readonly SortedDictionary<int, (int correct, int total)> scores = new SortedDictionary<int, (int, int)>();

        protected override int Start()
        {
            // First step 0, spacing 2, count 5 and 10 repetitions give steps 0, 2, 4, 6 and 8, ten
            // times each: 50 trials, shuffled by random sort keys.
            order = Enumerable.Range(0, StepCount)
                .SelectMany(i => Enumerable.Repeat(FirstStep + i * StepSpacing, Repetitions))
                .OrderBy(_ => random.Next())
                .ToList();
            trial = 0;
            scores.Clear();
            // With StepCount or Repetitions at 0 the list is empty, and this index throws.
            return order[0];
        }

        public override bool IsDone() => trial >= order.Count;

        public override void SubmitTrialResult(bool correct)
        {
            if (IsDone())
            {
                return;
            }

            // A step not yet seen comes back as (0, 0).
            scores.TryGetValue(CurrentStep, out (int correct, int total) score);
            scores[CurrentStep] = (score.correct + (correct ? 1 : 0), score.total + 1);

            // The last answer moves to no further step; trial then equals order.Count, and IsDone
            // turns true.
            if (++trial < order.Count)
            {
                TryStepTo(order[trial]);
            }
        }

        /// <summary>
        /// Steps are taken easiest first; the first whose score falls below the step fraction is
        /// interpolated against the step before it.
        /// </summary>
        protected override double GetOutputStepValue()
        {
            (int step, double share)[] shares = scores.Select(s => (s.Key, (double)s.Value.correct / s.Value.total)).ToArray();
            // Before any answer there is nothing to interpolate, so the current step is reported.
            if (shares.Length == 0)
            {
                return CurrentStep;
            }

            for (int i = 0; i < shares.Length; i++)
            {
                if (shares[i].share < StepFraction)
                {
                    // If the first step is already below the fraction, it is reported as it is,
                    // with nothing to interpolate from.
                    if (i == 0)
                    {
                        return shares[0].step;
                    }

                    var (lowStep, lowShare) = shares[i - 1];
                    var (highStep, highShare) = shares[i];
                    // A linear crossing: shares of 0.8 at step 4 and 0.4 at step 6, with a
                    // fraction of 0.6, give 4 + 0.2 / 0.4 * 2 = 5. The divisor is positive,
                    // because lowShare is at least the fraction and highShare is below it.
                    return lowStep + (lowShare - StepFraction) / (lowShare - highShare) * (highStep - lowStep);
                }
            }

            // No step fell below the fraction, so the last step is reported.
            return shares[shares.Length - 1].step;
        }
    }
}
