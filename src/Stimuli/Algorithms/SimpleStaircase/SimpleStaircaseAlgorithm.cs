/*
 * Sets up the shared StaircaseAlgorithm as a single stage, with one fixed step size and one
 * reversal count taken from the fields shown to the user.
 */
namespace Stimuli.Algorithms.SimpleStaircase
{
    [PropertyChoiceTitle("Simple Staircase", "")]
    [PropertyChoiceInfo("An up/down staircase: a run of correct answers steps the controlled parameters up, a run of wrong answers steps them down.\n" +
                        "Ends after the set number of reversals and reports the mean step of the last reversals.")]
    [IntFieldDisplay("CorrectToStepUp", "Correct Answers to Step Up", 2, 1, 100, "trials")]
    [IntFieldDisplay("WrongToStepDown", "Wrong Answers to Step Down", 1, 1, 100, "trials")]
    [IntFieldDisplay("StepSize", "Step Size", 1, 1, 1000, "steps")]
    [IntFieldDisplay("Reversals", "Reversals", 8, 1, 1000, "reversals")]
    [IntFieldDisplay("ReversalsAveraged", "Reversals Averaged", 6, 1, 1000, "reversals")]
    public class SimpleStaircaseAlgorithm : StaircaseAlgorithm
    {
        /// <summary>
        /// The Count suffix keeps these names apart from the overridden members below; the display
        /// keys keep the short names.
        /// </summary>
        [DisplayInputField("CorrectToStepUp")]
        public int CorrectToStepUpCount { get; set; }

        [DisplayInputField("WrongToStepDown")]
        public int WrongToStepDownCount { get; set; }

        [DisplayInputField("StepSize")]
        public int StepSize { get; set; }

        [DisplayInputField("Reversals")]
        public int Reversals { get; set; }

        [DisplayInputField("ReversalsAveraged")]
        public int ReversalsAveragedCount { get; set; }

        protected override int CorrectToStepUp => CorrectToStepUpCount;
        protected override int WrongToStepDown => WrongToStepDownCount;
        /// <summary>
        /// StageStepSize and StageReversals ignore their stage argument.
        /// </summary>
        protected override int StageCount => 1;
        protected override int StageStepSize(int stage) => StepSize;
        protected override int StageReversals(int stage) => Reversals;
        protected override int ReversalsAveraged => ReversalsAveragedCount;
    }
}
