using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BGC.Scripting;
using BGC.UI.Panels;
using Study;

/// <summary>
/// One line of a report: a label and the script context value it shows.
/// </summary>
public class ReportStageElement
{
    public string Label { get; }
    public string Key { get; }

    public ReportStageElement(string label, string key)
    {
        Label = label;
        Key = key;
    }
}

/// <summary>
/// Shows values of the script context (inputs, task outputs, script results) until the
/// participant continues.
/// </summary>
public class ReportPanelUI : ModePanel
{
    [SerializeField] private BatteryRunner batteryRunner = null;

    [Header("Report Elements")]
    [SerializeField] private Text titleText = null;
    [SerializeField] private Text explanationText = null;
    [SerializeField] private Text reportText = null;
    [SerializeField] private Button continueButton = null;

    private void Awake()
    {
        continueButton.onClick.AddListener(() => batteryRunner.StageFinished());
    }

    public void ShowReport(string title, string explanation, List<ReportStageElement> reportElements, GlobalRuntimeContext scriptContext)
    {
        titleText.text = title;
        explanationText.text = explanation;
        reportText.text = string.Join("\n", reportElements.Select(x =>
            $"{x.Label}: {(scriptContext.VariableExists(x.Key) ? scriptContext.GetExistingValue(x.Key) : "-")}"));
    }
}
