/*
 * Configures the dichotic sentences task: feedback time, intertrial interval, whether sentences
 * are masked during playback, and which binary-outcome algorithm drives the trials. The same
 * settings are exposed both as a task configuration, which reports TaskType.DSI, and as
 * sentence-task parameters.
 */
using UnityEngine;
using UnityEngine.UI;


using Stimuli.Algorithms;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.Algorithms.StagedStaircase;
using Stimuli.Algorithms.FixedPresentation;
using Stimuli.Algorithms.Progressive;
using Stimuli.Algorithms.ConstantStimulus;
using Stimuli.Algorithms.AdaptiveScan;
using Stimuli.Algorithms.Scripted;

namespace Stimuli.DichoticSentences
{
    [DoubleFieldDisplay("FeedbackDuration", "Feedback Duration", 1.0, 0.0, 100.0, "s")]
    [BoolDisplay("MaskSentences", "Mask Sentences During Playback", false)]
    [PropertyChoiceTitle("Dichotic Sentences")]
    public class DSITask : StimulusPropertyGroup, ITaskConfiguration, ISentenceTaskParameters
    {
        [DisplayInputField("FeedbackDuration")]
        public double FeedbackDuration { get; set; }

        [AppendSelection(typeof(FixedIntertrialInterval),
                         typeof(RovingIntertrialInterval)
                        )
        ]
        public IIntertrialInterval IntertrialInterval { get; set; }

        [DisplayInputField("MaskSentences")]
        public bool MaskSentences { get; set; }

        [AppendSelection(typeof(SimpleStaircaseAlgorithm),
                         typeof(StagedStaircaseAlgorithm),
                         typeof(FixedPresentationAlgorithm),
                         typeof(ProgressiveAlgorithm),
                         typeof(ConstantStimulusAlgorithm),
                         typeof(AdaptiveScanAlgorithm),
                         typeof(ScriptedAlgorithm)
                        )
        ]
        public IBinaryOutcomeAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType() { return TaskType.DSI; }

        /// <summary>
        /// Returns the same Algorithm object that the sentence interface's GetAlgorithm returns,
        /// typed as IAlgorithm.
        /// </summary>
        IAlgorithm ITaskConfiguration.GetAlgorithm() { return Algorithm; }



        double ISentenceTaskParameters.FeedbackDuration { get { return FeedbackDuration; } }

        /// <summary>
        /// The interval is asked for its duration on every read rather than stored here.
        /// </summary>
        double ISentenceTaskParameters.InterTrialInterval { get { return IntertrialInterval.GetDuration(); } }

        bool ISentenceTaskParameters.MaskSentences { get { return MaskSentences; } }

        IBinaryOutcomeAlgorithm ISentenceTaskParameters.GetAlgorithm() { return Algorithm; }
    }
}
