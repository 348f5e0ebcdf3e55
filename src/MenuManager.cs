/*
 * Drives screen navigation: each WindowState value maps to one serialized panel or task engine,
 * and changing state hands that panel to the panel manager together with a transition mode. On
 * Start the settings panel is shown without animation, a recalibration warning may appear, and
 * then the server version is checked; if the version is accepted and the device is online, pending
 * logs are uploaded while a status panel shows progress. A stack of earlier states lets editor
 * screens be pushed and later popped back. The Initiate methods first load data into a panel or
 * engine and then switch to it with PopAndPush, without touching the state stack.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using BGC.Utility;
using BGC.Scripting;
using BGC.Users;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using BGC.Web;
using BGC.Audio;
using Cognitive.MatrixReasoning;
using Cognitive.DogsAndMonkeys;
using Stimuli;

/// <summary>
/// Holds inspector-assigned references to every panel it can show and is the single place where the
/// current WindowState and the return stack are kept.
/// </summary>
public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Every value must have a case in GetModePanel; a value without one logs an error and passes a
    /// null panel to the panel manager.
    /// </summary>
    public enum WindowState
    {
        Title, Battery, Assessments, QAAQTask, QCCQTask, SRTask, DSITask, DigitSequenceTask, DialTask, YesNoTask, REABXTask,
        Settings, Manage, ViewReports, Break, Input, Survey, Instructions, Report, Visualization, MatrixReasoning, DogsAndMonkeys
    }
    
    /// <summary>
    /// Each of these fields must be assigned in the inspector, because GetModePanel returns them
    /// directly to the panel manager.
    /// </summary>
    [Header("Engine References")]
    [SerializeField] private ModePanelManager   panelManager;
    [SerializeField] private RALNOFENScienceUserIDMenu titleScreenManager;
    [SerializeField] private ManagePanelUI      managePanelUI;
    [SerializeField] private ViewReportsPanelUI viewReportsPanelUI;
    [SerializeField] private AssessmentSettingsUI assessmentSettingsUI;
    [SerializeField] private BatteryCustomizationUI batteryCustomizationUI;
    [SerializeField] private BreakPanelUI       breakPanelUI;
    [SerializeField] private QAAQTaskEngine     qaaqTaskEngine;
    [SerializeField] private QCCQTaskEngine     qccqTaskEngine;
    [SerializeField] private SpatialReleaseEngine spatialReleaseTaskEngine;
    [SerializeField] private DichoticSentencesTaskEngine dichoticSentencesEngine;
    [SerializeField] private DigitSequenceEngine digitSequenceEngine;
    [SerializeField] private DialTaskEngine dialTaskEngine;
    [SerializeField] private YesNoTaskEngine yesNoTaskEngine;
    [SerializeField] private SwipeTaskEngine _REABXTaskEngine;
    [SerializeField] private SettingsInnerPanel settingsMenu;
    [SerializeField] private InputPanelUI inputPanelUI;
    [SerializeField] private SurveyPanelUI surveyPanelUI;
    [SerializeField] private ReportPanelUI reportPanelUI;
    [SerializeField] private InstructionsPanelUI instructionsPanelUI;
    [SerializeField] private VisualizationPanelUI visualizationPanelUI;
    [SerializeField] private MatrixReasoningEngine matrixReasoningEngine;
    [SerializeField] private DogsAndMonkeysEngine dogsAndMonkeysEngine;

    [Header("Modals")]
    [SerializeField] private ModalDialog modalDialog;
    [SerializeField] private ModalListDialog modalListDialog;
    [SerializeField] private StatusPanel statusPanel;
    
    /// <summary>
    /// States to return to. Only PushWindowState and PushCurrentWindowState add entries, and only
    /// PopWindowState removes one, so the Initiate methods change screens without creating a way
    /// back.
    /// </summary>
    private readonly Stack<WindowState> windowStack = new Stack<WindowState>();


    /// <summary>
    /// The state shown now, and the value saved by the push methods. Start assigns it directly
    /// because ImmediatePanelSet bypasses SetWindowState.
    /// </summary>
    private WindowState currentWindowState;

    /// <summary>
    /// Prefix for the status panel title in ReportUserName; HandleUploads sets it before the
    /// migration starts reporting.
    /// </summary>
    private string uploadStage = "";

    //
    //  ---  Startup  ---
    //

    private void Awake()
    {
        // A RectMask2D is required on this GameObject; without one, GetComponent returns null and
        // this line throws.
        GetComponent<RectMask2D>().enabled = true;

        // if any modal is present in scene make sure it is initialized
        modalDialog.Initialize();
        modalListDialog.Initialize();
    }

    private void Start()
    {
        // We need to set the panel active without the active transition for the editor panels.
        // These panels are initialized in the scriptable editors which are run OnEnable. Thus the transition
        // animation tried to get called when the object is still not fully instantiated what generates NRE.
        currentWindowState = WindowState.Settings;
        panelManager.ImmediatePanelSet(settingsMenu);

        // If recalibration is needed, we start there and after check the version
        if (Calibration.RecalibrationNeeded)
        {
            // The flag is cleared before the dialog appears so the warning shows once, and
            // CheckVersion runs only after the user closes the dialog.
            Calibration.RecalibrationNeeded = false;
            ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Recalibration",
                "The calibration procedures and data have changed. It is recommended you recalibrate.",
                 (response) => CheckVersion());
        }
        else
        {
            CheckVersion();
        }
    }

    /// <summary>
    /// Checks if the App version is up to date
    /// </summary>
    private void CheckVersion()
    {
        // The panel is shown before the server call so progress is visible. Each branch of the
        // callback either hides it or passes control to HandleUploads, which hides it once the
        // uploads finish.
        statusPanel.gameObject.SetActive(true);  
        // Valid version and online leads to uploads; valid version and offline only hides the
        // panel; an invalid version hides the panel and asks for an update whatever the connection
        // state.
        AWSServer.UsingAcceptedServerVersion(statusPanel, (connectedToInternet, validServerVersion) => {
            if (validServerVersion) {
                if (connectedToInternet) {
                    HandleUploads();
                } else {
                    statusPanel.gameObject.SetActive(false);
                }
            } else {
                statusPanel.gameObject.SetActive(false);
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Please Update"
                        , "App version is no longer supported. Please update.", null);
            }
        });
    }

    //
    //  ---  Transitions  ---
    //

    public void SetWindowState(WindowState state, ShowPanelMode mode = ShowPanelMode.Normal)
    {
        // The state is recorded before the panel switch, and the stack is left unchanged; callers
        // that need a way back push first.
        currentWindowState = state;
        panelManager.SetPanelActive(GetModePanel(state), mode);
    }

    /// <summary>
    /// Pushes the current window state onto the stack, and sets the specified state.
    /// </summary>
    public void PushWindowState(WindowState state)
    {
        // The current state is saved before it is replaced, so a later PopWindowState returns to
        // the screen that was showing when this was called.
        windowStack.Push(currentWindowState);
        SetWindowState(state, ShowPanelMode.PushStack);
    }

    /// <summary>
    /// Pushes the current window state onto the stack.
    /// </summary>
    public void PushCurrentWindowState()
    {
        // Lets a caller save a return point and then switch with an Initiate method, since those
        // do not push.
        windowStack.Push(currentWindowState);
    }

    /// <summary>
    /// Pushes the battery editor to the window stack, and fills out the specified battery.
    /// </summary>
    public void PushBatteryToEditor(string batteryName)
    {
        // The editor is pushed and shown first and then filled with the named battery.
        PushWindowState(WindowState.Battery);
        batteryCustomizationUI.FillSelectedBattery(batteryName);
    }

    /// <summary>
    /// Fills out the assessment settings menu and pushes it to the stack.
    /// </summary>
    public void PushSharedAssessmentToEditor(AssessmentInfo assessment)
    {
        // The assessment is loaded into the settings panel before the panel is pushed and shown.
        assessmentSettingsUI.LoadAssessmentInfo(assessment);
        PushWindowState(WindowState.Assessments);
    }

    public void PushLocalAssessmentToEditor(LocalAssessmentStageInfo localAssessmentStageInfo)
    {
        assessmentSettingsUI.LoadLocalAssessmentInfo(localAssessmentStageInfo);
        PushWindowState(WindowState.Assessments);
    }

    /// <summary>
    /// Shows the instructions panel in place of the current screen; nothing is pushed, so
    /// PopWindowState does not return here.
    /// </summary>
    public void InitiateInstructions(string title, List<InstructionsUIElement> instructionsElements)
    {

        instructionsPanelUI.ShowInstructions(title, instructionsElements);
        SetWindowState(WindowState.Instructions, ShowPanelMode.PopAndPush);
    }

    public void InitiateSurvey(string title, string question, string lowerChoice, string upperChoice)
    {
        surveyPanelUI.StartSurvey(title, question, lowerChoice, upperChoice);
        SetWindowState(WindowState.Survey, ShowPanelMode.PopAndPush);
    }

    public void InitiateVisualization(AssessmentInfo assessmentInfo, GlobalRuntimeContext scriptContext)
    {
        // Unlike the other Initiate methods, the panel is switched first and filled afterwards.
        SetWindowState(WindowState.Visualization, ShowPanelMode.PopAndPush);
        visualizationPanelUI.ShowVisualization(assessmentInfo, scriptContext);
    }

    public void InitiateMatrixReasoning(bool showTutorial, bool showScore, int formNumber)
    {
        // The tutorial, score and form options are only passed through to the engine before its
        // panel is shown.
        matrixReasoningEngine.PrepareMRAssessment(showTutorial, showScore, formNumber);
        SetWindowState(MenuManager.WindowState.MatrixReasoning, ShowPanelMode.PopAndPush);
    }

    public void InitiateDogsAndMonkeys(bool showScore)
    {
        dogsAndMonkeysEngine.PrepareAssessment(showScore);
        SetWindowState(MenuManager.WindowState.DogsAndMonkeys, ShowPanelMode.PopAndPush);
    }

    public void InitiateTask(AssessmentInfo assessment, GlobalRuntimeContext scriptContext)
    {
        // Each supported TaskType switches to its task panel and then starts the engine with the
        // assessment and script context. _4I2C and _3I2A show a 6-second skippable break naming
        // the assessment instead of running a task.
        switch (assessment.TaskType)
        {
            case TaskType._4I2C:
                // Arguments mean a 6-second break that does not end on its own and can be skipped.
                InitiateErrorBreak($"Four Interval Choice Tasks\n\nNot Yet Fully Implemented: {assessment.Name}", 6, false, true);
                break;
            case TaskType._3I2A:
                InitiateErrorBreak($"Three Interval Tasks\n\nNot Yet Fully Implemented: {assessment.Name}", 6, false, true);
                break;
            case TaskType._4I2A:
                SetWindowState(MenuManager.WindowState.QAAQTask, ShowPanelMode.PopAndPush);
                qaaqTaskEngine.BeginTask(assessment, scriptContext);
                break;
            case TaskType.CRMGrid:
                SetWindowState(MenuManager.WindowState.SRTask, ShowPanelMode.PopAndPush);
                spatialReleaseTaskEngine.BeginTask(assessment, scriptContext);
                break;   
            case TaskType.REABX:
                SetWindowState(WindowState.REABXTask, ShowPanelMode.PopAndPush);
                _REABXTaskEngine.BeginTask(assessment, scriptContext);
                break;
            case TaskType.DSI:
                SetWindowState(MenuManager.WindowState.DSITask, ShowPanelMode.PopAndPush);
                dichoticSentencesEngine.BeginTask(assessment, scriptContext);
                break;
            case TaskType.DigitSequence:
                SetWindowState(MenuManager.WindowState.DigitSequenceTask, ShowPanelMode.PopAndPush);
                digitSequenceEngine.BeginTask(assessment, scriptContext);
                break;
            case TaskType.DialTask:
                SetWindowState(MenuManager.WindowState.DialTask, ShowPanelMode.PopAndPush);
                dialTaskEngine.BeginTask(assessment, scriptContext);
                break;
            case TaskType.YesNo:
                SetWindowState(MenuManager.WindowState.YesNoTask, ShowPanelMode.PopAndPush);
                yesNoTaskEngine.BeginTask(assessment, scriptContext);
                break;
            default:
                // Unknown types are logged and routed to an error break, so the flow still moves
                // to a screen the user can leave.
                Debug.LogError($"Unexpected TaskType: {assessment.TaskType}");
                InitiateErrorBreak($"Unexpected TaskType ({assessment.TaskType}) for Task: {assessment.Name}", 6, false, true);
                break;
        }
    }


    /// <summary>
    /// At the end of a prof assessment session, shows the lockdown message on the instruction screen.
    /// </summary>
    public void InitiateLockdown(string message)
    {
        // The lockdown message reuses the instructions panel under the fixed title "Session
        // Completed".
        instructionsPanelUI.ShowLockdown("Session Completed", message);
        SetWindowState(MenuManager.WindowState.Instructions, ShowPanelMode.PopAndPush);
    }

    /// <param name="automaticallyEnd">If true, end after a specified time</param>
    public void InitiateBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip)
    {
        // The break is configured before its panel is shown; with automaticallyEnd false it does
        // not close when breakDuration runs out.
        breakPanelUI.StartBreak(breakText, breakDuration, automaticallyEnd, allowSkip);
        SetWindowState(MenuManager.WindowState.Break, ShowPanelMode.PopAndPush);
    }
    /// <summary>
    /// Same flow as InitiateBreak, but also writes the break text to the error log for diagnostics.
    /// </summary>
    public void InitiateErrorBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip)
    {
        breakPanelUI.StartBreak(breakText, breakDuration, automaticallyEnd, allowSkip);
        Debug.LogError($"Error break initiated with message: {breakText}");
        SetWindowState(MenuManager.WindowState.Break, ShowPanelMode.PopAndPush);
    }

    public void InitiateInput(
        string title,
        string explanation,
        List<InputStageElement> inputElements,
        GlobalRuntimeContext runtimeContext)
    {
        // The input panel gets the runtime context so entered values can be stored in it.
        inputPanelUI.StartInput(title, explanation, inputElements, runtimeContext);
        SetWindowState(MenuManager.WindowState.Input, ShowPanelMode.PopAndPush);
    }

    public void InitiateReport(
        string title,
        string explanation,
        List<ReportStageElement> reportElements,
        GlobalRuntimeContext scriptContext)
    {
        reportPanelUI.ShowReport(title, explanation, reportElements, scriptContext);
        SetWindowState(MenuManager.WindowState.Report, ShowPanelMode.PopAndPush);
    }

    /// <summary>
    /// Pops a panel off the stack, and transitions to that panel.
    /// </summary>
    public void PopWindowState()
    {
        // Popping an empty stack does nothing, so the current screen stays. PushAndPop is the
        // return-direction counterpart of the PushStack mode used when pushing.
        if (windowStack.Count > 0)
        {
            SetWindowState(windowStack.Pop(), ShowPanelMode.PushAndPop);
        }
    }

    /// <summary>
    /// Clear the window stack.
    /// </summary>
    public void ClearWindowStack()
    {
        // Only the return stack is emptied; the current screen stays, and PopWindowState is a
        // no-op until something is pushed again.
        windowStack.Clear();
    }

    /// <summary>
    /// Gets the mode panel reference attached to the specified window state.
    /// </summary>
    private ModePanel GetModePanel(WindowState state)
    {
        // One-to-one lookup from state to serialized panel; the default case returns null, which
        // SetWindowState passes on to the panel manager unchecked.
        switch (state)
        {
            case WindowState.Title:
                return titleScreenManager;
            case WindowState.Manage:
                return managePanelUI;
            case WindowState.ViewReports:
                return viewReportsPanelUI;
            case WindowState.Battery:
                return batteryCustomizationUI;
            case WindowState.Assessments:
                return assessmentSettingsUI;
            case WindowState.QAAQTask:
                return qaaqTaskEngine;
            case WindowState.QCCQTask:
                return qccqTaskEngine;
            case WindowState.SRTask:
                return spatialReleaseTaskEngine;
            case WindowState.DSITask:
                return dichoticSentencesEngine;
            case WindowState.DigitSequenceTask:
                return digitSequenceEngine;
            case WindowState.DialTask:
                return dialTaskEngine;
            case WindowState.YesNoTask:
                return yesNoTaskEngine;
            case WindowState.REABXTask:
                return _REABXTaskEngine;
            case WindowState.Settings:
                return settingsMenu;
            case WindowState.Break:
                return breakPanelUI;
            case WindowState.Input:
                return inputPanelUI;
            case WindowState.Survey:
                return surveyPanelUI;
            case WindowState.Instructions:
                return instructionsPanelUI;
            case WindowState.Report:
                return reportPanelUI;
            case WindowState.Visualization:
                return visualizationPanelUI;
            case WindowState.MatrixReasoning:
                return matrixReasoningEngine;
            case WindowState.DogsAndMonkeys:
                return dogsAndMonkeysEngine;
            default:
                Debug.LogError($"Unsupported WindowState: {state}");
                return null;
        }
    }
    

    /// <summary>
    /// Shows the number of files still to be uploaded.
    /// </summary>
    private void ReportRemainingFiles(int remainingFiles)
    {
        // For example, 3 remaining files shows "Remaining Files: 3".
        statusPanel.Status = $"Remaining Files: {remainingFiles}";
    }

    private void ReportUserName(string username)
    {
        // For example, a stage of "Uploading" and user "user01" gives the title "Uploading
        // user01".
        statusPanel.Title = uploadStage + " " + username;
    }

    /// <summary>
    /// Uploads the local logs to storage, then hides the status panel.
    /// </summary>
    private async void HandleUploads()
    {
        // Progress<T> captures the synchronization context active at construction, so when created
        // on Unity's main thread the callbacks run there and may safely update the status panel
        // during the async upload.
        IProgress<string> userNameProgress = new Progress<string>(ReportUserName);
        IProgress<int> remainingFilesProgress = new Progress<int>(ReportRemainingFiles);

        // Set before the await so every title reported during the migration carries this prefix.
        uploadStage = "Uploading";
        // Migration data is read with the keys "PushLogs", "Organization" and "Study". The user
        // name and remaining-file reporters get progress from the migration as it runs, and
        // awaiting it holds the next step back until the migration completes.
        await LogFilesTos3.MigrateFiles(PlayerData.GetMigrationData("PushLogs", "Organization", "Study"), userNameProgress, remainingFilesProgress, ApplicationData.Name);
        // Runs only after the migration task completes, so the status panel stays visible for the
        // whole upload.
        statusPanel.gameObject.SetActive(false);
    }
}
