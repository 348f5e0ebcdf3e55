/*
 * Builds the scale's numbered buttons once and shows the texts given to StartSurvey. A click logs
 * the answer and ends the battery stage. The log reads the title and question back from the Text
 * fields, so StartSurvey must run before any answer.
 */
using System;
using LightJson;
using UnityEngine;
using UnityEngine.UI;
using BGC.IO;
using BGC.UI.Panels;
using Study;

/// <summary>
/// Asks one question on a scale between two labelled ends; the answer is logged and the battery
/// goes on.
/// </summary>
public class SurveyPanelUI : ModePanel
{
    /// <summary>
    /// Also written into each log entry, so a response can be read against the length of the scale.
    /// </summary>
    private const int ChoiceCount = 5;

    [SerializeField] private BatteryRunner batteryRunner = null;

    [Header("Survey Elements")]
    [SerializeField] private Text titleText = null;
    [SerializeField] private Text questionText = null;
    [SerializeField] private Text lowerChoiceText = null;
    [SerializeField] private Text upperChoiceText = null;
    [SerializeField] private GameObject choicePanel = null;

    private void Awake()
    {
        // The scale's points, from the lower end (1) to the upper end.
        for (int i = 1; i <= ChoiceCount; i++)
        {
            // A fresh copy on each pass; otherwise every lambda would capture the one loop
            // variable, and every button would answer 6.
            int choice = i;
            var buttonObject = new GameObject($"choice{choice}");
            buttonObject.transform.SetParent(choicePanel.transform, false);
            buttonObject.AddComponent<Button>().onClick.AddListener(() => Answer(choice));
            var label = new GameObject("Text");
            label.transform.SetParent(buttonObject.transform, false);
            label.AddComponent<Text>().text = choice.ToString();
        }
    }

    public void StartSurvey(string title, string question, string lowerChoice, string upperChoice)
    {
        titleText.text = title;
        questionText.text = question;
        lowerChoiceText.text = lowerChoice;
        upperChoiceText.text = upperChoice;
    }

    private void Answer(int choice)
    {
        // The "o" format is the round-trip ISO 8601 form and includes the local time offset.
        LogManager.WriteEntry("Survey", new JsonObject
        {
            ["Title"] = titleText.text,
            ["Question"] = questionText.text,
            ["Response"] = choice,
            ["ChoiceCount"] = ChoiceCount,
            ["Time"] = DateTime.Now.ToString("o")
        });
        // Called only after the entry has been written.
        batteryRunner.StageFinished();
    }
}
