using System.Collections.Generic;
using System.Linq;

namespace Stimuli.Algorithms
{
    /// <summary>
    /// An up/down staircase run in stages: a run of correct answers steps up (harder), a run of
    /// wrong answers steps down, and each change of direction is a reversal. A stage ends after its
    /// reversals; the run ends with the last stage, and reports the mean step of the last stage's
    /// averaged reversals.
    /// </summary>
    public abstract class StaircaseAlgorithm : BinaryOutcomeAlgorithm
    {
        protected abstract int CorrectToStepUp { get; }
        protected abstract int WrongToStepDown { get; }
        protected abstract int StageCount { get; }
        protected abstract int StageStepSize(int stage);
        protected abstract int StageReversals(int stage);
        protected abstract int ReversalsAveraged { get; }

        private int stage;
        private int stageReversals;
        private int correctRun;
        private int wrongRun;
        private int lastDirection;
        private readonly List<int> finalReversalSteps = new List<int>();

        protected override int Start()
        {
            stage = 0;
            stageReversals = 0;
            correctRun = 0;
            wrongRun = 0;
            lastDirection = 0;
            finalReversalSteps.Clear();
            return 0;
        }

        public override bool IsDone() => stage >= StageCount;

        public override void SubmitTrialResult(bool correct)
        {
            if (IsDone())
            {
                return;
            }

            if (correct)
            {
                wrongRun = 0;
                if (++correctRun >= CorrectToStepUp)
                {
                    correctRun = 0;
                    Move(1);
                }
            }
            else
            {
                correctRun = 0;
                if (++wrongRun >= WrongToStepDown)
                {
                    wrongRun = 0;
                    Move(-1);
                }
            }
        }

        private void Move(int direction)
        {
            if (lastDirection != 0 && direction != lastDirection)
            {
                if (stage == StageCount - 1)
                {
                    finalReversalSteps.Add(CurrentStep);
                }

                if (++stageReversals >= StageReversals(stage))
                {
                    stage++;
                    stageReversals = 0;
                }
            }

            lastDirection = direction;
            if (!IsDone())
            {
                // At a bound of a parameter the staircase stays where it is.
                TryStepTo(CurrentStep + direction * StageStepSize(stage));
            }
        }

        protected override double GetOutputStepValue()
        {
            if (finalReversalSteps.Count == 0)
            {
                return CurrentStep;
            }

            return finalReversalSteps.Skip(finalReversalSteps.Count - System.Math.Min(ReversalsAveraged, finalReversalSteps.Count)).Average();
        }
    }
}
