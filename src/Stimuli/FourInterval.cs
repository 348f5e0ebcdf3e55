/*
 * Holds the four-interval task settings and serves them through ITaskConfiguration and
 * IIntervalTaskParameters. Timing fields are edited in milliseconds and converted to seconds only
 * on the interface side. The intertrial interval comes from the selected interval object without
 * conversion. Unlike the three-interval and discrimination tasks, the visual style can be chosen
 * through a dropdown backed by GetStyleChoices.
 */
using System.Collections.Generic;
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
    [PropertyChoiceTitle("Four Interval")]
    [DoubleFieldDisplay("InterstimInterval", "Interstimulus Interval", 250.0, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay("MinStimInterval", "Minimum Stimulus Interval", 500, 0.0, 10000.0, "ms")]
    [DoubleFieldDisplay(nameof(FeedbackDuration), "Feedback Duration", 250.0, 0.0, 10000.0, "ms")]
    [EnumDropdownDisplay("Style", "Style", 0, nameof(GetStyleChoices))]
    public class FourInterval : StimulusPropertyGroup, ITaskConfiguration, IIntervalTaskParameters
    {
        /// <summary>
        /// Stored in milliseconds as entered; the explicit interface property below scales it to
        /// seconds.
        /// </summary>
        [DisplayInputField("InterstimInterval")]
        public double InterStimulusInterval { get; set; }

        [DisplayInputField("MinStimInterval")]
        public double MinimumStimulusInterval { get; set; }

        [DisplayInputField(nameof(FeedbackDuration))]
        public double FeedbackDuration { get; set; }

        [DisplayInputField("Style")]
        public IntervalStyle IntervalStyle { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
            => TaskType._4I2A;

        IAlgorithm ITaskConfiguration.GetAlgorithm()
            => Algorithm;

        IntervalStyle IIntervalTaskParameters.IntervalStyle
            => IntervalStyle;

        /// <summary>
        /// Example: the default 250 ms becomes 0.25 s. The same 0.001 factor turns the 500 ms
        /// minimum stimulus interval into 0.5 s and applies to the feedback duration too.
        /// </summary>
        double IIntervalTaskParameters.InterStimulusInterval
            => 0.001 * InterStimulusInterval;

        double IIntervalTaskParameters.MinimumStimulusInterval
            => 0.001 * MinimumStimulusInterval;

        double IIntervalTaskParameters.FeedbackDuration
            => 0.001 * FeedbackDuration;

        double IIntervalTaskParameters.InterTrialInterval
            => IntertrialInterval.GetDuration();

        IBinaryOutcomeAlgorithm IIntervalTaskParameters.GetAlgorithm()
            => Algorithm;

        /// <summary>
        /// Returns a fresh list of value/name pairs 0, 1 and 2 for the Style dropdown, whose
        /// default value is 0.
        /// </summary>
        public static List<ValueNamePair> GetStyleChoices()
            => new List<ValueNamePair>()
            {
                new ValueNamePair(0, "Sterile"),
                new ValueNamePair(1, "Cartoon"),
                new ValueNamePair(2, "Stylish")
            };
    }
}
