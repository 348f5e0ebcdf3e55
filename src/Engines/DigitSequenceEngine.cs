/*
 * Runs digit sequence trials on the TaskEngine cycle. The input field and submit button stay
 * hidden while one sound plays and are shown in ShowResponse. Submit turns the typed text into
 * digits, checks them with the digit sequence renderer, and logs the target and the response as
 * digit strings.
 */
using System.Linq;
using LightJson;
using Stimuli;
using Stimuli.DigitSequence;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Digit sequence task: a sequence of spoken digits is played, and the participant enters the
/// digits heard in order.
/// </summary>
public class DigitSequenceEngine : TaskEngine
{
    [Header("Response")]
    [SerializeField] private InputField digitInput = null;
    [SerializeField] private Button submitButton = null;
    [SerializeField] private Text promptText = null;

    private IDigitSequenceTask Parameters => (IDigitSequenceTask)assessment.TaskConfiguration;

    protected override double InterTrialInterval => Parameters.InterTrialInterval;

    protected override bool DisplayFeedback => Parameters.DisplayFeedback;

    private void Awake()
    {
        submitButton.onClick.AddListener(Submit);
    }

    protected override void BuildTrial()
    {
        SetResponseActive(false);
        digitInput.text = "";
        promptText.text = "Listen";
        stimCollection.BuildSet(new[] { true });
    }

    protected override void PresentTrial() => PlaySingleSound(Parameters.Interruptible);

    protected override void ShowResponse()
    {
        promptText.text = "Enter the digits you heard";
        SetResponseActive(true);
    }

    private void SetResponseActive(bool active)
    {
        digitInput.gameObject.SetActive(active);
        submitButton.gameObject.SetActive(active);
        submitButton.interactable = active;
    }

    private void Submit()
    {
        // Non-digit characters are dropped, so "4 7-2" becomes [4, 7, 2]; each digit's value is
        // its distance from '0'.
        int[] response = digitInput.text.Where(char.IsDigit).Select(c => c - '0').ToArray();
        if (response.Length == 0)
        {
            // An empty entry is refused; the participant keeps answering.
            promptText.text = "Please enter the digits you heard";
            return;
        }

        // The response is hidden before submitting so the same answer cannot be sent twice.
        SetResponseActive(false);
        DigitSequenceRenderer renderer = stimCollection.GetDigitSequenceRenderer();
        // string.Concat joins the digits without separators, so [4, 7, 2] is logged as "472".
        SubmitResult(renderer.VerifyTarget(response), new JsonObject
        {
            ["Target"] = string.Concat(renderer.GetSequence()),
            ["Response"] = string.Concat(response)
        });
    }
}
