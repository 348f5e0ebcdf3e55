/*
 * Previews an assessment's stimuli: it clones an assessment, initializes its algorithm according
 * to the task type, builds a target-only or target-plus-standard sound set, and lets Update draw a
 * plot once the selected interval's sound is ready. The waiting flag is the shared state between
 * the steps: each rebuild sets it, and Update clears it once a plot or error has been shown.
 * Dropdown changes redraw from the sound already built, while Regenerate and the simulate buttons
 * rebuild it. The simulate buttons first submit a made-up trial result to the algorithm. Saving
 * writes WAV files and, once per focus, the assessment JSON into a timestamped folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGC.Audio;
using BGC.IO;
using BGC.Scripting;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using Stimuli;
using Stimuli.Algorithms;
using UnityEngine;
using UnityEngine.UI;

public class VisualizationPanelUI : ModePanel {

    #region Unity Editor Inspector Fields
    [Header("Engine References")]
    [SerializeField] private MenuManager menuManager = null;
    [SerializeField] private BGCClipPlayer clipPlayer = null;

    [Header("UI Elements")] 
    [SerializeField]
    private Dropdown plotTypeDropdown = null;

    [SerializeField]
    private Dropdown intervalDropdown = null;

    [SerializeField]
    private Dropdown channelDropdown = null;

    [SerializeField]
    private GameObject visualizationWidgetArea = null;
    [SerializeField] private Text visualizationTitle = null;
    [SerializeField]
    private RectTransform titlePanel = null;

    [SerializeField]
    private RectTransform bodyPanel = null;


    [Header("Buttons")] [SerializeField] private Button playButton = null;
    [SerializeField] private Button regenerateButton = null;
    [SerializeField] private Button saveWavButton = null;
    [SerializeField] private Button closeButton = null;
    [SerializeField] private Button simulateCorrectButton = null;
    [SerializeField] private Button simulateIncorrectButton = null;
    [SerializeField] private Button simulateRestartButton = null;
    [SerializeField] private Button simulateParametersButton = null;

    [Header("Parameters")] 
    [SerializeField]
    private RectTransform parameterPanel = null;
    [SerializeField]
    private Text parameterText1 = null;
    [SerializeField]
    private Text parameterText2 = null;
    #endregion
    
    #region instance vars

    private StimulusCollectionRenderer stimCollection;
    /// <summary>
    /// Timestamp set in FocusAcquired, so every save made during one focus period goes into the
    /// same folder.
    /// </summary>
    private string dateTimeString = "";

    private bool waiting = false;
    /// <summary>
    /// Limits the JSON dump to the first save after focus is acquired; FocusAcquired resets it.
    /// </summary>
    private bool taskSerialized = false;
    /// <summary>
    /// Cleared for dial tasks, which keeps Simulate Incorrect disabled in Update.
    /// </summary>
    private bool showSimulateError = true;
    /// <summary>
    /// True only for interval and REABX tasks. It chooses the set that is built, the files that are
    /// saved and whether the interval dropdown is shown.
    /// </summary>
    private bool fullStimulusSet = true;
    /// <summary>
    /// Shown as the first parameter line. It starts at 1, rises with each simulated response and is
    /// reset by InitiateRun.
    /// </summary>
    private int trialNum = 1;
    private bool showingParameters = false;
    /// <summary>
    /// Two entries give a two-interval set, so index 0 lines up with the "Target" option and
    /// Save(0), and index 1 with "Standard" and Save(1).
    /// </summary>
    private readonly bool[] standardVisualizationSet = new bool[] {true, false};
    private readonly bool[] targetOnlyVisualizationSet = new bool[] {true};
    private GlobalRuntimeContext scriptContext;

    private AssessmentInfo assessment;
    private IAlgorithm algorithm;
    
    #endregion

    /// <summary>
    /// The dropdown index is cast straight to the enum, so the option order built in Awake must
    /// match PlotType values.
    /// </summary>
    private PlotType CurrentPlotType => (PlotType) plotTypeDropdown.value;

    private int CurrentInterval => intervalDropdown.value;

    /// <summary>
    /// The "Left", "Right", "Both" option order must match the AudioChannel values.
    /// </summary>
    private AudioChannel CurrentChannel => (AudioChannel) channelDropdown.value;


    #region Events
    private void Awake()
    {
        closeButton.onClick.AddListener(ClosePanel);
        regenerateButton.onClick.AddListener(Regenerate);
        playButton.onClick.AddListener(Play);
        saveWavButton.onClick.AddListener(SaveSetAsWav);
        simulateCorrectButton.onClick.AddListener(SimulateCorrect);
        simulateIncorrectButton.onClick.AddListener(SimulateIncorrect);
        simulateRestartButton.onClick.AddListener(SimulateRestart);
        simulateParametersButton.onClick.AddListener(ToggleParameters);


        List<string> dropdownOptions = new List<string>();
        // The upper bound is exclusive, so Histogram and any later values are never offered.
        for (PlotType plotType = PlotType.LimitedSpectrogram; plotType < PlotType.Histogram; plotType++)
        {
            dropdownOptions.Add(plotType.ToDisplayName());
        }

        plotTypeDropdown.ClearOptions();
        plotTypeDropdown.AddOptions(dropdownOptions);
        plotTypeDropdown.value = 0;
        plotTypeDropdown.RefreshShownValue();
        // All three dropdowns share this handler; it ignores the index argument and reads all
        // three current values.
        plotTypeDropdown.onValueChanged.AddListener(ChangedPlotType);

        intervalDropdown.ClearOptions();
        intervalDropdown.AddOptions(new List<string>() { "Target", "Standard" });
        intervalDropdown.value = 0;
        intervalDropdown.RefreshShownValue();
        intervalDropdown.onValueChanged.AddListener(ChangedPlotType);

        
        channelDropdown.ClearOptions();
        channelDropdown.AddOptions(new List<string>() { "Left", "Right", "Both"});
        channelDropdown.value = 0;
        channelDropdown.RefreshShownValue();
        channelDropdown.onValueChanged.AddListener(ChangedPlotType);
        
    }

    private void ClosePanel()
    {
        menuManager.PopWindowState();
        // Clearing waiting matters here: Update reads stimCollection whenever waiting is true, and
        // it has just been nulled.
        stimCollection = null;
        waiting = false;
    }

    private void ObliterateWidgets()
    {
        // Removes every previous plot, so a new graphic replaces the old one instead of stacking
        // on it.
        foreach (Transform child in visualizationWidgetArea.transform)
        {
            Destroy(child.gameObject);
        }
    }

    #endregion

    #region Public Interface

    /// <summary>
    ///     Open up the ModePanel to visualize the graph of a Task Configuration
    /// </summary>
    public void ShowVisualization(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        ObliterateWidgets();
        // The panel runs on a clone, and simulated trials and parameter initialization act on that
        // clone rather than the passed object.
        assessment = assessmentInfo.Clone();
        this.scriptContext = scriptContext;

        // `??` falls back only when Name is null, not when it is empty.
        visualizationTitle.text = assessment.Name ?? assessment.StimulusCollection.Stimuli[0].GetSelectionTitle();

        InitiateRun();

        // Must come after InitiateRun, which decides fullStimulusSet for this task.
        intervalDropdown.gameObject.SetActive(fullStimulusSet);

        plotTypeDropdown.value = 0;
        plotTypeDropdown.RefreshShownValue();
        intervalDropdown.value = 0;
        intervalDropdown.RefreshShownValue();
        channelDropdown.value = 0;
        channelDropdown.RefreshShownValue();
        // Buttons stay disabled until Update sees the sound ready and turns them back on.
        saveWavButton.interactable = false;
        regenerateButton.interactable = false;
        playButton.interactable = false;

        simulateCorrectButton.interactable = false;
        simulateIncorrectButton.interactable = false;
        simulateRestartButton.interactable = false;
    }

    #endregion

    #region Actions

    private void InitiateRun()
    {
        // Parameters and scripts are initialized before the algorithm is fetched, and
        // InitializeAssessment runs only after the algorithm is initialized.
        assessment.InitializeParameters(scriptContext);
        assessment.InitializeScripts(scriptContext);
        showSimulateError = true;
        
        algorithm = assessment.TaskConfiguration.GetAlgorithm();

        // The first matching case wins, so a configuration that implements several of these
        // interfaces takes the earliest branch. Every branch except dial initializes with 0.5.
        switch (assessment.TaskConfiguration)
        {
            case ICRMGridTask p:
                p.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = false;
                break;

            case ISentenceTaskParameters p:
                p.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = false;
                break;

            case IDialTaskParameters task:
                task.GetAlgorithm().Initialize();
                fullStimulusSet = false;
                showSimulateError = false;
                break;

            case IDigitSequenceTask tParams:
                tParams.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = false;
                break;

            case IIntervalTaskParameters p:
                p.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = true;
                break;

            case IREABXTask p:
                p.GetAlgorithm().Initialize(0.5);
                fullStimulusSet = true;
                break;

            default:
                throw new NotSupportedException($"Unsupported Task Configuration: {assessment.TaskConfiguration}");
        }
        
        assessment.InitializeAssessment();

        stimCollection = assessment.StimulusCollection.ConstructSound();
        // Stops any clip from the previous set before the new one replaces it.
        clipPlayer.Stop(false);
        
        if (fullStimulusSet)
        {
            stimCollection.BuildSet(standardVisualizationSet);
        }
        else
        {
            stimCollection.BuildSet(targetOnlyVisualizationSet);
        }

        // Hands off to Update, which draws once the sound is ready.
        waiting = true;

        trialNum = 1;
        UpdateParameterText();
    }

    private void Regenerate()
    {
        // Rebuilds from the current algorithm and assessment state without re-initializing them,
        // unlike InitiateRun.
        if (fullStimulusSet)
        {
            stimCollection.BuildSet(standardVisualizationSet);
        }
        else
        {
            stimCollection.BuildSet(targetOnlyVisualizationSet);
        }

        waiting = true;
        saveWavButton.interactable = false;
        regenerateButton.interactable = false;
        playButton.interactable = false;

        simulateCorrectButton.interactable = false;
        simulateIncorrectButton.interactable = false;
        simulateRestartButton.interactable = false;

        UpdateParameterText();
    }

    private void Update()
    {
        // Drawing waits for the selected interval only. While cachedExceptions is non-empty,
        // nothing is drawn and waiting stays set.
        if (waiting && stimCollection.SoundReady(CurrentInterval) && stimCollection.cachedExceptions.Count == 0)
        {
            ObliterateWidgets();

            if (!string.IsNullOrEmpty(stimCollection.errorReport))
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Stimulus Error", stimCollection.errorReport);
                // The report is cleared so it is not shown again. Only Regenerate is re-enabled,
                // so playing, saving or simulating needs a good build.
                stimCollection.errorReport = null;
                waiting = false;
                regenerateButton.interactable = true;
                return;
            }

            saveWavButton.interactable = true;
            playButton.interactable = true;
            regenerateButton.interactable = true;
            // Once the algorithm reports done, both simulate buttons stay off. Incorrect also
            // needs showSimulateError, so for a dial task it is always off.
            simulateCorrectButton.interactable = !algorithm.IsDone();
            simulateIncorrectButton.interactable = (!algorithm.IsDone()) && showSimulateError;
            simulateRestartButton.interactable = true;

            stimCollection.GenerateGraphic(CurrentInterval, CurrentPlotType, CurrentChannel)
                                 .PopulateWidget(visualizationWidgetArea);
            waiting = false;
        }
    }

    private void Play()
    {
        clipPlayer.Stop(false);
        // Reset rewinds the stream, so each press plays from the start.
        IBGCStream clip = stimCollection.GetClip(CurrentInterval);
        clip.Reset();
        clipPlayer.PlayStream(clip);
    }

    private void ChangedPlotType(int _)
    {
        // While a build is pending, Update will draw using the dropdowns' current values, so
        // nothing is done here.
        if (!waiting)
        {
            clipPlayer.Stop(false);
            stimCollection.GetClip(CurrentInterval).Reset();
            ObliterateWidgets();
            stimCollection.GenerateGraphic(CurrentInterval, CurrentPlotType, CurrentChannel)
                                 .PopulateWidget(visualizationWidgetArea);
        }
    }

    private void SaveSetAsWav()
    {
        string assessmentName = assessment.Name;

        if (string.IsNullOrEmpty(assessmentName))
        {
            // With no name, the item titles are joined; for example, titles "A" and "B" give
            // "Custom_A_B".
            assessmentName =
                    $"Custom_{string.Join("_", assessment.StimulusCollection.Stimuli.Select(x => x.ItemTitle))}";
        }

        assessmentName = assessmentName.SanitizeForFilename(defaultValue: "CustomAssessment");

        // The folder is the assessment name plus the focus timestamp inside the Stimuli data
        // directory. Repeated saves in it go through NextAvailableFilePath.
        string directory = Path.Combine(DataManagement.PathForDataDirectory("Stimuli"), $"{assessmentName}_{dateTimeString}");
        Directory.CreateDirectory(directory);

        // Tasks that build only the target (grid, sentences, dial, digits) save it alone, at index 0.
        if (assessment.TaskConfiguration is ICRMGridTask || !fullStimulusSet)
        {
            stimCollection.Save(0, Path.Combine(directory, $"{assessmentName}.wav").NextAvailableFilePath());
        }
        else
        {
            // A full set is saved as two files, with the target at index 0 and the standard at
            // index 1.
            stimCollection.Save(0, Path.Combine(directory, $"{assessmentName}_Target.wav").NextAvailableFilePath());
            stimCollection.Save(1, Path.Combine(directory, $"{assessmentName}_Standard.wav").NextAvailableFilePath());
        }

        if (!taskSerialized)
        {
            taskSerialized = true;
            // Written only on the first save per focus, into that save's folder.
            File.WriteAllText(Path.Combine(directory, $"{assessmentName}.json"),
                              assessment.Serialize().ToString(false));
        }
    }

    private void SimulateCorrect()
    {
        // The counter is advanced before the result is submitted, so the parameter text shown
        // after Regenerate names the next trial.
        trialNum++;
        clipPlayer.Stop(false);

        switch (algorithm)
        {
            case IBinaryOutcomeAlgorithm binary:
                binary.SubmitTrialResult(true);
                break;

            case IResponseCollectionAlgorithm alg:
                // Response-collection algorithms receive response index 0 as the correct answer.
                alg.SubmitTrialResult(0);
                break;

            default:
                Debug.LogError($"Unexpected IAlgorithm type: {algorithm}");
                break;
        }
        
        Regenerate();
    }

    private void SimulateIncorrect()
    {
        trialNum++;
        clipPlayer.Stop(false);
        
        switch (algorithm)
        {
            case IBinaryOutcomeAlgorithm binary:
                binary.SubmitTrialResult(false);
                break;

            // Response-collection algorithms have no incorrect submission, so only an error is
            // logged. The trial count still rises and the set is still rebuilt.
            case IResponseCollectionAlgorithm _:
            default:
                Debug.LogError($"Unexpected IAlgorithm type: {algorithm}");
                break;
        }
        
        Regenerate();
    }
    
        private void SimulateRestart()
    {
        // Re-initializes parameters, scripts and algorithm, builds a fresh set and sets the trial
        // count back to 1.
        InitiateRun();
    }

    private void ToggleParameters()
    {
        showingParameters = !showingParameters;
        UpdateParameterLayout();
    }

    private void UpdateParameterLayout()
    {
        //Layout for parameters shifted
        titlePanel.anchorMin = showingParameters ? new Vector2(0, 0.92f) : new Vector2(0, 0.9f);
        // With parameters shown, the title covers 0.92–1, the parameters 0.8–0.92 and the body
        // 0.15–0.8. With them hidden, the title covers 0.9–1 and the body 0.15–0.9.
        titlePanel.anchorMax = new Vector2(1, 1);

        parameterPanel.anchorMin = new Vector2(0, 0.8f);
        parameterPanel.anchorMax = new Vector2(1, 0.92f);
        parameterPanel.gameObject.SetActive(showingParameters);

        bodyPanel.anchorMin = new Vector2(0, 0.15f);
        bodyPanel.anchorMax = showingParameters ? new Vector2(1, 0.8f) : new Vector2(1, 0.9f);

        // Called last, so text is filled only after the panel is active. Hiding leaves the old
        // text, which the early return never touches.
        UpdateParameterText();
    }

    private void UpdateParameterText()
    {
        if (!showingParameters)
        {
            return;
        }

        // The trial line is prepended to the assessment's controlled-parameter lines.
        string[] lines = assessment.GetControlledParameterLines().Prepend($"Trial: {trialNum}").ToArray();

        // Four or fewer lines fit in the first column, and the second column is blanked.
        if (lines.Length < 5)
        {
            parameterText1.text = string.Join("\n", lines);
            parameterText2.text = "";
            return;
        }

        // Rounds up so the first column gets the extra line; for example, 7 lines split 4 and 3,
        // and 5 lines split 3 and 2.
        int split = (lines.Length + 1) / 2;
        parameterText1.text = string.Join("\n", lines.Take(split));
        parameterText2.text = string.Join("\n", lines.Skip(split));
    }

    #endregion

    #region OverrideAble Methods
    public override void FocusAcquired()
    {
        // Second-resolution timestamp, so each focus period starts a new save folder.
        dateTimeString = DateTime.Now.ToString("yy_MM_dd_HH_mm_ss");
        taskSerialized = false;
        showingParameters = false;
        // Applies the hidden layout. The text boxes are blanked right after because
        // UpdateParameterText returns early when hidden.
        UpdateParameterLayout();
        parameterText1.text = "";
        parameterText2.text = "";
    }

    public override void FocusLost()
    {
        clipPlayer.Clear();
        // Cleanup runs before the references are dropped, and the clip player is cleared first so
        // nothing keeps playing the old set.
        assessment.Cleanup();
        scriptContext = null;
        stimCollection = null;
        assessment = null;
        algorithm = null;
        parameterText1.text = "";
        parameterText2.text = "";
    }
    #endregion
}
