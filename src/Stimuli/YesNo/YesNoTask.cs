/*
 * Configures the Yes/No task. Its editable fields hold the feedback time, the choice of
 * inter-trial interval class and the choice of binary-outcome algorithm. The explicit interface
 * members turn these into what the runner reads: TaskType.YesNo, the algorithm, and durations in
 * seconds.
 */
using Stimuli.Algorithms;
using Stimuli.Algorithms.AdaptiveScan;
using Stimuli.Algorithms.ConstantStimulus;
using Stimuli.Algorithms.FixedPresentation;
using Stimuli.Algorithms.Progressive;
using Stimuli.Algorithms.Scripted;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.Algorithms.StagedStaircase;

namespace Stimuli.YesNo
{
    public interface IYesNoTask
    {
        double FeedbackDuration { get; }
        double InterTrialInterval { get; }
    }

    /// <summary>
    /// One sound per trial, the target present or absent at random; the participant answers
    /// whether it was heard.
    /// </summary>
    [PropertyChoiceTitle("Yes/No")]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", 250.0, 0.0, 10000.0, "ms")]
    public class YesNoTask : StimulusPropertyGroup, ITaskConfiguration, IYesNoTask
    {
        /// <summary>
        /// Stored as entered, in milliseconds; a value of 250 is read through IYesNoTask as 0.25 s.
        /// </summary>
        [DisplayInputField(nameof(FeedbackDuration))]
        public double FeedbackDuration { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        /// <summary>
        /// These are explicit implementations, so they are reachable only through the interface,
        /// not on YesNoTask itself.
        /// </summary>
        TaskType ITaskConfiguration.GetTaskType()
            => TaskType.YesNo;

        IAlgorithm ITaskConfiguration.GetAlgorithm()
            => Algorithm;

        /// <summary>
        /// Entered in milliseconds, read in seconds.
        /// </summary>
        double IYesNoTask.FeedbackDuration
            => 0.001 * FeedbackDuration;

        /// <summary>
        /// Calls GetDuration on every read rather than caching it, so whatever the chosen interval
        /// class returns is fetched afresh each time.
        /// </summary>
        double IYesNoTask.InterTrialInterval
            => IntertrialInterval.GetDuration();
    }
}
