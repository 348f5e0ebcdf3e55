/*
 * Holds the task settings for digit sequence trials: whether feedback shows, whether the trial can
 * be interrupted, the intertrial interval and the algorithm chosen from the listed kinds. The
 * ITaskConfiguration members report the task type and algorithm. The IDigitSequenceTask members
 * expose the same settings through explicit implementations, so code holding either interface
 * reads the same values.
 */
using Stimuli.Algorithms;
using Stimuli.Algorithms.AdaptiveScan;
using Stimuli.Algorithms.ConstantStimulus;
using Stimuli.Algorithms.FixedPresentation;
using Stimuli.Algorithms.Progressive;
using Stimuli.Algorithms.Scripted;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.Algorithms.StagedStaircase;
namespace Stimuli.DigitSequence
{
    [PropertyChoiceTitle("Digit Sequence", "")]
    [BoolDisplay("DisplayFeedback", "Display Feedback", true)]
    [BoolDisplay("Interruptable", "Interruptible", false)]
    public class DigitSequenceTask : StimulusPropertyGroup, ITaskConfiguration, IDigitSequenceTask
    {
        [DisplayInputField("DisplayFeedback")]
        public bool DisplayFeedback { get; set; }
        [DisplayInputField("Interruptable")]
        public bool Interruptible { get; set; }
        [AppendSelection(typeof(FixedIntertrialInterval), 
                         typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }
        [AppendSelection(typeof(SimpleStaircaseAlgorithm),
                         typeof(StagedStaircaseAlgorithm),
                         typeof(FixedPresentationAlgorithm),
                         typeof(ProgressiveAlgorithm),
                         typeof(ConstantStimulusAlgorithm),
                         typeof(AdaptiveScanAlgorithm),
                         typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType() { return TaskType.DigitSequence; }
        Stimuli.Algorithms.IAlgorithm ITaskConfiguration.GetAlgorithm() { return Algorithm; }

        #region IDigitSequenceTask
        bool IDigitSequenceTask.DisplayFeedback { get { return DisplayFeedback; } }
        /// <summary>
        /// GetDuration is called on every read; the value is not cached here.
        /// </summary>
        double IDigitSequenceTask.InterTrialInterval { get { return IntertrialInterval.GetDuration(); } }
        bool IDigitSequenceTask.Interruptible { get { return Interruptible; } }
        IBinaryOutcomeAlgorithm IDigitSequenceTask.GetAlgorithm() { return Algorithm; }
        #endregion
    }
}
