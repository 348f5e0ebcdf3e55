using System.Collections.Generic;
using System.Linq;
using BGC.Scripting;

namespace Stimuli.Algorithms
{
    /// <summary>
    /// Common ground of the right/wrong algorithms: each is the one control source of the
    /// parameters linked to it and moves them together over integer steps, step 0 being their base
    /// value. A step is taken only if every linked parameter accepts it, as the dial does.
    /// </summary>
    public abstract class BinaryOutcomeAlgorithm : StimulusPropertyGroup, IBinaryOutcomeAlgorithm, IControlSource
    {
        private readonly HashSet<ControlledParameterTemplate> controlledParameters = new HashSet<ControlledParameterTemplate>();

        protected int CurrentStep { get; private set; }
        protected double StepFraction { get; private set; }

        public abstract bool IsDone();
        public abstract void SubmitTrialResult(bool correct);

        /// <summary>Resets the rule's state and returns the first step.</summary>
        protected abstract int Start();

        /// <summary>The step value written to the script context when the run ends.</summary>
        protected abstract double GetOutputStepValue();

        void IBinaryOutcomeAlgorithm.Initialize(double stepFraction)
        {
            StepFraction = stepFraction;
            CurrentStep = 0;
            TryStepTo(Start());
        }

        /// <summary>Moves every linked parameter to step, or none if any refuses it.</summary>
        protected bool TryStepTo(int step)
        {
            if (!controlledParameters.All(p => p.CouldStepTo(step)))
            {
                return false;
            }

            foreach (ControlledParameterTemplate parameter in controlledParameters)
            {
                parameter.StepTo(step);
            }

            CurrentStep = step;
            return true;
        }

        int IControlSource.GetSourceCount() => 1;

        string IControlSource.GetSourcePathDisplayName(int index)
        {
            if (index != 0)
            {
                throw new Exceptions.StimulusCompositionException($"Unexpected Source index: {index}", this.GetGroupPath());
            }

            return "Algorithm Parameter";
        }

        void IControlSource.RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledTemplates)
        {
            foreach (ControlledParameterTemplate parameter in controlledTemplates)
            {
                controlledParameters.Add(parameter);
                parameter.StepTo(CurrentStep);
            }
        }

        void IControlSource.CleanupLinks() => controlledParameters.Clear();

        void IControlSource.PopulateScriptContext(GlobalRuntimeContext scriptContext)
        {
            double outputStepValue = GetOutputStepValue();
            foreach (ControlledParameterTemplate parameter in controlledParameters)
            {
                parameter.FinalizeParameters(outputStepValue);
                parameter.PopulateScriptContextOutputs(scriptContext);
            }
        }
    }
}
