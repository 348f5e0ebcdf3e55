/*
 * UI tests of the stimulus preview panel, run through Player commands in a fresh scene for each
 * test. Open pushes an assessment into the editor and clicks preview. Click then advances frames
 * until regenerate is enabled and, if an interval choice is shown, the standard interval has been
 * built as well. One test covers a build that fails for lack of a WAV file and then succeeds once
 * the file is written. The other simulates a dial task and checks its parameters, plot export, WAV
 * save and restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BGC.Audio;
using BGC.IO;
using Stimuli;
using Stimuli.Custom;
using Stimuli.GapDetection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The stimulus preview, opened from the assessment screen and driven through its buttons.
/// </summary>
public class PreviewTests
{
    /// <summary>
    /// Root of the scene built for each test; panels and buttons are found by path under its
    /// transform.
    /// </summary>
    private readonly MenuManager menuManager;

    public PreviewTests()
    {
        menuManager = TestModules.NewScene("preview-tests");
    }

    /// <summary>
    /// Task and stimulus are made through CreateChild, so each starts with its attribute defaults.
    /// </summary>
    private static AssessmentInfo Assessment<TTask, TStimulus>(string name) where TTask : ITaskConfiguration where TStimulus : StimulusBase
    {
        var assessment = new AssessmentInfo { Name = name };
        assessment.TaskConfiguration = (ITaskConfiguration)assessment.CreateChild(typeof(TTask));
        assessment.StimulusCollection.Stimuli.Add((StimulusBase)assessment.StimulusCollection.CreateChild(typeof(TStimulus)));
        return assessment;
    }

    /// <summary>
    /// transform.Find returns null for a wrong path, so a misspelled button throws here instead of
    /// reading as false.
    /// </summary>
    private bool Interactable(string button) => menuManager.transform.Find("visualizationPanelUI/" + button).GetComponent<Button>().interactable;

    /// <summary>The standard built too: the panel waits only for the interval shown, but saves both.</summary>
    private bool StandardBuilt() => !menuManager.transform.Find("visualizationPanelUI/intervalDropdown").gameObject.activeInHierarchy
        || ((StimulusCollectionRenderer)typeof(VisualizationPanelUI).GetField("stimCollection", BindingFlags.NonPublic | BindingFlags.Instance)
            .GetValue(menuManager.gameObject.GetComponentInChildren<VisualizationPanelUI>())).SoundReady(1);

    private void Open(AssessmentInfo assessment)
    {
        menuManager.PushSharedAssessmentToEditor(assessment);
        Click("previewButton");
    }

    /// <summary>Clicks, then waits for the rebuilt set (or its error) to enable regenerate.</summary>
    private void Click(string button)
    {
        Assert.StartsWith("clicked", Player.Execute("click " + button));
        // At most 200 polls of 0.05 s, about 10 s of run time, before the assert below fails.
        for (int i = 0; i < 200 && !(Interactable("regenerateButton") && StandardBuilt()); i++)
        {
            Player.RunFor(0.05);
        }
        Assert.True(Interactable("regenerateButton") && StandardBuilt());
    }

    [Fact]
    public void FailedBuildShowsItsErrorThenSavesOnceTheFileIsThere()
    {
        Open(Assessment<FourInterval, CustomImportStimulus>("Import"));
        Assert.Contains("Unable to load WAV file", Player.Execute("show"));
        Assert.False(Interactable("playButton") || Interactable("saveWavButton") || Interactable("simulateCorrectButton"));
        Player.Execute("click modalDialog/primaryButton");

        // 4410 mono samples of a sine with amplitude 0.1.
        float[] samples = Enumerable.Range(0, 4410).Select(i => (float)(0.1 * Math.Sin(i / 10.0))).ToArray();
        // The WAV is written into the Custom module folder before regenerating, so the rebuilt set
        // can load what the first build could not.
        WaveEncoding.SaveStream(Path.Combine(DataManagement.PathForDataSubDirectory("Modules", "Custom"), "test.wav"), new SimpleAudioClip(samples, 1), true);
        Click("regenerateButton");
        Assert.True(Interactable("saveWavButton"));
        // The second save finds the names taken and adds " (1)", giving the five files below with
        // Import.json written once; in ordinal order the space sorts before the period.
        Player.Execute("click saveWavButton");
        Player.Execute("click saveWavButton");

        string folder = Directory.GetDirectories(DataManagement.PathForDataDirectory("Stimuli"), "Import_*").Single();
        Assert.Equal(new[] { "Import.json", "Import_Standard (1).wav", "Import_Standard.wav", "Import_Target (1).wav", "Import_Target.wav" },
                     Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
        Assert.Contains("CustomImportStimulus", File.ReadAllText(Path.Combine(folder, "Import.json")));

        Player.Execute("click closeButton");
        Assert.True(menuManager.transform.Find("assessmentSettingsUI").gameObject.activeInHierarchy);
    }

    [Fact]
    public void DialTaskSimulatesOnlyCorrectAnswers()
    {
        AssessmentInfo assessment = Assessment<Stimuli.Dial.DialTask, GapDetectionStimulus>("Dial");
        var gap = (GapDetectionStimulus)assessment.StimulusCollection.Stimuli[0];
        // A controlled gap duration gives the dial a parameter to step, reported as GapDuration.
        gap.GapDuration = (IGapDuration)gap.CreateChild(typeof(ControlledGapDuration));
        Open(assessment);
        // A dial task has no incorrect answer to simulate and only one interval, so the interval
        // dropdown never appears.
        Assert.False(Interactable("simulateIncorrectButton"));
        Assert.DoesNotContain("intervalDropdown", Player.Execute("show"));

        Player.Execute("click simulateParametersButton");
        Click("simulateCorrectButton");
        // One correct simulation advances to trial 2 and shows the stepped gap duration.
        Assert.Contains("parameterText1: \"Trial: 2\\nGapDuration: 4\"", Player.Execute("show"));

        string png = Path.Combine(Application.persistentDataPath, "plot.png");
        Player.Execute("pick plotTypeDropdown 2");
        // Plot type 2 is picked and exported as PNG; a size above 100 bytes shows that more than
        // an empty file was written.
        Assert.StartsWith("wrote", Player.Execute($"png plot {png}"));
        Assert.True(new FileInfo(png).Length > 100);
        Player.Execute("click saveWavButton");
        // With a single interval, one save writes exactly one WAV.
        Assert.Single(Directory.GetFiles(Directory.GetDirectories(DataManagement.PathForDataDirectory("Stimuli")).Single(), "*.wav"));
        Player.Execute("click simulateRestartButton");
        Assert.Contains("Trial: 1\\n", Player.Execute("show"));
    }
}
