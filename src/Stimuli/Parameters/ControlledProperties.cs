using System;
using System.Collections.Generic;
using System.Globalization;
using BGC.Scripting;

namespace Stimuli
{
    /// <summary>Outcome of a step; flags of several parameters are OR-combined.</summary>
    [Flags]
    public enum StepStatus
    {
        Success = 0,
        OutOfBounds = 1
    }

    /// <summary>
    /// What steps controlled parameters: an algorithm or a task such as the dial. Every
    /// controlled parameter of an assessment is registered with it when the assessment starts.
    /// </summary>
    public interface IControlSource : IPropertyGroup
    {
        int GetSourceCount();
        string GetSourcePathDisplayName(int index);
        void RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledParameters);
        void CleanupLinks();
        void PopulateScriptContext(GlobalRuntimeContext scriptContext);
    }

    /// <summary>
    /// A parameter whose value is chosen by a step number from its control source. Step 0 is the
    /// base value; a step the parameter cannot take (outside Min..Max) is refused.
    /// </summary>
    public abstract class ControlledParameterTemplate : StimulusPropertyGroup
    {
        public abstract bool CouldStepTo(int stepNumber);

        /// <summary>Moves to the step, or returns OutOfBounds and stays where it is.</summary>
        public abstract StepStatus StepTo(int stepNumber);

        /// <summary>Fixes the output value at the (possibly fractional) final step the source reports.</summary>
        public abstract void FinalizeParameters(double stepValue);

        /// <summary>Writes the finalized value to the script context under OutputName.</summary>
        public void PopulateScriptContextOutputs(GlobalRuntimeContext scriptContext)
        {
            scriptContext.DeclareVariable(OutputName, FinalValue.GetType(), FinalValue);
        }

        /// <summary>The current value as shown in parameter lists.</summary>
        public abstract string CurrentValueText { get; }

        protected abstract object FinalValue { get; }

        /// <summary>Script name of the output: the group path without the root, e.g. StimulusCollection_TransformCollection_StimulusLevel.</summary>
        public string OutputName
        {
            get
            {
                string path = GetGroupPath();
                int rootEnd = path.IndexOf('.');
                if (rootEnd >= 0)
                {
                    path = path.Substring(rootEnd + 1);
                }

                return path.Replace('.', '_').Replace('[', '_').Replace("]", "");
            }
        }
    }

    /// <summary>
    /// A controlled double. Step n lies BaseStepSize * (r^n - 1) / (r - 1) from BaseValue towards
    /// ConvergenceValue, with r = BaseMajorFactor^(1 / StepsToMajorFactor): the step size grows by
    /// BaseMajorFactor every StepsToMajorFactor steps, and negative steps move away from
    /// ConvergenceValue in shrinking steps.
    /// </summary>
    public abstract class ControlledSimpleDoubleProperty : ControlledParameterTemplate
    {
        private double currentStep;
        private double finalValue = double.NaN;

        [DisplayInputField(nameof(BaseValue))]
        public double BaseValue { get; set; }

        [DisplayInputField(nameof(ConvergenceValue))]
        public double ConvergenceValue { get; set; }

        [DisplayInputField(nameof(Min))]
        public double Min { get; set; }

        [DisplayInputField(nameof(Max))]
        public double Max { get; set; }

        [DisplayInputField(nameof(BaseMajorFactor))]
        public double BaseMajorFactor { get; set; } = 1.0;

        [DisplayInputField(nameof(StepsToMajorFactor))]
        public double StepsToMajorFactor { get; set; } = 1.0;

        [DisplayInputField(nameof(BaseStepSize))]
        public double BaseStepSize { get; set; }

        public double GetValue() => ValueAtStep(currentStep);

        public double ValueAtStep(double step)
        {
            double ratio = Math.Pow(BaseMajorFactor, 1.0 / StepsToMajorFactor);
            double distance = ratio == 1.0 ? step : (Math.Pow(ratio, step) - 1.0) / (ratio - 1.0);
            double direction = ConvergenceValue < BaseValue ? -1.0 : 1.0;

            return BaseValue + direction * BaseStepSize * distance;
        }

        public override bool CouldStepTo(int stepNumber)
        {
            double value = ValueAtStep(stepNumber);
            return value >= Min && value <= Max;
        }

        public override StepStatus StepTo(int stepNumber)
        {
            if (!CouldStepTo(stepNumber))
            {
                return StepStatus.OutOfBounds;
            }

            currentStep = stepNumber;
            return StepStatus.Success;
        }

        public override void FinalizeParameters(double stepValue)
        {
            finalValue = ValueAtStep(stepValue);
        }

        public override string CurrentValueText => GetValue().ToString("0.###", CultureInfo.InvariantCulture);

        protected override object FinalValue => finalValue;
    }

    /// <summary>A controlled double for the target interval; the standard gets StandardValue.</summary>
    public abstract class ControlledDoubleProperty : ControlledSimpleDoubleProperty
    {
        [DisplayInputField(nameof(StandardValue))]
        public double StandardValue { get; set; }

        public double GetValue(bool target) => target ? GetValue() : StandardValue;
    }

    /// <summary>A controlled integer: step n is BaseValue + n, within Min..Max.</summary>
    public abstract class ControlledSimpleIntProperty : ControlledParameterTemplate
    {
        private int currentStep;
        private double finalValue = double.NaN;

        [DisplayInputField(nameof(BaseValue))]
        public int BaseValue { get; set; }

        [DisplayInputField(nameof(Min))]
        public int Min { get; set; }

        [DisplayInputField(nameof(Max))]
        public int Max { get; set; }

        public int GetValue() => BaseValue + currentStep;

        public override bool CouldStepTo(int stepNumber) => BaseValue + stepNumber >= Min && BaseValue + stepNumber <= Max;

        public override StepStatus StepTo(int stepNumber)
        {
            if (!CouldStepTo(stepNumber))
            {
                return StepStatus.OutOfBounds;
            }

            currentStep = stepNumber;
            return StepStatus.Success;
        }

        public override void FinalizeParameters(double stepValue)
        {
            finalValue = BaseValue + stepValue;
        }

        public override string CurrentValueText => GetValue().ToString(CultureInfo.InvariantCulture);

        protected override object FinalValue => finalValue;
    }

    /// <summary>
    /// A controlled name for the target interval: step n gives "n.wav"; the standard gets
    /// StandardValue. Negative steps are refused.
    /// </summary>
    public abstract class ControlledStringProperty : ControlledParameterTemplate
    {
        private int currentStep;
        private string finalValue = "";

        [DisplayInputField(nameof(StandardValue))]
        public string StandardValue { get; set; }

        public string GetValue(bool target) => target ? ValueAtStep(currentStep) : StandardValue;

        private static string ValueAtStep(int step) => $"{step}.wav";

        public override bool CouldStepTo(int stepNumber) => stepNumber >= 0;

        public override StepStatus StepTo(int stepNumber)
        {
            if (!CouldStepTo(stepNumber))
            {
                return StepStatus.OutOfBounds;
            }

            currentStep = stepNumber;
            return StepStatus.Success;
        }

        public override void FinalizeParameters(double stepValue)
        {
            finalValue = ValueAtStep((int)Math.Round(stepValue));
        }

        public override string CurrentValueText => GetValue(true);

        protected override object FinalValue => finalValue;
    }
}
