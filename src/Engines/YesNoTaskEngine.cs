/*
 * Runs one-sound detection trials. BuildTrial draws targetPresent with probability 0.5 and builds
 * a one-entry set flagged by it. PresentTrial plays the clip and then opens the response, and
 * Respond scores the answer against targetPresent. Both buttons stay disabled from the build until
 * ShowResponse.
 */
using LightJson;
using Stimuli.YesNo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Yes/No task: one sound per trial, the target present or absent, and the participant answers
/// whether the target was there.
/// </summary>
public class YesNoTaskEngine : TaskEngine
{
    [Header("Response")]
    [SerializeField] private Text promptText = null;
    [SerializeField] private Button yesButton = null;
    [SerializeField] private Button noButton = null;

    private bool targetPresent;

    private IYesNoTask Parameters => (IYesNoTask)assessment.TaskConfiguration;

    protected override double InterTrialInterval => Parameters.InterTrialInterval;

    protected override double FeedbackDuration => Parameters.FeedbackDuration;

    private void Awake()
    {
        yesButton.onClick.AddListener(() => Respond(true));
        noButton.onClick.AddListener(() => Respond(false));
    }

    protected override void BuildTrial()
    {
        SetButtons(false);
        promptText.text = "Listen";
        targetPresent = random.NextDouble() < 0.5;
        stimCollection.BuildSet(new[] { targetPresent });
    }

    protected override void PresentTrial() => PlayClip(0, OpenResponse);

    protected override void ShowResponse()
    {
        promptText.text = "Did you hear the target?";
        SetButtons(true);
    }

    private void Respond(bool yes)
    {
        // The buttons are disabled before submitting so a second press cannot answer the same
        // trial again.
        SetButtons(false);
        SubmitResult(yes == targetPresent, new JsonObject
        {
            ["TargetPresent"] = targetPresent,
            ["Response"] = yes ? "Yes" : "No"
        });
    }

    private void SetButtons(bool interactable)
    {
        yesButton.interactable = interactable;
        noButton.interactable = interactable;
    }
}
