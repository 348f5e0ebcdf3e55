/*
 * Runs one battery stage per test in a fresh scene with a logged-in user and plays it through
 * Player commands. The click, type and show commands act on controls found by path, and RunFor
 * advances time. BatteryRunner calls back when the stage is over, which sets finished; Answer
 * clicks a button and waits for that. The outcome is then read from the user's log file for the
 * assessment, which must contain the expected JSON fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BGC.Audio;
using BGC.IO;
using BGC.Users;
using Stimuli;
using Stimuli.Algorithms;
using Stimuli.Algorithms.FixedCollection;
using Stimuli.Algorithms.FixedPresentation;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.GapDetection;
using Stimuli.SpatialRelease;
using Stimuli.YesNo;
using Study;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One trial per task engine, answered through its buttons, as a battery stage; module audio is
/// written by the test.
/// </summary>
public class EnginesTests
{
    private readonly MenuManager menuManager;
    /// <summary>
    /// This is set only by the RunStages callback, so a test that runs a second stage clears it
    /// first.
    /// </summary>
    private bool finished;

    public EnginesTests()
    {
        menuManager = TestModules.NewScene("engines-tests");
        // The user must exist and be logged in, since Log reads the log directory of
        // PlayerData.UserName.
        PlayerData.AddUser("Tester", "tester");
        PlayerData.LogIn("Tester");
    }

    /// <summary>An assessment of one gap stimulus (or T), whose algorithm ends after one trial.</summary>
    private static AssessmentInfo Assessment<TTask, TStimulus>(string name)
        where TTask : StimulusPropertyGroup, ITaskConfiguration where TStimulus : StimulusBase
    {
        var assessment = new AssessmentInfo { Name = name };
        var task = (TTask)assessment.CreateChild(typeof(TTask));
        assessment.TaskConfiguration = task;
        assessment.StimulusCollection.Stimuli.Add((StimulusBase)assessment.StimulusCollection.CreateChild(typeof(TStimulus)));
        // The declared type of the task's Algorithm property picks the setup. A
        // response-collection task keeps its default algorithm, which must be a
        // FixedCollectionAlgorithm, cut to one response; any other task gets a new one-trial
        // FixedPresentationAlgorithm.
        PropertyInfo algorithm = typeof(TTask).GetProperty("Algorithm");
        if (algorithm.PropertyType == typeof(IResponseCollectionAlgorithm))
        {
            ((FixedCollectionAlgorithm)algorithm.GetValue(task)).Responses = 1;
        }
        else
        {
            var fixedPresentation = (FixedPresentationAlgorithm)task.CreateChild(typeof(FixedPresentationAlgorithm));
            fixedPresentation.Trials = 1;
            algorithm.SetValue(task, fixedPresentation);
        }
        return assessment;
    }

    private void RunStage(BatteryStage stage) =>
        BatteryRunner.Instance.RunStages(new List<BatteryStage> { stage }, 0, () => finished = true);

    private void WaitUntil(Func<bool> condition)
    {
        // This allows at most 300 steps of 0.05 s, 15 s of simulated time, after which the
        // condition must hold.
        for (int i = 0; i < 300 && !condition(); i++)
        {
            Player.RunFor(0.05);
        }
        Assert.True(condition());
    }

    /// <summary>
    /// The path is looked up under the menu manager's transform; if nothing is found there, Find
    /// gives null and GetComponent throws.
    /// </summary>
    private T Control<T>(string path) where T : Component => menuManager.transform.Find(path).GetComponent<T>();

    /// <summary>Waits for the button, clicks it, and waits for the stage to hand back.</summary>
    private void Answer(string button)
    {
        WaitUntil(() => Control<Button>(button).interactable);
        // Execute answers a successful click with text starting with clicked, and a click on a
        // disabled control with not interactable.
        Assert.StartsWith("clicked", Player.Execute($"click {button}"));
        WaitUntil(() => finished);
    }

    /// <summary>
    /// Single demands exactly one log file named for the assessment and throws on none or several.
    /// </summary>
    private static string Log(string name) =>
        File.ReadAllText(Directory.GetFiles(LogManager.UserLogDirectory(PlayerData.UserName), name + "_*").Single());

    [Fact]
    public void FourIntervalTrialScoresTheInterval()
    {
        RunStage(new LocalAssessmentStageInfo(Assessment<FourInterval, GapDetectionStimulus>("QAAQ")));
        // Right after the stage starts, the interval buttons are not yet interactable.
        Assert.Contains("not interactable", Player.Execute("click qaaqTaskEngine/interval1Button"));
        Answer("qaaqTaskEngine/interval2Button");
        Assert.Contains("\"ResponseInterval\":2", Log("QAAQ"));
        Assert.Contains("TaskEnd", Log("QAAQ"));
    }

    [Fact]
    public void DigitSequenceRefusesAnEmptyEntry()
    {
        TestModules.WriteDigitsAndSentences();
        RunStage(new LocalAssessmentStageInfo(Assessment<DigitSequenceTask, DigitSequenceStimulus>("Digits")));
        WaitUntil(() => Control<Button>("digitSequenceEngine/submitButton").interactable);
        // Submitting while the entry is still empty must not end the trial.
        Player.Execute("click digitSequenceEngine/submitButton");
        Assert.False(finished);
        // The digits actually played are taken from the engine's private stimCollection field by
        // reflection and joined, so 4, 7, 1 becomes 471 and the typed entry is correct.
        var renderer = (StimulusCollectionRenderer)typeof(TaskEngine).GetField("stimCollection", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(menuManager.gameObject.GetComponentInChildren<DigitSequenceEngine>(true));
        string heard = string.Concat(renderer.GetDigitSequenceRenderer().GetSequence());
        Player.Execute($"type digitSequenceEngine/digitInput {heard}");
        Answer("digitSequenceEngine/submitButton");
        Assert.Contains($"\"Response\":\"{heard}\"", Log("Digits"));
        Assert.Contains("\"Correct\":true", Log("Digits"));
    }

    [Fact]
    public void DichoticSentencesTakeTwoPicks()
    {
        TestModules.WriteDigitsAndSentences();
        RunStage(new LocalAssessmentStageInfo(Assessment<DSITask, DichoticSentencesStimulus>("DSI")));
        WaitUntil(() => Control<Button>("dichoticSentencesEngine/sentenceGrid/Sentence1").interactable);
        Player.Execute("click dichoticSentencesEngine/Sentence1");
        // One pick alone does not end the trial; the log keeps both picks, joined by a comma in
        // order.
        Assert.False(finished);
        Answer("dichoticSentencesEngine/sentenceGrid/Sentence2");
        Assert.Contains("\"Responses\":\"1,2\"", Log("DSI"));
    }

    [Fact]
    public void CRMGridScoresColourAndNumber()
    {
        // One tone is written and copied for every talker, call sign, colour and number from 1 to
        // NumberCount inclusive, so every file the library may ask for exists.
        string dir = TestModules.Dir(typeof(SpatialReleaseLibrary)), tone = Path.Combine(dir, "tone.wav");
        TestModules.WriteTone(tone, 500);
        foreach (Talker talker in Enum.GetValues(typeof(Talker)))
        {
            Directory.CreateDirectory(Path.Combine(dir, talker.ToString()));
            foreach (string callSign in SpatialReleaseLibrary.CallSigns)
            {
                foreach (string color in SpatialReleaseLibrary.Colors)
                {
                    for (int number = 1; number <= SpatialReleaseLibrary.NumberCount; number++)
                    {
                        File.Copy(tone, Path.Combine(dir, talker.ToString(), $"{callSign}_{color}_{number}.wav"), true);
                    }
                }
            }
        }
        RunStage(new LocalAssessmentStageInfo(Assessment<CRMGrid, SpatialReleaseStimulus>("CRM")));
        Answer("spatialReleaseTaskEngine/responseGrid/Red3");
        Assert.Contains("\"Response\":\"Red3\"", Log("CRM"));
    }

    [Fact]
    public void DialSubmitsTheTurnedStep()
    {
        RunStage(new LocalAssessmentStageInfo(Assessment<Stimuli.Dial.DialTask, GapDetectionStimulus>("Dial")));
        WaitUntil(() => Control<Button>("dialTaskEngine/increaseButton").interactable);
        Player.Execute("click dialTaskEngine/increaseButton");
        Player.Execute("click dialTaskEngine/increaseButton");
        Answer("dialTaskEngine/submitButton");
        Assert.Contains("\"Step\":2", Log("Dial"));
    }

    [Fact]
    public void DialSubmittedBeforeItsRebuildIsNotPresentedAgain()
    {
        AssessmentInfo assessment = Assessment<Stimuli.Dial.DialTask, GapDetectionStimulus>("Dial");
        ((FixedCollectionAlgorithm)((Stimuli.Dial.DialTask)assessment.TaskConfiguration).Algorithm).Responses = 2;
        // With two responses, a second trial follows the submit below.
        RunStage(new LocalAssessmentStageInfo(assessment));
        WaitUntil(() => Control<Button>("dialTaskEngine/increaseButton").interactable);
        Player.Execute("click dialTaskEngine/increaseButton");
        Player.Execute("click dialTaskEngine/submitButton");
        // The intertrial interval (500 ms) is silent.
        Player.RunFor(0.3);
        // Measured 0.3 s after the submit, the clip player must not be playing a sound again.
        Assert.False(Control<BGCClipPlayer>("bGCClipPlayer").IsPlaying);
    }

    [Fact]
    public void YesNoAndSwipeTrialsEnd()
    {
        RunStage(new LocalAssessmentStageInfo(Assessment<YesNoTask, GapDetectionStimulus>("YesNo")));
        Answer("yesNoTaskEngine/yesButton");
        Assert.Contains("\"Response\":\"Yes\"", Log("YesNo"));

        // The first stage's callback has already set finished; clearing it makes the second Answer
        // wait for the swipe stage.
        finished = false;
        RunStage(new LocalAssessmentStageInfo(Assessment<REABXTask, GapDetectionStimulus>("Swipe")));
        // The default target direction is right: right and left are the two swipes.
        Assert.False(Control<Button>("_REABXTaskEngine/swipeUpButton").gameObject.activeInHierarchy);
        Answer("_REABXTaskEngine/swipeRightButton");
        Assert.Contains("\"Swipe\":\"Right\"", Log("Swipe"));
    }

    [Fact]
    public void MatrixReasoningScoresAfterTheTutorial()
    {
        RunStage(new MatrixReasoningStageInfo { ShowTutorial = true, ShowScore = true, FormNumber = 1 });
        Player.RunFor(0.1);
        // The tutorial item is answered with Option2 and shows Correct!, and continue then starts
        // the eight scored items.
        Player.Execute("click matrixReasoningEngine/Option2");
        Assert.Contains("Correct!", Player.Execute("show"));
        Player.Execute("click matrixReasoningEngine/continueButton");
        foreach (int option in new[] { 3, 1, 4, 2, 6, 1, 5, 1 })
        {
            Player.Execute($"click matrixReasoningEngine/optionGrid/Option{option}");
        }
        // One of the eight picks above is wrong, so the score is 7 of 8.
        Assert.Contains("Score: 7 of 8", Player.Execute("show"));
        Player.Execute("click matrixReasoningEngine/continueButton");
        // No waiting is needed, because finished is already true right after the last continue.
        Assert.True(finished);
        Assert.Contains("\"Score\":7", Log("MatrixReasoning"));
    }

    [Fact]
    public void DogsAndMonkeysAnswersBySide()
    {
        RunStage(new DogsAndMonkeysStageInfo { ShowScore = false });
        for (int trial = 0; trial < 24; trial++)
        {
            WaitUntil(() => Control<Button>("dogsAndMonkeysEngine/leftButton").interactable);
            bool dogLeft = Control<Text>("dogsAndMonkeysEngine/leftStimulus").text == "Dog";
            bool monkeyRight = Control<Text>("dogsAndMonkeysEngine/rightStimulus").text == "Monkey";
            // The code clicks left when a dog is on the left or a monkey on the right, and right
            // otherwise, so a dog is answered on its own side and a monkey on the other.
            Player.Execute((dogLeft || monkeyRight) ? "click dogsAndMonkeysEngine/leftButton" : "click dogsAndMonkeysEngine/rightButton");
        }
        Assert.True(finished);
        // All 24 answers are right, which gives an accuracy of 1.
        Assert.Contains("\"Accuracy\":1", Log("DogsAndMonkeys"));
    }
}
