using Stimuli.Algorithms;
using Stimuli.Algorithms.AdaptiveScan;
using Stimuli.Algorithms.ConstantStimulus;
using Stimuli.Algorithms.FixedPresentation;
using Stimuli.Algorithms.Progressive;
using Stimuli.Algorithms.Scripted;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.Algorithms.StagedStaircase;

namespace Stimuli
{
    /// <summary>
    /// Swipe task: a reference sound, then a sound that is the target or a standard; the
    /// participant swipes toward the target direction for a target and the opposite way for a
    /// standard. Durations are entered in milliseconds and read in seconds.
    /// </summary>
    [PropertyChoiceTitle("Swipe")]
    [DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", 250.0, 0.0, 10000.0, "ms")]
    public class REABXTask : StimulusPropertyGroup, ITaskConfiguration, IREABXTask
    {
        [DisplayInputField("InterstimInterval")]
        public double InterStimulusInterval { get; set; }

        [DisplayInputField(nameof(FeedbackDuration))]
        public double FeedbackDuration { get; set; }

        [AppendSelection(typeof(FixedSwipeDirection), typeof(RandomSwipeDirection))]
        public ISwipeTargetDirection TargetDirection { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
            => TaskType.REABX;

        IAlgorithm ITaskConfiguration.GetAlgorithm()
            => Algorithm;

        IBinaryOutcomeAlgorithm IREABXTask.GetAlgorithm()
            => Algorithm;
    }
}
