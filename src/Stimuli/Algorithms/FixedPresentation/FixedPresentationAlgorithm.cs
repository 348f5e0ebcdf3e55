/*
 * Holds the controlled parameters at one step and counts trials until Trials is reached, then
 * reports that step.
 */
namespace Stimuli.Algorithms.FixedPresentation
{
    [PropertyChoiceTitle("Fixed Presentation", "")]
    [PropertyChoiceInfo("Presents the controlled parameters at one step for a fixed number of trials.")]
    [IntFieldDisplay("Step", "Step", 0, 0, 10000, "")]
    [IntFieldDisplay("Trials", "Trials", 20, 1, 10000, "trials")]
    public class FixedPresentationAlgorithm : BinaryOutcomeAlgorithm
    {
        [DisplayInputField("Step")]
        public int Step { get; set; }

        [DisplayInputField("Trials")]
        public int Trials { get; set; }

        private int trialsDone;

        protected override int Start()
        {
            trialsDone = 0;
            return Step;
        }

        public override bool IsDone() => trialsDone >= Trials;

        /// <summary>
        /// Right and wrong answers count alike, and the step never moves.
        /// </summary>
        public override void SubmitTrialResult(bool correct) => trialsDone++;

        protected override double GetOutputStepValue() => CurrentStep;
    }
}
