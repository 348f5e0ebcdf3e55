namespace Stimuli.Algorithms
{
    /// <summary>
    /// Chooses the controlled parameters' values trial by trial and says when the run is over.
    /// </summary>
    [PropertyGroupTitle("Algorithm", "")]
    public interface IAlgorithm : IPropertyGroup
    {
        bool IsDone();
    }

    /// <summary>
    /// Driven by right/wrong answers. stepFraction is the proportion of correct answers at which a
    /// step counts as passed, for the algorithms that estimate a threshold from scores per step.
    /// </summary>
    public interface IBinaryOutcomeAlgorithm : IAlgorithm
    {
        void Initialize(double stepFraction);
        void SubmitTrialResult(bool correct);
    }

    /// <summary>Driven by a chosen step, such as the dial's position when the answer is submitted.</summary>
    public interface IResponseCollectionAlgorithm : IAlgorithm
    {
        void Initialize();
        void SubmitTrialResult(int stepValue);
    }
}
