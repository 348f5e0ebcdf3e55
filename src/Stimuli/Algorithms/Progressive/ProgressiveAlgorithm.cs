/*
 * Walks up from step 0 in blocks of TrialsPerStep trials, stepping up by StepSize after each block
 * whatever the answers. It records each step whose block met StepFraction. The block counters
 * reset at the end of every block. The run ends after Steps blocks or when the next step is
 * refused.
 */
using System.Collections.Generic;
using System.Linq;

namespace Stimuli.Algorithms.Progressive
{
    [PropertyChoiceTitle("Progressive", "")]
    [PropertyChoiceInfo("Steps the controlled parameters up by a fixed size after every block of trials, whatever the answers.\n" +
                        "Ends after the series (or at the end of the parameters' range) and reports the highest step whose block was passed.")]
    [IntFieldDisplay("TrialsPerStep", "Trials per Step", 5, 1, 1000, "trials")]
    [IntFieldDisplay("StepSize", "Step Size", 1, 1, 1000, "steps")]
    [IntFieldDisplay("Steps", "Steps", 10, 1, 1000, "steps")]
    public class ProgressiveAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("TrialsPerStep")]
        public int TrialsPerStep { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("Steps")]
        public int Steps { get; set; }

        private int blocksDone;
        private int blockTrials;
        private int blockCorrect;
        private bool done;
        private readonly List<int> passedSteps = new List<int>();

        protected override int Start()
        {
            blocksDone = 0;
            blockTrials = 0;
            blockCorrect = 0;
            done = false;
            passedSteps.Clear();
            return 0;
        }

        public override bool IsDone() => done;

        public override void SubmitTrialResult(bool correct)
        {
            if (done)
            {
                return;
            }

            blockTrials++;
            blockCorrect += correct ? 1 : 0;
            // Answers in the middle of a block are only tallied.
            if (blockTrials < TrialsPerStep)
            {
                return;
            }

            // A block is passed when its share of correct answers reaches the step fraction.
            if (blockCorrect >= StepFraction * blockTrials)
            {
                // Five trials at a fraction of 0.7 set the bar at 3.5, so four correct answers
                // pass.
                passedSteps.Add(CurrentStep);
            }

            blockTrials = 0;
            blockCorrect = 0;
            // Because of the short-circuit, no step up is tried after the last block. Steps of 10
            // with a size of 1 present steps 0 to 9.
            done = ++blocksDone >= Steps || !TryStepTo(CurrentStep + StepSize);
        }

        /// <summary>
        /// The highest passed step, or 0 if none passed.
        /// </summary>
        protected override double GetOutputStepValue() => passedSteps.Count > 0 ? passedSteps.Max() : 0;
    }
}
