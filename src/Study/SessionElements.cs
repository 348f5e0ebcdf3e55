using System.Collections.Generic;
using LightJson;
using BGC.Scripting;
using BGC.Study;

namespace Study
{
    /// <summary>Runs its battery ("BatteryName"), then the next element.</summary>
    public class BatterySessionElement : SessionElement
    {
        public string batteryName;

        public override void Deserialize(JsonObject data)
        {
            batteryName = data["BatteryName"].AsString;
        }

        public override void ExecuteElement(bool resuming)
        {
            BatteryRunner runner = BatteryRunner.Instance;
            runner.RunBattery(batteryName, resuming, runner.CompleteElement);
        }
    }

    /// <summary>Shows its message ("Title", "Message") on the instructions screen, then the next element.</summary>
    public class MessageSessionElement : SessionElement
    {
        public string title;
        public string message;

        public override void Deserialize(JsonObject data)
        {
            title = data["Title"].AsString ?? "";
            message = data["Message"].AsString ?? "";
        }

        public override void ExecuteElement(bool resuming)
        {
            BatteryRunner runner = BatteryRunner.Instance;
            var stage = new InstructionsStageInfo
            {
                Title = title,
                Elements = new List<InstructionsUIElement> { new InstructionsUIElement(message) }
            };
            runner.RunStages(new List<BatteryStage> { stage }, 0, runner.CompleteElement);
        }
    }

    /// <summary>Runs its script's "void Execute()" on the session's context, then the next element.</summary>
    public class ScriptSessionElement : SessionElement
    {
        public string script;

        public override void Deserialize(JsonObject data)
        {
            script = data["Script"].AsString ?? "";
        }

        public override void ExecuteElement(bool resuming)
        {
            BatteryRunner runner = BatteryRunner.Instance;
            Script scriptObject = ScriptParser.LexAndParseScript(script,
                new FunctionSignature[] { new FunctionSignature("Execute", typeof(void)) });
            scriptObject.ExecuteFunction("Execute", scriptObject.PrepareScript(runner.SessionContext));
            runner.CompleteElement();
        }
    }

    /// <summary>Ends the session with its lockdown message ("Message").</summary>
    public class EndSessionElement : SessionElement
    {
        public string message;

        public override void Deserialize(JsonObject data)
        {
            message = data["Message"].AsString ?? "";
        }

        public override void ExecuteElement(bool resuming)
        {
            BatteryRunner.Instance.EndSession(message);
        }
    }

    /// <summary>
    /// Ends the session with the lockdown message its script's "string GetMessage()" returns,
    /// e.g. from values the session's stages left in the context.
    /// </summary>
    public class ScriptedEndSessionElement : SessionElement
    {
        public string script;

        public override void Deserialize(JsonObject data)
        {
            script = data["Script"].AsString ?? "";
        }

        public override void ExecuteElement(bool resuming)
        {
            BatteryRunner runner = BatteryRunner.Instance;
            Script scriptObject = ScriptParser.LexAndParseScript(script,
                new FunctionSignature[] { new FunctionSignature("GetMessage", typeof(string)) });
            runner.EndSession(scriptObject.ExecuteFunction<string>("GetMessage", scriptObject.PrepareScript(runner.SessionContext)));
        }
    }
}
