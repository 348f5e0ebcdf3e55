/*
 * Holds the editable settings of a dial response task and serves them through IDialTaskParameters.
 * It is also the single control source that moves a set of controlled parameter templates.
 * RegisterControlledParameters collects templates and puts each at the initial step, and
 * SetStepValue later moves all of them together. PopulateScriptContext finalizes each template
 * with the value last given to SetOutputStepValue and writes its outputs. CleanupLinks empties the
 * set, so templates must be registered again before stepping has any effect.
 */
using System.Collections.Generic;
using Stimuli.Algorithms;
using BGC.Scripting;

namespace Stimuli.Dial {
    [PropertyChoiceTitle("Dial")]
    [StringFieldDisplay("TitleText", "Title")]
    [StringFieldDisplay("IncreaseText", "Step Up Label")]
    [StringFieldDisplay("DecreaseText", "Step Down Label")]
    [BoolDisplay("MaskBounds", "Mask Bounds")]
    [IntFieldDisplay("StepRange", "Step Range", 10, 1, 10000, "steps")]
    [DoubleFieldDisplay("RotationsPerStep", "Rotations Per Step", 0.05, 0.125e-3, 1.0, "")]
    [DoubleFieldDisplay("InterTrialDuration", "InterTrial Duration", 500f, 0f, 100000f, "ms")]
    public class DialTask : StimulusPropertyGroup, ITaskConfiguration, IDialTaskParameters, IResponseCollectionTask, IControlSource {

        /// <summary>
        /// Templates moved by this source; set membership means a template registered twice is
        /// stored once and stepped once by SetStepValue.
        /// </summary>
        private readonly HashSet<ControlledParameterTemplate> controlledParameters = new HashSet<ControlledParameterTemplate>();

        [DisplayInputField("TitleText")]
        public string TitleText { get; set; }

        [DisplayInputField("IncreaseText")]
        public string IncreaseText { get; set; }

        [DisplayInputField("DecreaseText")]
        public string DecreaseText { get; set; }

        [DisplayInputField("MaskBounds")]
        public bool MaskBounds { get; set; }

        [DisplayInputField("InterTrialDuration")]
        public double InterTrialDuration { get; set; }

        [AppendSelection(typeof(FixedInterStimulusDuration),
            typeof(RovingInterStimulusDuration)
            )]
        public IInterStimulusDuration InterStimulusDuration { get; set; }

        [DisplayInputField("StepRange")]
        public int StepRange { get; set; }

        [DisplayInputField("RotationsPerStep")]
        public double RotationsPerStep { get; set; }

        [AppendSelection(typeof(FixedStepValue),
            typeof(RovingStepValue)
            )]
        public IStepValue InitialStepValue { get; set; }

        [AppendSelection(typeof(Algorithms.FixedCollection.FixedCollectionAlgorithm),
            typeof(Algorithms.FixedCollection.ExpandingCollectionAlgorithm)
            )]
        public IResponseCollectionAlgorithm Algorithm { get; set; }

        TaskType ITaskConfiguration.GetTaskType() {
            return TaskType.DialTask;
        }

        IAlgorithm ITaskConfiguration.GetAlgorithm() {
            return Algorithm;
        }

        string IDialTaskParameters.TitleText {
            get { return TitleText; }
        }

        string IDialTaskParameters.IncreaseText {
            get { return IncreaseText; }
        }

        string IDialTaskParameters.DecreaseText {
            get { return DecreaseText; }
        }

        bool IDialTaskParameters.MaskBounds {
            get { return MaskBounds; }
        }

        double IDialTaskParameters.InterTrialDuration {
            // Stored in milliseconds and returned multiplied by 0.001, so the default 500 ms reads
            // as 0.5.
            get { return 0.001 * InterTrialDuration; }
        }

        double IDialTaskParameters.InterStimulusDuration {
            get {
                return InterStimulusDuration.GetDuration();
            }
        }

        double IDialTaskParameters.RotationsPerStep {
            get { return RotationsPerStep; }
        }

        int IDialTaskParameters.StepRange {
            get { return StepRange; }
        }

        int IDialTaskParameters.InitialStepValue {
            get {
                return InitialStepValue.GetStepValue();
            }
        }

        /// <summary>
        /// Rejects any step at or above StepRange before touching a template: with StepRange 10,
        /// step 9 is tried and step 10 returns OutOfBounds. No lower bound is checked here.
        /// </summary>
        StepStatus IDialTaskParameters.SetStepValue(int stepNumber) {
            if (stepNumber >= StepRange) {
                return StepStatus.OutOfBounds;
            }
            // The first pass only asks, and no template moves unless every one reports it could
            // reach the step. The &= does not short-circuit, so CouldStepTo runs on every
            // template, and an empty set passes.
            var status = true;
            foreach (var controlledParameter in controlledParameters) {
                status &= controlledParameter.CouldStepTo(stepNumber);
            }
            if (!status) {
                return StepStatus.OutOfBounds;
            }
            // The second pass moves each template and ORs its status into Success, so the result
            // combines every template's status; with no templates it is plain Success.
            var modificationStatus = StepStatus.Success;
            foreach (var controlledParameter in controlledParameters) {
                modificationStatus |= controlledParameter.StepTo(stepNumber);
            }
            return modificationStatus;
        }

        IResponseCollectionAlgorithm IResponseCollectionTask.GetAlgorithm() {
            return Algorithm;
        }

        /// <summary>
        /// Stays 0 until SetOutputStepValue is called, and is the value PopulateScriptContext
        /// finalizes each template with.
        /// </summary>
        private double outputStepValue = 0;

        void IResponseCollectionTask.SetOutputStepValue(double stepValue) {
            outputStepValue = stepValue;
        }

        int IControlSource.GetSourceCount() {
            return 1;
        }

        string IControlSource.GetSourcePathDisplayName(int index) {
            // Only index 0 exists, matching the source count of 1; any other index throws with
            // this group's path as the exception source.
            if (index != 0) {
                throw new Stimuli.Exceptions.StimulusCompositionException(string.Format("Unexpected Source index: {0}", index),
                    this.GetGroupPath());
            }
            return "Dial Parameter";
        }

        void IControlSource.RegisterControlledParameters(IEnumerable<ControlledParameterTemplate> controlledTemplates) {
            foreach (var controlledParameter in controlledTemplates) {
                controlledParameters.Add(controlledParameter);
                // Each added template is stepped to the initial step at once, reading GetStepValue
                // separately for every template and not going through SetStepValue's StepRange
                // check.
                controlledParameter.StepTo(InitialStepValue.GetStepValue());
            }
        }

        void IControlSource.CleanupLinks() {
            controlledParameters.Clear();
        }

        
        void IControlSource.PopulateScriptContext(GlobalRuntimeContext scriptContext) {
            foreach (var parameter in controlledParameters) {
                // Each template is finalized with the stored output step value and then writes its
                // outputs, one template at a time.
                parameter.FinalizeParameters(outputStepValue);
                parameter.PopulateScriptContextOutputs(scriptContext);
            }
        }
    }

    /// <summary>
    /// Initial step that never changes: GetStepValue returns Value, default 0 and limited to
    /// 0–10000 in the editor.
    /// </summary>
    [IntFieldDisplay("Value", "Initial Step", 0, 0, 10000, "")]
    public class FixedStepValue : SimpleValueStore<int>, IStepValue {

        int IStepValue.GetStepValue() {
            return Value;
        }

    }

    /// <summary>
    /// Initial step drawn by the inherited randomizing property and returned as its current
    /// IntValue; defaults are bounds 0–10, central 5 and radius 3.
    /// </summary>
    [EnumDropdownDisplay("GenerationFrequency", "Generation Frequency", (int)GenerationPhase.Trial, "GenFreq23")]
    [IntFieldDisplay("LowerBound", "Initial Step Lower Bound", 0, 0, 10000, "")]
    [IntFieldDisplay("UpperBound", "Initial Step Upper Bound", 10, 0, 10000, "")]
    [IntFieldDisplay("CentralValue", "Initial Step Central Value", 5, 1, 10000, "")]
    [IntFieldDisplay("RovingRadius", "Initial Step Roving Radius", 3, 0, 10000, "")]
    public class RovingStepValue : RandomizingIntProperty, IStepValue {

        int IStepValue.GetStepValue() {
            return IntValue;
        }
    }
}
