using System.Collections.Generic;
using System.Linq;
using BGC.Scripting;
using LightJson;

namespace Stimuli
{
    /// <summary>
    /// One assessment: its task configuration (task and algorithm), testing features and the
    /// stimuli it presents, with a name and a description.
    /// </summary>
    public class AssessmentInfo : StimulusPropertyGroup
    {
        public string Name { get; set; }

        public string Description { get; set; } = "";

        [AppendSelection(typeof(FourInterval),
                         typeof(ThreeInterval),
                         typeof(FourIntervalChoice),
                         typeof(CRMGrid),
                         typeof(DichoticSentences.DSITask),
                         typeof(DigitSequence.DigitSequenceTask),
                         typeof(Dial.DialTask),
                         typeof(YesNo.YesNoTask),
                         typeof(REABXTask))]
        public ITaskConfiguration TaskConfiguration { get; set; }

        [AppendSelection(typeof(TestingFeatures))]
        public ITestingFeatures TestingFeatures { get; set; }

        [AppendSelection(typeof(StimulusCollection))]
        public StimulusCollection StimulusCollection { get; set; }

        public TaskType TaskType => TaskConfiguration.GetTaskType();

        /// <summary>The task itself when it steps parameters (the dial), else its algorithm if that does.</summary>
        private IControlSource ControlSource => TaskConfiguration as IControlSource ?? TaskConfiguration.GetAlgorithm() as IControlSource;

        public AssessmentInfo Clone() => Deserialize(Serialize());

        public static AssessmentInfo Deserialize(JsonObject data)
        {
            AssessmentInfo assessment = new AssessmentInfo();
            assessment.ReadValues(data);
            return assessment;
        }

        public override JsonObject Serialize()
        {
            JsonObject data = base.Serialize();
            data.Add(nameof(Name), Name ?? JsonValue.Null);
            data.Add(nameof(Description), Description ?? JsonValue.Null);
            return data;
        }

        public override void ReadValues(JsonObject data)
        {
            base.ReadValues(data);
            Name = data.ContainsKey(nameof(Name)) && !data[nameof(Name)].IsNull ? data[nameof(Name)].AsString : null;
            Description = data.ContainsKey(nameof(Description)) && !data[nameof(Description)].IsNull ? data[nameof(Description)].AsString : "";
        }

        /// <summary>Sets every field bound to a script variable (a non-empty key) from the context.</summary>
        public void InitializeParameters(GlobalRuntimeContext scriptContext)
        {
            foreach (StimulusPropertyGroup group in GetAllGroups().ToList())
            {
                foreach (InputFieldAttribute field in group.GetInputFields())
                {
                    string variable = group.GetFieldKey(field.FieldName);
                    if (!string.IsNullOrEmpty(variable))
                    {
                        group.SetFieldValue(field.FieldName, scriptContext.GetExistingValue(variable));
                    }
                }
            }
        }

        /// <summary>Initializes every scripted group, lowest InitPriority first.</summary>
        public void InitializeScripts(GlobalRuntimeContext scriptContext)
        {
            foreach (IBescriptedPropertyGroup group in GetAll<IBescriptedPropertyGroup>().OrderBy(x => x.InitPriority).ToList())
            {
                group.Initialize(scriptContext);
            }
        }

        /// <summary>
        /// Starts the task phase of the task configuration, then links every controlled parameter
        /// of the stimuli to the control source, which moves each to its first step.
        /// </summary>
        public void InitializeAssessment()
        {
            TaskConfiguration.InitiatePhase(GenerationPhase.Task);
            ControlSource?.RegisterControlledParameters(GetAll<ControlledParameterTemplate>().ToList());
        }

        /// <summary>One line per controlled parameter: its name and current value.</summary>
        public IEnumerable<string> GetControlledParameterLines() =>
            StimulusCollection.GetAll<ControlledParameterTemplate>()
                .Select(x => $"{x.GetGroupPath().Split('.').Last()}: {x.CurrentValueText}")
                .ToList();

        public void Cleanup()
        {
            ControlSource?.CleanupLinks();
        }
    }
}
