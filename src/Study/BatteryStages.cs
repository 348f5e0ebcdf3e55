/*
 * Turns each stage object in a battery file into a BatteryStage subclass and starts it when asked.
 * Parse reads StageType and builds the matching subclass, filling its fields from the JSON. Run
 * later passes those fields to the matching MenuManager Initiate method; only the assessment,
 * input and report stages also pass the GlobalRuntimeContext. An assessment named by a shared
 * stage is looked up only when the stage runs, while a local one is deserialized during Parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LightJson;
using BGC.Scripting;
using Serialization;
using Stimuli;

/// <summary>
/// One stage of a battery, as written in its file: { "StageType": "Instructions", ...its fields }.
/// Running it opens its screen through MenuManager; the screen hands back to the battery runner.
/// </summary>
public abstract class BatteryStage
{
    /// <summary>One line naming the stage, as the battery editor lists it.</summary>
    public abstract string Description { get; }

    public abstract void Run(MenuManager menuManager, GlobalRuntimeContext context);

    /// <summary>
    /// Text fields fall back to an empty string through ??, and labels fall back to the key. Any
    /// StageType that matches no case ends in a FormatException that names it.
    /// </summary>
    public static BatteryStage Parse(JsonObject data)
    {
        string stageType = data["StageType"].AsString;
        switch (stageType)
        {
            // Only the name is kept; whether the assessment exists is found out only when Run
            // looks it up.
            case "SharedAssessment": return new SharedAssessmentStageInfo { AssessmentName = data["Assessment"].AsString };
            // Deserialized here, at parse time, and kept as the single instance that later runs
            // clone.
            case "LocalAssessment": return new LocalAssessmentStageInfo(AssessmentInfo.Deserialize(data["Assessment"].AsJsonObject));
            // Each element keeps only its Text; any other keys in an element object are ignored.
            case "Instructions":
                return new InstructionsStageInfo
                {
                    Title = data["Title"].AsString ?? "",
                    Elements = Items(data["Elements"]).Select(x => new InstructionsUIElement(x["Text"].AsString ?? "")).ToList()
                };
            case "Survey":
                return new SurveyStageInfo
                {
                    Title = data["Title"].AsString ?? "",
                    Question = data["Question"].AsString ?? "",
                    LowerChoice = data["LowerChoice"].AsString ?? "",
                    UpperChoice = data["UpperChoice"].AsString ?? ""
                };
            // Label defaults to Key when absent, but Key itself has no fallback. Each element is
            // built from Key, Label, Numeric and Required, in that order.
            case "Input":
                return new InputStageInfo
                {
                    Title = data["Title"].AsString ?? "",
                    Explanation = data["Explanation"].AsString ?? "",
                    Elements = Items(data["Elements"]).Select(x => new InputStageElement(
                        x["Key"].AsString, x["Label"].AsString ?? x["Key"].AsString,
                        x["Numeric"].AsBoolean, x["Required"].AsBoolean)).ToList()
                };
            // ReportStageElement takes the label first and the key second, the reverse of
            // InputStageElement's order.
            case "Report":
                return new ReportStageInfo
                {
                    Title = data["Title"].AsString ?? "",
                    Explanation = data["Explanation"].AsString ?? "",
                    Elements = Items(data["Elements"]).Select(x => new ReportStageElement(
                        x["Label"].AsString ?? x["Key"].AsString, x["Key"].AsString)).ToList()
                };
            // Duration is a whole number of seconds, as Description shows it.
            case "Break":
                return new BreakStageInfo
                {
                    Text = data["Text"].AsString ?? "",
                    Duration = data["Duration"].AsInteger,
                    AutomaticallyEnd = data["AutomaticallyEnd"].AsBoolean,
                    AllowSkip = data["AllowSkip"].AsBoolean
                };
            case "MatrixReasoning":
                return new MatrixReasoningStageInfo
                {
                    ShowTutorial = data["ShowTutorial"].AsBoolean,
                    ShowScore = data["ShowScore"].AsBoolean,
                    FormNumber = data["FormNumber"].AsInteger
                };
            case "DogsAndMonkeys": return new DogsAndMonkeysStageInfo { ShowScore = data["ShowScore"].AsBoolean };
            // Parsed like any other stage, but its Run throws, so it must be replaced by the
            // stages of BatteryName before running.
            case "SubBattery": return new SubBatteryStageInfo { BatteryName = data["Battery"].AsString };
            default: throw new FormatException($"Unknown battery stage type: {stageType}");
        }
    }

    /// <summary>
    /// A missing or non-array value gives no items, and an entry that is not an object becomes an
    /// empty JsonObject. The lambdas above therefore always read from an object, where every key
    /// may be absent.
    /// </summary>
    private static IEnumerable<JsonObject> Items(JsonValue value) =>
        (value.AsJsonArray ?? new JsonArray()).Select(x => x.AsJsonObject ?? new JsonObject());
}

/// <summary>An assessment kept in the assessments folder, shared by batteries.</summary>
public class SharedAssessmentStageInfo : BatteryStage
{
    public string AssessmentName;

    public override string Description => $"Assessment: {AssessmentName}";

    /// <summary>
    /// Looks the assessment up by name on every run and hands InitiateTask its Clone(), not the
    /// instance the lookup returned.
    /// </summary>
    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateTask(AssessmentSerialization.GetAssessment(AssessmentName).Clone(), context);
}

/// <summary>An assessment written into the battery itself.</summary>
public class LocalAssessmentStageInfo : BatteryStage
{
    public AssessmentInfo Assessment { get; }

    public LocalAssessmentStageInfo(AssessmentInfo assessment)
    {
        Assessment = assessment;
    }

    public override string Description => $"Local Assessment: {Assessment.Name}";

    /// <summary>
    /// Each run hands over a new Clone() of the parsed Assessment, so the stored object itself is
    /// never passed to the task.
    /// </summary>
    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateTask(Assessment.Clone(), context);
}

public class InstructionsStageInfo : BatteryStage
{
    public string Title;
    public List<InstructionsUIElement> Elements;

    public override string Description => $"Instructions: {Title}";

    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateInstructions(Title, Elements);
}

public class SurveyStageInfo : BatteryStage
{
    public string Title;
    public string Question;
    public string LowerChoice;
    public string UpperChoice;

    public override string Description => $"Survey: {Title}";

    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateSurvey(Title, Question, LowerChoice, UpperChoice);
}

public class InputStageInfo : BatteryStage
{
    public string Title;
    public string Explanation;
    public List<InputStageElement> Elements;

    public override string Description => $"Input: {Title}";

    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateInput(Title, Explanation, Elements, context);
}

public class ReportStageInfo : BatteryStage
{
    public string Title;
    public string Explanation;
    public List<ReportStageElement> Elements;

    public override string Description => $"Report: {Title}";

    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateReport(Title, Explanation, Elements, context);
}

public class BreakStageInfo : BatteryStage
{
    public string Text;
    public int Duration;
    public bool AutomaticallyEnd;
    public bool AllowSkip;

    public override string Description => $"Break: {Duration} s";

    /// <summary>
    /// The flags pass straight through; how AutomaticallyEnd and AllowSkip combine is left to
    /// InitiateBreak.
    /// </summary>
    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateBreak(Text, Duration, AutomaticallyEnd, AllowSkip);
}

public class MatrixReasoningStageInfo : BatteryStage
{
    public bool ShowTutorial;
    public bool ShowScore;
    public int FormNumber;

    public override string Description => $"Matrix Reasoning: Form {FormNumber}";

    /// <summary>
    /// FormNumber is passed on as parsed; no range is checked here.
    /// </summary>
    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateMatrixReasoning(ShowTutorial, ShowScore, FormNumber);
}

public class DogsAndMonkeysStageInfo : BatteryStage
{
    public bool ShowScore;

    public override string Description => "Dogs and Monkeys";

    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        menuManager.InitiateDogsAndMonkeys(ShowScore);
}

/// <summary>Another battery run in place of this stage; the runner unfolds it.</summary>
public class SubBatteryStageInfo : BatteryStage
{
    public string BatteryName;

    public override string Description => $"Battery: {BatteryName}";

    /// <summary>
    /// Always throws; unlike every other stage, this one cannot start a screen by itself.
    /// </summary>
    public override void Run(MenuManager menuManager, GlobalRuntimeContext context) =>
        throw new InvalidOperationException("Sub-batteries are unfolded by the battery runner.");
}
