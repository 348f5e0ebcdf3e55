/*
 * Holds the three-interval task settings and reports them through ITaskConfiguration and
 * IIntervalTaskParameters. The style is always Sterile, and millisecond entries become seconds
 * only when read through the interface. The intertrial interval and the algorithm come from the
 * selected sub-objects, and both GetAlgorithm members return the same Algorithm instance.
 */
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
    [PropertyChoiceTitle("Three Interval")]
    [DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("MinStimInterval", "Minimum Stimulus Interval", 500, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", 250.0, 0.0, 10000.0, "ms")]
    public class ThreeInterval : StimulusPropertyGroup, ITaskConfiguration, IIntervalTaskParameters
    {
        /// <summary>
        /// Kept in milliseconds as entered, with a 250 ms default; the interface property scales
        /// it.
        /// </summary>
        [DisplayInputField("InterstimInterval")]
        public double InterStimulusInterval { get; set; }

        [DisplayInputField("MinStimInterval")]
        public double MinimumStimulusInterval { get; set; }

        [DisplayInputField(nameof(FeedbackDuration))]
        public double FeedbackDuration { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [AppendSelection(typeof(FixedPresentationAlgorithm), typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
            => TaskType._3I2A;

        IAlgorithm ITaskConfiguration.GetAlgorithm()
            => Algorithm;

        IntervalStyle IIntervalTaskParameters.IntervalStyle
            => IntervalStyle.Sterile;

        /// <summary>
        /// The 0.001 factor converts milliseconds to seconds: 250 ms reads as 0.25 s, and the 500
        /// ms minimum stimulus interval as 0.5 s.
        /// </summary>
        double IIntervalTaskParameters.InterStimulusInterval
            => 0.001 * InterStimulusInterval;

        double IIntervalTaskParameters.MinimumStimulusInterval
            => 0.001 * MinimumStimulusInterval;

        double IIntervalTaskParameters.FeedbackDuration
            => 0.001 * FeedbackDuration;

        /// <summary>
        /// Read from the selected interval object's GetDuration on each access, with no scaling.
        /// </summary>
        double IIntervalTaskParameters.InterTrialInterval
            => IntertrialInterval.GetDuration();

        IBinaryOutcomeAlgorithm IIntervalTaskParameters.GetAlgorithm()
            => Algorithm;
    }
}
