/*
 * UI tests for navigating between screens and running batteries, each in a fresh scene with a user
 * added and logged in. They cover the window-state stack, closing the preview and going back,
 * break stages under each ending option, and a battery that nests a sub-battery, both when run and
 * when edited. Break and battery tests go through the shared BatteryRunner and note completion in
 * a local flag that its callback sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BGC.Users;
using Study;
using UnityEngine;
using Xunit;

public class ScreensTests
{
    private readonly MenuManager menuManager;

    public ScreensTests()
    {
        menuManager = TestModules.NewScene("screens-tests");
        PlayerData.AddUser("Tester", "tester");
        PlayerData.LogIn("Tester");
    }

    /// <summary>
    /// activeInHierarchy counts a panel under an inactive parent as hidden.
    /// </summary>
    private bool Shown(string panel) => menuManager.transform.Find(panel).gameObject.activeInHierarchy;

    [Fact]
    public void WindowStackShowsAndHidesPanels()
    {
        // With nothing pushed, the settings menu is the screen shown.
        Assert.True(Shown("settingsMenu"));

        menuManager.PushWindowState(MenuManager.WindowState.Title);
        Assert.True(Shown("titleScreenManager"));
        Assert.False(Shown("settingsMenu"));

        menuManager.PushWindowState(MenuManager.WindowState.Manage);
        Assert.True(Shown("managePanelUI"));
        Assert.False(Shown("titleScreenManager"));

        menuManager.PopWindowState();
        Assert.True(Shown("titleScreenManager"));
        Assert.False(Shown("managePanelUI"));

        // Popping the last pushed state returns to the settings menu.
        menuManager.PopWindowState();
        Assert.True(Shown("settingsMenu"));

        // An empty stack leaves the current panel.
        menuManager.PopWindowState();
        Assert.True(Shown("settingsMenu"));
    }

    [Fact]
    public void PreviewClosesToTheAssessmentScreenAndBackGoesHome()
    {
        var assessment = new Stimuli.AssessmentInfo { Name = "Gap" };
        assessment.TaskConfiguration = (Stimuli.ITaskConfiguration)assessment.CreateChild(typeof(Stimuli.FourInterval));
        assessment.StimulusCollection.Stimuli.Add((Stimuli.StimulusBase)assessment.StimulusCollection.CreateChild(typeof(Stimuli.GapDetection.GapDetectionStimulus)));
        menuManager.PushSharedAssessmentToEditor(assessment);
        Assert.Contains("Gap", Player.Execute("show"));
        Player.Execute("click previewButton");
        Assert.True(Shown("visualizationPanelUI"));
        // Half a second lets the preview start building before it is closed.
        Player.RunFor(0.5);
        Player.Execute("click closeButton");
        Assert.True(Shown("assessmentSettingsUI"));
        Player.Execute("click backButton");
        Assert.True(Shown("settingsMenu"));
    }

    [Fact]
    public void BreakEndsByItselfWhenAsked()
    {
        bool finished = false;
        // Stage list, start index 0, and the callback that marks the run finished.
        BatteryRunner.Instance.RunStages(new List<BatteryStage>
        {
            new BreakStageInfo { Text = "Rest", Duration = 1, AutomaticallyEnd = true }
        }, 0, () => finished = true);
        // A duration of 1 shows as 0:01; running 1.3 s lets it run out and end on its own.
        Assert.Contains("0:01", Player.Execute("show"));
        Player.RunFor(1.3);
        Assert.True(finished);
    }

    [Fact]
    public void BreakWaitsForContinueWhenNotAutomatic()
    {
        bool finished = false;
        BatteryRunner.Instance.RunStages(new List<BatteryStage>
        {
            new BreakStageInfo { Text = "Rest", Duration = 1 }
        }, 0, () => finished = true);
        // Without AllowSkip the skip button is inactive, so the click finds no active object.
        Assert.Contains("no active object", Player.Execute("click skipButton"));
        Player.RunFor(1.3);
        // Without AutomaticallyEnd, the time running out does not finish the break; only continue
        // does.
        Assert.False(finished);
        Player.Execute("click continueButton");
        Assert.True(finished);
    }

    [Fact]
    public void BreakSkipsOnlyWhenAllowed()
    {
        bool finished = false;
        BatteryRunner.Instance.RunStages(new List<BatteryStage>
        {
            new BreakStageInfo { Text = "Rest", Duration = 60, AllowSkip = true }
        }, 0, () => finished = true);
        Assert.False(finished);
        Player.Execute("click skipButton");
        Assert.True(finished);
    }

    /// <summary>
    /// Main has three stages, the second running Sub; DeserializeAll reloads the batteries so the
    /// files just written are seen.
    /// </summary>
    private static void WriteBatteries()
    {
        string batteries = BGC.IO.DataManagement.PathForDataDirectory("Batteries");
        File.WriteAllText(Path.Combine(batteries, "Main.json"), @"{ ""Name"": ""Main"", ""Stages"": [
            { ""StageType"": ""Instructions"", ""Title"": ""First"", ""Elements"": [ { ""Text"": ""one"" } ] },
            { ""StageType"": ""SubBattery"", ""Battery"": ""Sub"" },
            { ""StageType"": ""Break"", ""Text"": ""Third"", ""Duration"": 60, ""AllowSkip"": true } ] }");
        File.WriteAllText(Path.Combine(batteries, "Sub.json"), @"{ ""Name"": ""Sub"", ""Stages"": [
            { ""StageType"": ""Instructions"", ""Title"": ""Second"", ""Elements"": [ { ""Text"": ""two"" } ] } ] }");
        Serialization.BatterySerialization.DeserializeAll();
    }

    [Fact]
    public void BatteryRunsSubBatteryInPlace()
    {
        WriteBatteries();
        Assert.Equal(new[] { "Sub" }, Serialization.BatterySerialization.GetSubBatteries("Main"));

        bool finished = false;
        BatteryRunner.Instance.RunBattery("Main", false, () => finished = true);
        Assert.Contains("First", Player.Execute("show"));
        Player.Execute("click continueButton");
        // Sub's stage runs in place of Main's second stage, before Main's third.
        Assert.Contains("Second", Player.Execute("show"));
        Player.Execute("click continueButton");
        Assert.Contains("Third", Player.Execute("show"));
        Assert.False(finished);
        Player.Execute("click skipButton");
        Assert.True(finished);
    }

    [Fact]
    public void BatteryEditorOpensSubBatteriesAndGoesBack()
    {
        WriteBatteries();
        menuManager.PushBatteryToEditor("Main");
        // The editor lists the sub-battery as stage 2; clicking it opens Sub, and each back goes
        // up one level, first to Main and then to the settings menu.
        Assert.Contains("2. Battery: Sub", Player.Execute("show"));
        Player.Execute("click stage2");
        Assert.Contains("1. Instructions: Second", Player.Execute("show"));
        Player.Execute("click backButton");
        Assert.Contains("3. Break: 60 s", Player.Execute("show"));
        Player.Execute("click backButton");
        Assert.True(Shown("settingsMenu"));
    }
}
