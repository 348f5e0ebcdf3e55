/*
 * Builds an input stage and turns its answers into script variables. StartInput replaces whatever
 * was under the input panel with one label and one InputField per element, in list order, and
 * keeps each element paired with its field. Submit checks every pair before writing anything, then
 * declares each value in the runtime context given to StartInput, logs one "Input" entry, and
 * tells the battery the stage is finished. StartInput must run before Submit, since it sets that
 * context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LightJson;
using UnityEngine;
using UnityEngine.UI;
using BGC.IO;
using BGC.Scripting;
using BGC.UI.Dialogs;
using BGC.UI.Panels;
using Study;

/// <summary>
/// One value an input stage asks for, stored in the script context under its key.
/// </summary>
public class InputStageElement
{
    public string Key { get; }
    public string Label { get; }
    /// <summary>Stored as a number (double) rather than as text.</summary>
    public bool Numeric { get; }
    /// <summary>The stage cannot be submitted while it is empty.</summary>
    public bool Required { get; }

    public InputStageElement(string key, string label, bool numeric, bool required)
    {
        Key = key;
        Label = label;
        Numeric = numeric;
        Required = required;
    }
}

/// <summary>
/// Asks for the stage's values, one field each, and on submit writes them to the script context
/// and the participant's log.
/// A required field left empty, or text in a numeric field, is refused with a message.
/// </summary>
public class InputPanelUI : ModePanel
{
    [SerializeField] private BatteryRunner batteryRunner = null;

    [Header("Input Elements")]
    [SerializeField] private Text titleText = null;
    [SerializeField] private Text explanationText = null;
    [SerializeField] private GameObject inputPanel = null;
    [SerializeField] private Button submitButton = null;

    /// <summary>
    /// Both passes of Submit walk this list in element order, so the first bad field in that order
    /// is the one reported.
    /// </summary>
    private readonly List<(InputStageElement element, InputField field)> fields = new List<(InputStageElement, InputField)>();
    private GlobalRuntimeContext runtimeContext;

    private void Awake()
    {
        submitButton.onClick.AddListener(Submit);
    }

    public void StartInput(string title, string explanation, List<InputStageElement> inputElements, GlobalRuntimeContext runtimeContext)
    {
        this.runtimeContext = runtimeContext;
        titleText.text = title;
        explanationText.text = explanation;

        // The children are copied to a list before being destroyed, and the pairs are cleared, so
        // a second StartInput shows only the new elements.
        foreach (Transform child in inputPanel.transform.Cast<Transform>().ToList())
        {
            Destroy(child.gameObject);
        }
        fields.Clear();

        foreach (InputStageElement element in inputElements)
        {
            var label = new GameObject(element.Key + "Label");
            label.transform.SetParent(inputPanel.transform, false);
            // A required element's label gains an asterisk, e.g. "Age" becomes "Age *".
            label.AddComponent<Text>().text = element.Required ? element.Label + " *" : element.Label;

            var field = new GameObject(element.Key);
            field.transform.SetParent(inputPanel.transform, false);
            fields.Add((element, field.AddComponent<InputField>()));
        }
    }

    private void Submit()
    {
        // The check pass returns at the first refusal, so nothing reaches the context or the log
        // until every field passes.
        foreach ((InputStageElement element, InputField field) in fields)
        {
            string text = field.text?.Trim() ?? "";
            if (element.Required && text.Length == 0)
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Missing Input", $"Please fill in \"{element.Label}\".");
                return;
            }

            // Parsing uses the invariant culture, so "3.5" passes and "3,5" is refused; an empty
            // optional numeric field passes.
            if (element.Numeric && text.Length > 0 && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            {
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.OK, "Invalid Input", $"\"{element.Label}\" must be a number.");
                return;
            }
        }

        var entry = new JsonObject { ["Title"] = titleText.text, ["Time"] = DateTime.Now.ToString("o") };
        foreach ((InputStageElement element, InputField field) in fields)
        {
            string text = field.text?.Trim() ?? "";
            if (element.Numeric)
            {
                // An empty optional numeric field is stored and logged as 0.0, not left
                // undeclared.
                double value = text.Length == 0 ? 0.0 : double.Parse(text, CultureInfo.InvariantCulture);
                runtimeContext.DeclareVariable(element.Key, value);
                entry[element.Key] = value;
            }
            else
            {
                // Text is stored trimmed and may be empty when the field is optional.
                runtimeContext.DeclareVariable(element.Key, text);
                entry[element.Key] = text;
            }
        }

        LogManager.WriteEntry("Input", entry);

        batteryRunner.StageFinished();
    }
}
