using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using BGC.UI.Panels;
using Study;

/// <summary>
/// One paragraph of instructions.
/// </summary>
public class InstructionsUIElement
{
    public string Text { get; }

    public InstructionsUIElement(string text)
    {
        Text = text;
    }
}

/// <summary>
/// Shows a title and instructions until the participant continues. The same screen shows the
/// lockdown message at the end of a session, with no way on.
/// </summary>
public class InstructionsPanelUI : ModePanel
{
    [SerializeField] private BatteryRunner batteryRunner = null;

    [Header("Instructions Elements")]
    [SerializeField] private Text titleText = null;
    [SerializeField] private Text instructionsText = null;
    [SerializeField] private Button continueButton = null;

    private void Awake()
    {
        continueButton.onClick.AddListener(() => batteryRunner.StageFinished());
    }

    public void ShowInstructions(string title, List<InstructionsUIElement> instructionsElements)
    {
        titleText.text = title;
        instructionsText.text = string.Join("\n\n", instructionsElements.Select(x => x.Text));
        continueButton.gameObject.SetActive(true);
    }

    public void ShowLockdown(string title, string message)
    {
        titleText.text = title;
        instructionsText.text = message;
        continueButton.gameObject.SetActive(false);
    }
}
