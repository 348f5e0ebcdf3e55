/*
 * Runs CRM grid trials: a one-entry set is played, then a grid of colour by number buttons is
 * enabled, and the spatial release renderer checks the pick. Awake builds the grid once from
 * SpatialReleaseLibrary's colours and number count. ContinueTask is overridden so that, without
 * auto advance, the next button gates each trial. Advance then resumes through the base
 * implementation.
 */
using System.Collections.Generic;
using LightJson;
using Stimuli;
using Stimuli.SpatialRelease;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spatial release task (CRM grid): the target talker says a colour and a number among maskers,
/// and the participant picks that colour and number in a grid of colours by numbers.
/// </summary>
public class SpatialReleaseEngine : TaskEngine
{
    /// <summary>
    /// Button colours in the order of SpatialReleaseLibrary.Colors.
    /// </summary>
    private static readonly Color[] colors = { Color.blue, Color.red, Color.white, Color.green };

    [Header("Response")]
    [SerializeField] private GameObject responseGrid = null;
    [SerializeField] private Text promptText = null;
    [SerializeField] private Button nextButton = null;

    private readonly List<Button> gridButtons = new List<Button>();

    private ICRMGridTask Parameters => (ICRMGridTask)assessment.TaskConfiguration;

    protected override double InterTrialInterval => Parameters.InterTrialInterval;

    private void Awake()
    {
        // colors must hold at least as many entries as SpatialReleaseLibrary.Colors, or this loop
        // indexes past its end.
        for (int colorIndex = 0; colorIndex < SpatialReleaseLibrary.Colors.Length; colorIndex++)
        {
            // Buttons are added colour by colour with numbers starting at 1, so a button's list
            // index is colorIndex × NumberCount + number − 1.
            for (int number = 1; number <= SpatialReleaseLibrary.NumberCount; number++)
            {
                // These copies are needed for the closure because the for variables are shared
                // between iterations.
                int c = colorIndex, n = number;
                Button button = AddButton(responseGrid, $"{SpatialReleaseLibrary.Colors[c]}{n}", () => Respond(c, n));
                SetColor(button, colors[c]);
                gridButtons.Add(button);
            }
        }

        nextButton.onClick.AddListener(Advance);
    }

    protected override void BuildTrial()
    {
        SetGrid(false);
        nextButton.gameObject.SetActive(false);
        promptText.text = "Listen";
        stimCollection.BuildSet(new[] { true });
    }

    protected override void PresentTrial() => PlaySingleSound(Parameters.Interruptible);

    protected override void ShowResponse()
    {
        promptText.text = "Pick the colour and number the target talker said";
        SetGrid(true);
    }

    private void Respond(int colorIndex, int number)
    {
        SetGrid(false);
        SpatialReleaseRenderer renderer = stimCollection.GetSRRenderer();
        SubmitResult(renderer.VerifyTarget(colorIndex, number), new JsonObject
        {
            ["Target"] = $"{SpatialReleaseLibrary.Colors[renderer.TargetColor]}{renderer.TargetNumber}",
            ["Response"] = $"{SpatialReleaseLibrary.Colors[colorIndex]}{number}"
        });
    }

    /// <summary>
    /// Without auto advance, the next trial waits for the participant.
    /// </summary>
    protected override void ContinueTask()
    {
        // When the algorithm is done, base.ContinueTask runs at once and no next button is shown.
        if (!Parameters.AutoAdvance && !algorithm.IsDone())
        {
            nextButton.gameObject.SetActive(true);
            return;
        }

        base.ContinueTask();
    }

    private void Advance()
    {
        nextButton.gameObject.SetActive(false);
        // Calls the base implementation directly, so the override's check cannot show the button
        // again.
        base.ContinueTask();
    }

    private void SetGrid(bool interactable)
    {
        foreach (Button button in gridButtons)
        {
            button.interactable = interactable;
        }
    }
}
