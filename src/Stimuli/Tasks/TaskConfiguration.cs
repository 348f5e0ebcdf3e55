/*
 * Declares the task kinds and interval styles a configuration can choose from, and the interfaces
 * a task's property group implements so that its runner can read timings and get its algorithm.
 * ITaskConfiguration is the common entry point: it names the TaskType and returns the algorithm as
 * a plain IAlgorithm. Each per-task interface instead returns the narrower algorithm type its
 * runner needs: IBinaryOutcomeAlgorithm for right-or-wrong tasks, and IResponseCollectionAlgorithm
 * for the dial task.
 */
using Stimuli.Algorithms;

namespace Stimuli
{
    /// <summary>Which engine runs an assessment.</summary>
    public enum TaskType
    {
        /// <summary>
        /// Only the first member is numbered explicitly and the rest count up from 0, so inserting
        /// or reordering members shifts the numeric value of every later one.
        /// </summary>
        _4I2A = 0,
        _4I2C,
        _3I2A,
        CRMGrid,
        DSI,
        DigitSequence,
        DialTask,
        YesNo,
        REABX
    }

    public enum IntervalStyle
    {
        Sterile = 0,
        Cartoon,
        Stylish
    }

    public interface ITaskConfiguration : IPropertyGroup
    {
        TaskType GetTaskType();
        IAlgorithm GetAlgorithm();
    }

    public interface ITestingFeatures : IPropertyGroup
    {
        bool GetDisplayParameters();
        bool GetDisplayFeedback();
    }

    /// <summary>Durations are in seconds.</summary>
    public interface IIntervalTaskParameters
    {
        IntervalStyle IntervalStyle { get; }
        double InterStimulusInterval { get; }
        double MinimumStimulusInterval { get; }
        double FeedbackDuration { get; }
        double InterTrialInterval { get; }
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    public interface ICRMGridTask
    {
        bool Interruptible { get; }
        bool AutoAdvance { get; }
        double InterTrialInterval { get; }
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    public interface ISentenceTaskParameters
    {
        double FeedbackDuration { get; }
        double InterTrialInterval { get; }
        bool MaskSentences { get; }
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    public interface IDigitSequenceTask
    {
        bool DisplayFeedback { get; }
        double InterTrialInterval { get; }
        bool Interruptible { get; }
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    public interface IREABXTask
    {
        IBinaryOutcomeAlgorithm GetAlgorithm();
    }

    /// <summary>A task whose algorithm collects responses rather than right or wrong answers.</summary>
    public interface IResponseCollectionTask
    {
        IResponseCollectionAlgorithm GetAlgorithm();
        void SetOutputStepValue(double stepValue);
    }

    /// <summary>Durations are in seconds.</summary>
    public interface IDialTaskParameters : IResponseCollectionTask
    {
        string TitleText { get; }
        string IncreaseText { get; }
        string DecreaseText { get; }
        bool MaskBounds { get; }
        /// <summary>
        /// This is spelled InterTrialDuration here, not InterTrialInterval as in the other task
        /// interfaces.
        /// </summary>
        double InterTrialDuration { get; }
        double InterStimulusDuration { get; }
        double RotationsPerStep { get; }
        int StepRange { get; }
        int InitialStepValue { get; }

        /// <summary>Steps every linked parameter, or none when the step is out of bounds.</summary>
        StepStatus SetStepValue(int stepNumber);
    }

    public interface IStepValue : IPropertyGroup
    {
        int GetStepValue();
    }
}
