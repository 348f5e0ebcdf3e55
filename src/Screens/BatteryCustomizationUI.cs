/*
 * Lists the stages of a named battery as buttons built at run time, and sends each click to the
 * menu manager according to the stage's type. FillSelectedBattery and Back share the openBatteries
 * stack. Each fill pushes a name and rebuilds the panel. Each back pops one name, redraws the
 * parent if one remains, and pops a window state. So every fill needs a matching back, or the
 * stack and the window states drift apart.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BGC.UI.Panels;
using Serialization;

/// <summary>
/// Shows a battery's stages, one button each: an assessment opens in the assessment screen, a
/// sub-battery in this one; back returns.
/// </summary>
public class BatteryCustomizationUI : ModePanel
{
    /// <summary>
    /// Receives the window pushes for clicked stages and the pop on back.
    /// </summary>
    [SerializeField] private MenuManager menuManager = null;

    [Header("Battery Elements")]
    [SerializeField] private Text batteryNameText = null;
    [SerializeField] private GameObject stagePanel = null;
    [SerializeField] private Button backButton = null;

    /// <summary>The battery shown, on top of those it was opened from.</summary>
    private readonly Stack<string> openBatteries = new Stack<string>();

    private void Awake()
    {
        backButton.onClick.AddListener(Back);
    }

    public void FillSelectedBattery(string batteryName)
    {
        openBatteries.Push(batteryName);
        ShowBattery(batteryName);
    }

    private void Back()
    {
        // Stack.Pop throws on an empty stack, so back needs an earlier FillSelectedBattery.
        openBatteries.Pop();
        if (openBatteries.Count > 0)
        {
            // Back from a sub-battery returns to this screen, showing its parent again.
            ShowBattery(openBatteries.Peek());
        }
        // This runs whether or not a parent is left, so each back removes exactly one window
        // state.
        menuManager.PopWindowState();
    }

    private void ShowBattery(string batteryName)
    {
        batteryNameText.text = batteryName;
        // The children are copied to a list before any is destroyed, so the loop never walks the
        // transform while it changes.
        foreach (Transform child in stagePanel.transform.Cast<Transform>().ToList())
        {
            Destroy(child.gameObject);
        }

        int number = 0;
        foreach (BatteryStage stage in BatterySerialization.GetBattery(batteryName).Stages)
        {
            // The pre-increment numbers the first stage 1, in both the object name and the label.
            var buttonObject = new GameObject($"stage{++number}");
            buttonObject.transform.SetParent(stagePanel.transform, false);
            Button button = buttonObject.AddComponent<Button>();
            var label = new GameObject("Text");
            label.transform.SetParent(buttonObject.transform, false);
            label.AddComponent<Text>().text = $"{number}. {stage.Description}";

            switch (stage)
            {
                case SharedAssessmentStageInfo shared:
                    // The assessment is looked up by name when the button is clicked, not when the
                    // button is built.
                    button.onClick.AddListener(() => menuManager.PushSharedAssessmentToEditor(
                        AssessmentSerialization.GetAssessment(shared.AssessmentName)));
                    break;
                case LocalAssessmentStageInfo local:
                    button.onClick.AddListener(() => menuManager.PushLocalAssessmentToEditor(local));
                    break;
                case SubBatteryStageInfo subBattery:
                    button.onClick.AddListener(() => menuManager.PushBatteryToEditor(subBattery.BatteryName));
                    break;
                // A stage type not matched above still gets a numbered button, but a disabled one.
                default:
                    button.interactable = false;
                    break;
            }
        }
    }
}
