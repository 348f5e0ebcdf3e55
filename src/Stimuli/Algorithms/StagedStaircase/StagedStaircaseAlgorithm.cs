/*
 * Sets up the shared StaircaseAlgorithm in several stages, shrinking the step size from stage to
 * stage and giving the last stage its own reversal count.
 */
namespace Stimuli.Algorithms.StagedStaircase
{
    [PropertyChoiceTitle("Staged Staircase", "")]
    [PropertyChoiceInfo("An up/down staircase in stages: the step size starts at the initial size and halves with each stage (down to 1).\n" +
                        "Each stage ends after its reversals; the run ends with the last stage and reports the mean step of its reversals.")]
    [IntFieldDisplay("CorrectToStepUp", "Correct Answers to Step Up", 2, 1, 100, "trials")]
    [IntFieldDisplay("WrongToStepDown", "Wrong Answers to Step Down", 1, 1, 100, "trials")]
    [IntFieldDisplay("Stages", "Stages", 3, 1, 20, "stages")]
    [IntFieldDisplay("InitialStepSize", "Initial Step Size", 4, 1, 1000, "steps")]
    [IntFieldDisplay("StageReversals", "Reversals per Stage", 2, 1, 1000, "reversals")]
    [IntFieldDisplay("FinalReversals", "Final Stage Reversals", 6, 1, 1000, "reversals")]
    public class StagedStaircaseAlgorithm : StaircaseAlgorithm
    {
        [DisplayInputField("CorrectToStepUp")]
        public int CorrectToStepUpCount { get; set; }

        [DisplayInputField("WrongToStepDown")]
        public int WrongToStepDownCount { get; set; }

        [DisplayInputField("Stages")]
        public int Stages { get; set; }

        [DisplayInputField("InitialStepSize")]
        public int InitialStepSize { get; set; }

        [DisplayInputField("StageReversals")]
        public int ReversalsPerStage { get; set; }

        [DisplayInputField("FinalReversals")]
        public int FinalReversals { get; set; }

        protected override int CorrectToStepUp => CorrectToStepUpCount;
        protected override int WrongToStepDown => WrongToStepDownCount;
        protected override int StageCount => Stages;
        /// <summary>
        /// The shift halves the size per stage: an initial size of 4 gives 4, 2, 1, and a fourth
        /// stage would get 4 &gt;&gt; 3 = 0, raised to 1.
        /// </summary>
        protected override int StageStepSize(int stage) => System.Math.Max(1, InitialStepSize >> stage);
        /// <summary>
        /// Only the last stage uses FinalReversals: with 3 stages, stages 0 and 1 need 2 reversals
        /// each and stage 2 needs 6.
        /// </summary>
        protected override int StageReversals(int stage) => stage == Stages - 1 ? FinalReversals : ReversalsPerStage;
        /// <summary>
        /// Tied to FinalReversals, so the number of reversals averaged matches the last stage's
        /// count.
        /// </summary>
        protected override int ReversalsAveraged => FinalReversals;
    }
}
