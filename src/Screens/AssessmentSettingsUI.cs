/*
 * Fills a panel with an assessment's name, description, task, algorithm and stimuli, and keeps the
 * assessment for the preview button. LoadLocalAssessmentInfo only forwards the stage's assessment
 * to LoadAssessmentInfo, which must run before Preview.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BGC.Scripting;
using BGC.UI.Panels;
using Stimuli;

/// <summary>
/// Shows an assessment: its name, description, task, algorithm and stimuli, with the way to its
/// preview and back.
/// </summary>
public class AssessmentSettingsUI : ModePanel
{
    [SerializeField] private MenuManager menuManager = null;

    [Header("Assessment Elements")]
    [SerializeField] private Text nameText = null;
    [SerializeField] private Text descriptionText = null;
    [SerializeField] private Text taskText = null;
    [SerializeField] private Text algorithmText = null;
    [SerializeField] private Text stimuliText = null;
    [SerializeField] private Button previewButton = null;
    [SerializeField] private Button backButton = null;

    private AssessmentInfo assessment;

    private void Awake()
    {
        previewButton.onClick.AddListener(Preview);
        // Back pops the last window state pushed onto menuManager.
        backButton.onClick.AddListener(() => menuManager.PopWindowState());
    }

    public void LoadAssessmentInfo(AssessmentInfo assessment)
    {
        this.assessment = assessment;
        nameText.text = assessment.Name;
        descriptionText.text = assessment.Description;
        taskText.text = $"Task: {assessment.TaskType}";
        object algorithm = assessment.TaskConfiguration.GetAlgorithm();
        // A StimulusPropertyGroup shows its selection title, any other algorithm shows its type
        // name, and a null algorithm leaves the text after "Algorithm: " empty.
        algorithmText.text = $"Algorithm: {(algorithm as StimulusPropertyGroup)?.GetSelectionTitle() ?? algorithm?.GetType().Name}";
        stimuliText.text = "Stimuli: " + string.Join(", ", assessment.StimulusCollection.Stimuli.Select(x => x.GetSelectionTitle()));
    }

    public void LoadLocalAssessmentInfo(LocalAssessmentStageInfo localAssessmentStageInfo)
    {
        LoadAssessmentInfo(localAssessmentStageInfo.Assessment);
    }

    private void Preview()
    {
        // The preview's close pops back to this screen.
        menuManager.PushCurrentWindowState();
        // assessment is the one last passed to LoadAssessmentInfo, so that call must come first.
        menuManager.InitiateVisualization(assessment, new GlobalRuntimeContext());
    }
}
