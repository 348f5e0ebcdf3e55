using LightJson;
using Stimuli;
using Stimuli.Algorithms;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Dial task: the sound repeats while the participant turns the dial up or down, each step
/// changing the controlled parameters, and submits the setting that answers the question.
/// </summary>
public class DialTaskEngine : TaskEngine
{
    [Header("Dial")]
    [SerializeField] private Text dialTitle = null;
    [SerializeField] private Button increaseButton = null;
    [SerializeField] private Text increaseLabel = null;
    [SerializeField] private Button decreaseButton = null;
    [SerializeField] private Text decreaseLabel = null;
    [SerializeField] private Button submitButton = null;

    private int step;
    private bool responseOpen;

    private IDialTaskParameters Parameters => (IDialTaskParameters)assessment.TaskConfiguration;

    protected override double InterTrialInterval => Parameters.InterTrialDuration;

    private void Awake()
    {
        increaseButton.onClick.AddListener(() => Turn(1));
        decreaseButton.onClick.AddListener(() => Turn(-1));
        submitButton.onClick.AddListener(Submit);
    }

    protected override void InitializeAlgorithm()
    {
        ((IResponseCollectionAlgorithm)algorithm).Initialize();
    }

    protected override void PrepareTask()
    {
        dialTitle.text = Parameters.TitleText;
        increaseLabel.text = Parameters.IncreaseText;
        decreaseLabel.text = Parameters.DecreaseText;
    }

    protected override void BuildTrial()
    {
        responseOpen = false;
        SetControls(false);
        step = Parameters.InitialStepValue;
        Parameters.SetStepValue(step);
        stimCollection.BuildSet(new[] { true });
    }

    /// <summary>
    /// Plays the sound again and again, the interstimulus duration apart, while the dial is
    /// turned; the controls open with the first playback.
    /// </summary>
    protected override void PresentTrial()
    {
        if (!responseOpen)
        {
            responseOpen = true;
            OpenResponse();
        }

        PlayClip(0, () => After(Parameters.InterStimulusDuration, PresentTrial));
    }

    protected override void ShowResponse()
    {
        SetControls(true);
    }

    private void Turn(int direction)
    {
        // A refused step leaves the parameters where they were.
        if (step + direction < 0 || Parameters.SetStepValue(step + direction) == StepStatus.OutOfBounds)
        {
            UpdateBounds(direction, false);
            return;
        }

        step += direction;
        UpdateBounds(direction, true);
        UpdateParameterText();
        RebuildSound();
    }

    /// <summary>
    /// Unless the bounds are masked, the button that ran into a bound is disabled until the dial
    /// turns back.
    /// </summary>
    private void UpdateBounds(int direction, bool moved)
    {
        if (Parameters.MaskBounds)
        {
            return;
        }

        if (!moved)
        {
            (direction > 0 ? increaseButton : decreaseButton).interactable = false;
        }
        else
        {
            (direction > 0 ? decreaseButton : increaseButton).interactable = true;
        }
    }

    private void Submit()
    {
        SetControls(false);
        LogTrial(new JsonObject { ["Step"] = step });
        ((IResponseCollectionAlgorithm)algorithm).SubmitTrialResult(step);
        FinishTrial(null);
    }

    private void SetControls(bool active)
    {
        increaseButton.interactable = active;
        decreaseButton.interactable = active;
        submitButton.interactable = active;
    }
}
