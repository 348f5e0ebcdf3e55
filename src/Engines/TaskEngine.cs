using System;
using System.Linq;
using BGC.Audio;
using BGC.Scripting;
using BGC.UI.Dialogs;
using LightJson;
using Stimuli;
using Stimuli.Algorithms;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Runs an auditory assessment trial by trial: builds each trial's sounds, plays them, opens the
/// response controls, scores the answer, tells the algorithm, logs the trial, waits the intertrial
/// interval, and when the algorithm is done writes the outputs and hands back to the battery.
/// The task screens supply the sounds of a trial, their presentation and their controls.
/// </summary>
public abstract class TaskEngine : EngineScreen
{
    [SerializeField] protected BGCClipPlayer clipPlayer = null;

    [Header("Task Texts")]
    [SerializeField] protected Text titleText = null;
    [SerializeField] protected Text feedbackText = null;
    [SerializeField] protected Text parameterText = null;

    protected AssessmentInfo assessment;
    protected GlobalRuntimeContext context;
    protected IAlgorithm algorithm;
    protected StimulusCollectionRenderer stimCollection;
    protected int trialNumber;

    private bool waitingForSounds = false;
    private float responseStartTime;

    protected override string LogName => assessment?.Name ?? GetType().Name;

    /// <summary>
    /// Seconds between the end of one trial and the start of the next.
    /// </summary>
    protected abstract double InterTrialInterval { get; }

    /// <summary>
    /// Seconds the feedback of a trial stays up, when the testing features ask for feedback.
    /// </summary>
    protected virtual double FeedbackDuration => 1.0;

    protected virtual bool DisplayFeedback => assessment.TestingFeatures.GetDisplayFeedback();

    public void BeginTask(AssessmentInfo assessment, GlobalRuntimeContext context)
    {
        this.assessment = assessment;
        this.context = context;

        assessment.InitializeParameters(context);
        assessment.InitializeScripts(context);
        algorithm = assessment.TaskConfiguration.GetAlgorithm();
        InitializeAlgorithm();
        // After the algorithm, so the assessment starts from its first parameter values.
        assessment.InitializeAssessment();

        stimCollection = assessment.StimulusCollection.ConstructSound();
        clipPlayer.Stop(false);
        CancelScheduled();

        trialNumber = 0;
        titleText.text = assessment.Name;
        feedbackText.text = "";
        parameterText.text = "";
        WriteLog("TaskStart", new JsonObject { ["TaskType"] = assessment.TaskType.ToString() });

        PrepareTask();
        NextTrial();
    }

    protected virtual void InitializeAlgorithm()
    {
        // The step fraction the preview screen uses for every binary-outcome task.
        ((IBinaryOutcomeAlgorithm)algorithm).Initialize(0.5);
    }

    /// <summary>
    /// Sets the screen up for a new task.
    /// </summary>
    protected virtual void PrepareTask() { }

    /// <summary>
    /// Hides or locks the response controls, and starts building the trial's sounds.
    /// </summary>
    protected abstract void BuildTrial();

    /// <summary>
    /// Plays the built sounds; calls OpenResponse when the answer may be given.
    /// </summary>
    protected abstract void PresentTrial();

    /// <summary>
    /// Shows the response controls.
    /// </summary>
    protected abstract void ShowResponse();

    /// <summary>
    /// Shows the engine's own feedback of the last answer.
    /// </summary>
    protected virtual void ShowFeedback(bool correct) { }

    protected virtual void ClearFeedback() { }

    protected void NextTrial()
    {
        trialNumber++;
        feedbackText.text = "";
        // Redraws the task's own per-trial values, such as a roving intertrial interval.
        assessment.TaskConfiguration.InitiatePhase(GenerationPhase.Trial);
        UpdateParameterText();
        BuildTrial();
        waitingForSounds = true;
    }

    /// <summary>
    /// Shows the trial number and the controlled parameters' values when the testing features
    /// ask for them.
    /// </summary>
    protected void UpdateParameterText()
    {
        if (assessment.TestingFeatures.GetDisplayParameters())
        {
            parameterText.text = string.Join("\n", assessment.GetControlledParameterLines().Prepend($"Trial: {trialNumber}"));
        }
    }

    protected override void Update()
    {
        base.Update();

        if (waitingForSounds && stimCollection.AllSoundsReady)
        {
            waitingForSounds = false;

            string error;
            lock (stimCollection.cachedExceptions)
            {
                // Exceptions the monitor has not yet moved into errorReport are taken here.
                error = stimCollection.cachedExceptions.TryDequeue(out Exception e) ? e.Message : stimCollection.errorReport;
            }

            if (!string.IsNullOrEmpty(error))
            {
                // A trial that cannot be built ends the task without outputs.
                clipPlayer.Stop(false);
                WriteLog("TaskError", new JsonObject { ["Error"] = error });
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", error, _ => HandBack());
                return;
            }

            PresentTrial();
        }
    }

    /// <summary>
    /// Rebuilds the trial's single sound with the current parameters and presents it again once
    /// it is ready.
    /// </summary>
    protected void RebuildSound()
    {
        clipPlayer.Stop(false);
        CancelScheduled();
        stimCollection.RebuildStimulus(true, 0);
        waitingForSounds = true;
    }

    /// <summary>
    /// Plays the built sound at the index, and runs onEnd once it has played.
    /// </summary>
    protected IBGCStream PlayClip(int index, Action onEnd)
    {
        IBGCStream clip = stimCollection.GetClip(index);
        clip.Reset();
        clipPlayer.PlayStream(clip);
        After(clip.Duration(), onEnd);
        return clip;
    }

    /// <summary>
    /// Plays the trial's single sound; an interruptible task opens the response at once, else
    /// once the sound has played.
    /// </summary>
    protected void PlaySingleSound(bool interruptible)
    {
        if (interruptible)
        {
            PlayClip(0, () => { });
            OpenResponse();
        }
        else
        {
            PlayClip(0, OpenResponse);
        }
    }

    /// <summary>
    /// Shows the response controls and starts the response timer.
    /// </summary>
    protected void OpenResponse()
    {
        responseStartTime = Time.time;
        ShowResponse();
    }

    /// <summary>
    /// Scores a binary-outcome trial: logs it, tells the algorithm, shows the feedback, and goes
    /// on after the intertrial interval.
    /// </summary>
    protected void SubmitResult(bool correct, JsonObject trialValues)
    {
        trialValues["Correct"] = correct;
        LogTrial(trialValues);
        ((IBinaryOutcomeAlgorithm)algorithm).SubmitTrialResult(correct);
        FinishTrial(correct);
    }

    /// <summary>
    /// Writes the trial, its response time and the parameters it was played with to the log.
    /// </summary>
    protected void LogTrial(JsonObject trialValues)
    {
        // A response during playback stops the sound and the rest of the presentation.
        clipPlayer.Stop(false);
        CancelScheduled();
        waitingForSounds = false;

        trialValues["Trial"] = trialNumber;
        trialValues["ResponseTime"] = Time.time - responseStartTime;
        var parameters = new JsonArray();
        foreach (string line in assessment.GetControlledParameterLines())
        {
            parameters.Add(line);
        }

        trialValues["Parameters"] = parameters;
        WriteLog("Trial", trialValues);
    }

    /// <summary>
    /// Shows the feedback if asked for, then waits the intertrial interval and goes on.
    /// </summary>
    protected void FinishTrial(bool? correct)
    {
        double feedbackDuration = 0.0;
        if (correct.HasValue && DisplayFeedback)
        {
            feedbackText.text = correct.Value ? "Correct" : "Incorrect";
            feedbackText.color = correct.Value ? Theme.IntervalTasks.CorrectFeedbackColor : Theme.IntervalTasks.IncorrectFeedbackColor;
            ShowFeedback(correct.Value);
            feedbackDuration = FeedbackDuration;
        }

        After(feedbackDuration, () =>
        {
            feedbackText.text = "";
            ClearFeedback();
            After(InterTrialInterval, ContinueTask);
        });
    }

    protected virtual void ContinueTask()
    {
        if (algorithm.IsDone())
        {
            EndTask();
        }
        else
        {
            NextTrial();
        }
    }

    /// <summary>
    /// Writes the outputs to the script context, logs the end and hands back to the battery.
    /// </summary>
    protected void EndTask()
    {
        clipPlayer.Stop(false);
        waitingForSounds = false;

        // The outputs come from what steps the parameters: the task itself (the dial), else its
        // algorithm.
        IControlSource source = assessment.TaskConfiguration as IControlSource ?? algorithm as IControlSource;
        source?.PopulateScriptContext(context);

        WriteLog("TaskEnd", new JsonObject { ["Trials"] = trialNumber });
        HandBack();
    }

    public override void FocusLost()
    {
        clipPlayer.Clear();
        CancelScheduled();
        waitingForSounds = false;
        assessment?.Cleanup();
        assessment = null;
        context = null;
        algorithm = null;
        stimCollection = null;
    }
}
