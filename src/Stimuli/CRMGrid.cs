/*
 * Holds the settings for the CRM Grid task and exposes them through two interfaces:
 * ITaskConfiguration reports the task type and algorithm, and ICRMGridTask gives the running task
 * the interruptible and auto-advance flags, the intertrial interval and the algorithm. Both
 * GetAlgorithm implementations return the one Algorithm property, so they share its state.
 */
using Stimuli.Algorithms;
using Stimuli.Algorithms.AdaptiveScan;
using Stimuli.Algorithms.ConstantStimulus;
using Stimuli.Algorithms.FixedPresentation;
using Stimuli.Algorithms.Progressive;
using Stimuli.Algorithms.Scripted;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.Algorithms.StagedStaircase;
using UnityEngine;

namespace Stimuli
{
    [PropertyChoiceTitle("CRM Grid")]
    [BoolDisplay("Interruptable", "Interruptible", false)]
    [BoolDisplay(nameof(AutoAdvance), "Auto Advance", true)]
    public class CRMGrid : StimulusPropertyGroup, ITaskConfiguration, ICRMGridTask
    {
        /// <summary>
        /// The display key is the literal "Interruptable", so renaming this property leaves the key
        /// unchanged. AutoAdvance uses nameof, so its key follows a rename.
        /// </summary>
        [DisplayInputField("Interruptable")]
        public bool Interruptible { get; set; }
        [DisplayInputField(nameof(AutoAdvance))]
        public bool AutoAdvance { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval), typeof(RovingIntertrialInterval))]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [AppendSelection(typeof(SimpleStaircaseAlgorithm), typeof(StagedStaircaseAlgorithm), typeof(FixedPresentationAlgorithm), typeof(ProgressiveAlgorithm), typeof(ConstantStimulusAlgorithm), typeof(AdaptiveScanAlgorithm), typeof(ScriptedAlgorithm))]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType()
            => TaskType.CRMGrid;

        IAlgorithm ITaskConfiguration.GetAlgorithm()
            => Algorithm;

        bool ICRMGridTask.Interruptible
            => Interruptible;

        bool ICRMGridTask.AutoAdvance
            => AutoAdvance;

        /// <summary>
        /// GetDuration is called on each access, and its result is passed through without the
        /// millisecond-to-second scaling the interval tasks apply.
        /// </summary>
        double ICRMGridTask.InterTrialInterval
            => IntertrialInterval.GetDuration();

        IBinaryOutcomeAlgorithm ICRMGridTask.GetAlgorithm()
            => Algorithm;
    }
}
