/*
 * Hands the step logic to a user script that must define the four functions in signatures.
 * IBescriptedPropertyGroup.Initialize parses the script and prepares it against the global
 * context. It must run before Start, since scriptObject and context stay null until then. The
 * script's variables then live in that context for the whole run. Each base hook calls the script
 * function of the same name, and the step the script returns goes through TryStepTo.
 */
using BGC.Scripting;

namespace Stimuli.Algorithms.Scripted
{
    [PropertyChoiceTitle("Scripted", "")]
    [ScriptFieldDisplay("Script", "Script", DEFAULT_SCRIPT)]
    [PropertyChoiceInfo("A script governs the steps of the controlled parameters.\n" +
                        "Initialize is called before the task and returns the first step; SubmitTrialResult gets each answer and returns the next step.\n" +
                        "IsDone ends the run, and GetOutputStepValue gives the step reported at its end.")]
    public class ScriptedAlgorithm : BinaryOutcomeAlgorithm, IBescriptedPropertyGroup
    {
        /// <summary>
        /// The default script counts a run of correct answers. Two in a row step up and reset the
        /// run; a wrong answer resets the run and steps down, but not below 0. Correct, correct,
        /// wrong goes 0, 1, 0. The script ends after 20 trials and reports the last step.
        /// </summary>
        private const string DEFAULT_SCRIPT =
        "int step = 0;\r\n" +
        "int trials = 0;\r\n" +
        "int correctRun = 0;\r\n" +
        "\r\n" +
        "//Initialize the Scripted Algorithm and return the first step\r\n" +
        "int Initialize(double stepFraction)\r\n" +
        "{\r\n" +
        "    step = 0;\r\n" +
        "    trials = 0;\r\n" +
        "    correctRun = 0;\r\n" +
        "    return step;\r\n" +
        "}\r\n" +
        "\r\n" +
        "//Take the answer of a trial and return the next step: two right step up, one wrong steps down\r\n" +
        "int SubmitTrialResult(bool correct)\r\n" +
        "{\r\n" +
        "    trials++;\r\n" +
        "    if (correct)\r\n" +
        "    {\r\n" +
        "        correctRun++;\r\n" +
        "        if (correctRun == 2)\r\n" +
        "        {\r\n" +
        "            correctRun = 0;\r\n" +
        "            step++;\r\n" +
        "        }\r\n" +
        "    }\r\n" +
        "    else\r\n" +
        "    {\r\n" +
        "        correctRun = 0;\r\n" +
        "        if (step > 0)\r\n" +
        "        {\r\n" +
        "            step--;\r\n" +
        "        }\r\n" +
        "    }\r\n" +
        "    return step;\r\n" +
        "}\r\n" +
        "\r\n" +
        "//Determine whether the run is over\r\n" +
        "bool IsDone() { return trials >= 20; }\r\n" +
        "\r\n" +
        "//Step value reported at the end of the run\r\n" +
        "double GetOutputStepValue() { return step; }";

        /// <summary>
        /// The names, return types and parameters the script must match; the calls below pass their
        /// arguments in this order.
        /// </summary>
        private static readonly FunctionSignature[] signatures = new FunctionSignature[]
        {
            new FunctionSignature("Initialize", typeof(int), new VariableData("stepFraction", typeof(double))),
            new FunctionSignature("SubmitTrialResult", typeof(int), new VariableData("correct", typeof(bool))),
            new FunctionSignature("IsDone", typeof(bool)),
            new FunctionSignature("GetOutputStepValue", typeof(double))
        };

        [DisplayInputField("Script")]
        public string Script { get; set; }

        private BGC.Scripting.Script scriptObject;
        private ScriptRuntimeContext context;

        int IBescriptedPropertyGroup.InitPriority => 1;

        void IBescriptedPropertyGroup.Initialize(GlobalRuntimeContext globalContext)
        {
            // Parsed again at each initialization, so a changed Script takes effect on the next
            // run.
            scriptObject = ScriptParser.LexAndParseScript(Script, signatures);
            context = scriptObject.PrepareScript(globalContext);
        }

        /// <summary>
        /// Parses on its own instead of reusing scriptObject, so it works before Initialize has
        /// run.
        /// </summary>
        void IBescriptedPropertyGroup.UpdateStateVarRectifier(InputRectificationContainer rectifier) =>
            rectifier.Update(ScriptParser.LexAndParseScript(Script, signatures));

        /// <summary>
        /// The step fraction is passed to the script, which returns the first step.
        /// </summary>
        protected override int Start() => scriptObject.ExecuteFunction<int>("Initialize", context, StepFraction);

        public override bool IsDone() => scriptObject.ExecuteFunction<bool>("IsDone", context);

        public override void SubmitTrialResult(bool correct)
        {
            // Answers that arrive after the script reports done are dropped.
            if (!IsDone())
            {
                TryStepTo(scriptObject.ExecuteFunction<int>("SubmitTrialResult", context, correct));
            }
        }

        protected override double GetOutputStepValue() => scriptObject.ExecuteFunction<double>("GetOutputStepValue", context);
    }
}
