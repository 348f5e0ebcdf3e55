/*
 * Collects dial responses in two ways on a shared base. The base stores each response, pushes the
 * running result to the parent task and resets the dial while more are needed. Each subclass
 * decides when to stop and what to report. Initialize must run before the first response; it
 * clears the list and sets the dial to its initial step.
 */
using System.Collections.Generic;
using System.Linq;

namespace Stimuli.Algorithms.FixedCollection
{
    /// <summary>
    /// Collects the steps chosen on the task holding it (the dial), one per trial, until the rule
    /// says it has enough. After each response the task's step goes back to its initial step for
    /// the next trial, and the task's output step becomes the collected result.
    /// </summary>
    public abstract class ResponseCollectionAlgorithm : StimulusPropertyGroup, IResponseCollectionAlgorithm
    {
        protected readonly List<int> responses = new List<int>();

        public abstract bool IsDone();
        protected abstract double GetOutputStepValue();

        public void Initialize()
        {
            responses.Clear();
            ResetTaskStep();
        }

        public void SubmitTrialResult(int stepValue)
        {
            if (IsDone())
            {
                return;
            }

            responses.Add(stepValue);
            (ParentGroup as IResponseCollectionTask)?.SetOutputStepValue(GetOutputStepValue());
            // After the last response the dial is left at the step that was chosen.
            if (!IsDone())
            {
                ResetTaskStep();
            }
        }

        private void ResetTaskStep()
        {
            if (ParentGroup is IDialTaskParameters dial)
            {
                dial.SetStepValue(dial.InitialStepValue);
            }
        }
    }

    [PropertyChoiceTitle("Fixed Collection", "")]
    [PropertyChoiceInfo("Collects a fixed number of dial responses and reports their mean step.")]
    [IntFieldDisplay("Responses", "Responses", 5, 1, 1000, "responses")]
    public class FixedCollectionAlgorithm : ResponseCollectionAlgorithm
    {
        [DisplayInputField("Responses")]
        public int Responses { get; set; }

        public override bool IsDone() => responses.Count >= Responses;

        /// <summary>
        /// The mean of all responses, or 0 before any.
        /// </summary>
        protected override double GetOutputStepValue() => responses.Count > 0 ? responses.Average() : 0;
    }

    [PropertyChoiceTitle("Expanding Collection", "")]
    [PropertyChoiceInfo("Collects dial responses until the last ones agree: from the minimum on, collection goes on while the spread\n" +
                        "of the last minimum-count responses exceeds the tolerance, up to the maximum. Reports the mean step of those last responses.")]
    [IntFieldDisplay("MinResponses", "Minimum Responses", 3, 1, 1000, "responses")]
    [IntFieldDisplay("MaxResponses", "Maximum Responses", 10, 1, 1000, "responses")]
    [IntFieldDisplay("Tolerance", "Tolerance", 2, 0, 10000, "steps")]
    public class ExpandingCollectionAlgorithm : ResponseCollectionAlgorithm
    {
        [DisplayInputField("MinResponses")]
        public int MinResponses { get; set; }

        [DisplayInputField("MaxResponses")]
        public int MaxResponses { get; set; }

        [DisplayInputField("Tolerance")]
        public int Tolerance { get; set; }

        /// <summary>
        /// The last MinResponses responses; with fewer than that, Skip gets a negative count and
        /// returns them all.
        /// </summary>
        private List<int> LastResponses => responses.Skip(responses.Count - MinResponses).ToList();

        /// <summary>
        /// With a tolerance of 2 and a minimum of 3, last responses of 14, 11, 12 spread 3, so
        /// collection goes on. A next response of 12 gives 11, 12, 12, a spread of 1, and
        /// collection ends. MaxResponses stops it regardless of spread.
        /// </summary>
        public override bool IsDone() =>
            responses.Count >= MaxResponses ||
            (responses.Count >= MinResponses && LastResponses.Max() - LastResponses.Min() <= Tolerance);

        /// <summary>
        /// Before the minimum is reached, this averages every response so far.
        /// </summary>
        protected override double GetOutputStepValue() => responses.Count > 0 ? LastResponses.Average() : 0;
    }
}
