/*
 * Runs dichotic sentence trials on the TaskEngine trial cycle. BuildTrial resets the selection and
 * builds a one-entry stimulus set, PresentTrial plays clip 0 and then opens the response, and
 * ShowResponse enables the six sentence buttons. Select toggles picks in the shared selected list
 * and submits as soon as two are held, checking them against the DSI renderer's targets.
 * ShowFeedback then colours the picks and the targets.
 */
using System.Collections.Generic;
using System.Linq;
using LightJson;
using Stimuli;
using Stimuli.DichoticSentences;
using UnityEngine;
using UnityEngine.UI;
using IntervalButtonState = Theme.IntervalTasks.IntervalButtonState;

/// <summary>
/// Dichotic sentence identification (DSI): two of the six sentences are played at once, one to
/// each ear, and the participant picks the two sentences heard.
/// </summary>
public class DichoticSentencesTaskEngine : TaskEngine
{
    /// <summary>
    /// Awake builds the button grid once with this many buttons, indexed 0 to 5 to match the
    /// renderer's target indices.
    /// </summary>
    private const int SentenceCount = 6;

    [Header("Response")]
    [SerializeField] private GameObject sentenceGrid = null;
    [SerializeField] private Text promptText = null;

    private readonly List<Button> sentenceButtons = new List<Button>();
    private readonly List<int> selected = new List<int>();

    private ISentenceTaskParameters Parameters => (ISentenceTaskParameters)assessment.TaskConfiguration;

    protected override double InterTrialInterval => Parameters.InterTrialInterval;

    protected override double FeedbackDuration => Parameters.FeedbackDuration;

    private void Awake()
    {
        for (int i = 0; i < SentenceCount; i++)
        {
            // A copy of the loop variable for the closure; without it every button would select
            // index 6.
            int sentence = i;
            sentenceButtons.Add(AddButton(sentenceGrid, $"Sentence{i + 1}", () => Select(sentence)));
        }
    }

    protected override void BuildTrial()
    {
        selected.Clear();
        SetButtons(IntervalButtonState.Disabled);
        // Masked sentences are hidden while the sentences play.
        sentenceGrid.SetActive(!Parameters.MaskSentences);
        promptText.text = "Listen";
        stimCollection.BuildSet(new[] { true });
    }

    protected override void PresentTrial() => PlayClip(0, OpenResponse);

    protected override void ShowResponse()
    {
        // Shows the grid again after BuildTrial hid it, which happens when MaskSentences is on.
        sentenceGrid.SetActive(true);
        promptText.text = "Pick the two sentences you heard";
        SetButtons(IntervalButtonState.Clickable);
    }

    private void Select(int sentence)
    {
        if (selected.Contains(sentence))
        {
            selected.Remove(sentence);
            SetState(sentenceButtons[sentence], IntervalButtonState.Clickable);
            return;
        }

        // This branch handles a sentence that was not yet picked. The Pressed state turns
        // interactable off, so the line after it turns interactable back on.
        selected.Add(sentence);
        SetState(sentenceButtons[sentence], IntervalButtonState.Pressed);
        // Pressed buttons stay clickable so a pick can be taken back.
        sentenceButtons[sentence].interactable = true;

        if (selected.Count == 2)
        {
            // All six buttons are disabled, the picked ones included, so a third press cannot
            // change a submitted answer.
            SetButtons(IntervalButtonState.Disabled);
            DichoticSentencesRenderer renderer = stimCollection.GetDSIRenderer();
            // The indices are 0-based and are logged plus one, so targets 0 and 3 appear as "1,4".
            SubmitResult(renderer.VerifyTargets(selected), new JsonObject
            {
                ["Targets"] = string.Join(",", renderer.GetTargets().Select(x => x + 1)),
                ["Responses"] = string.Join(",", selected.Select(x => x + 1))
            });
        }
    }

    protected override void ShowFeedback(bool correct)
    {
        // Picks are coloured incorrect first and the targets correct afterwards. As a result a
        // right pick ends in the correct colour, a wrong pick stays incorrect, and a missed target
        // still shows as correct.
        foreach (int sentence in selected)
        {
            SetColor(sentenceButtons[sentence], Theme.IntervalTasks.IncorrectFeedbackColor);
        }

        foreach (int target in stimCollection.GetDSIRenderer().GetTargets())
        {
            SetColor(sentenceButtons[target], Theme.IntervalTasks.CorrectFeedbackColor);
        }
    }

    private void SetButtons(IntervalButtonState state)
    {
        foreach (Button button in sentenceButtons)
        {
            SetState(button, state);
        }
    }

    private static void SetState(Button button, IntervalButtonState state)
    {
        button.interactable = state == IntervalButtonState.Clickable;
        SetColor(button, Theme.IntervalTasks.GetStateColor(state));
    }
}
