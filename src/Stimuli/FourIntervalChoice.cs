/*
 * Holds the settings for the four-interval discrimination task and reports them through
 * ITaskConfiguration and IIntervalTaskParameters. It matches FourInterval except that there is no
 * style field, the style is always Sterile, and the same seven algorithm types are listed with
 * FixedPresentationAlgorithm first. Millisecond fields are scaled to seconds only when read
 * through the interface.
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
    [PropertyChoiceTitle("Four Interval Discrimination")]
    [DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("MinStimInterval", "Minimum Stimulus Interval", 500, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", 250.0, 0.0, 10000.0, "ms")]
    public class FourIntervalChoice : StimulusPropertyGroup, ITaskConfiguration, IIntervalTaskParameters
    {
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
            => TaskType._4I2C;

        IAlgorithm ITaskConfiguration.GetAlgorithm()
            => Algorithm;

        /// <summary>
        /// Fixed whatever the configuration, because this class has no style setting.
        /// </summary>
        IntervalStyle IIntervalTaskParameters.IntervalStyle
            => IntervalStyle.Sterile;

        /// <summary>
        /// Multiplying by 0.001 turns the stored milliseconds into seconds, for example 250 ms into
        /// 0.25 s; the stored property keeps the entered value.
        /// </summary>
        double IIntervalTaskParameters.InterStimulusInterval
            => 0.001 * InterStimulusInterval;

        double IIntervalTaskParameters.MinimumStimulusInterval
            => 0.001 * MinimumStimulusInterval;

        double IIntervalTaskParameters.FeedbackDuration
            => 0.001 * FeedbackDuration;

        /// <summary>
        /// Taken straight from the selected interval object's GetDuration on each read, with no
        /// unit scaling.
        /// </summary>
        double IIntervalTaskParameters.InterTrialInterval
            => IntertrialInterval.GetDuration();

        IBinaryOutcomeAlgorithm IIntervalTaskParameters.GetAlgorithm()
            => Algorithm;
    }
}
