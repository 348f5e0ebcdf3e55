/*
 * Runs four-interval trials in which only the second or third interval can hold the target.
 * BuildTrial draws the target interval and builds a four-entry set flagged at that interval.
 * PresentTrial walks PlayInterval through intervals 0 to 3, cueing each button in turn, and opens
 * the response after the last. Respond disables both choice buttons, marks the pressed one and
 * submits. ShowFeedback and ClearFeedback then recolour that button through the shared
 * responseInterval.
 */
using System;
using System.Linq;
using BGC.Audio;
using LightJson;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;
using IntervalButtonState = Theme.IntervalTasks.IntervalButtonState;

/// <summary>
/// Four-interval, two-alternative task (4I2A): four sounds are played in turn, the target in the
/// second or the third, and the participant picks the interval that held it.
/// </summary>
public class QAAQTaskEngine : TaskEngine
{
    [Header("Intervals")]
    [SerializeField] private Button interval1Button = null;
    [SerializeField] private Button interval2Button = null;
    [SerializeField] private Button interval3Button = null;
    [SerializeField] private Button interval4Button = null;

    private Button[] intervalButtons;
    /// <summary>
    /// A 0-based index into intervalButtons that is only ever 1 or 2; it is logged 1-based as 2 or
    /// 3.
    /// </summary>
    private int targetInterval;
    /// <summary>
    /// Kept from Respond for ShowFeedback and ClearFeedback, which run after the answer.
    /// </summary>
    private int responseInterval;

    private IIntervalTaskParameters Parameters => (IIntervalTaskParameters)assessment.TaskConfiguration;

    protected override double InterTrialInterval => Parameters.InterTrialInterval;

    protected override double FeedbackDuration => Parameters.FeedbackDuration;

    private void Awake()
    {
        intervalButtons = new[] { interval1Button, interval2Button, interval3Button, interval4Button };
        // Only the second and the third interval can hold the target.
        interval2Button.onClick.AddListener(() => Respond(1));
        interval3Button.onClick.AddListener(() => Respond(2));
    }

    protected override void BuildTrial()
    {
        // random.Next(2) is 0 or 1, so the target is interval index 1 or 2.
        targetInterval = 1 + random.Next(2);
        foreach (Button button in intervalButtons)
        {
            SetState(button, IntervalButtonState.Disabled);
        }

        // One flag per interval 0 to 3, true only at the target; for target 2 the flags are false,
        // false, true, false.
        stimCollection.BuildSet(Enumerable.Range(0, 4).Select(i => i == targetInterval));
    }

    protected override void PresentTrial() => PlayInterval(0);

    /// <summary>
    /// Cues the interval's button while its sound plays, for at least the minimum stimulus
    /// interval, then waits the interstimulus interval before the next.
    /// </summary>
    private void PlayInterval(int interval)
    {
        SetState(intervalButtons[interval], IntervalButtonState.Cued);
        // The completion callback does nothing, because timing comes from clip.Duration() and the
        // After chain below.
        IBGCStream clip = PlayClip(interval, () => { });
        // Each interval lasts the longer of the clip and MinimumStimulusInterval, so a 0.3 clip
        // with a 0.4 minimum holds the cue for 0.4.
        After(Math.Max(clip.Duration(), Parameters.MinimumStimulusInterval), () =>
        {
            SetState(intervalButtons[interval], IntervalButtonState.NonCued);
            // InterStimulusInterval is waited only between intervals; after the fourth interval
            // the response opens directly.
            if (interval < 3)
            {
                After(Parameters.InterStimulusInterval, () => PlayInterval(interval + 1));
            }
            else
            {
                OpenResponse();
            }
        });
    }

    protected override void ShowResponse()
    {
        SetState(interval2Button, IntervalButtonState.Clickable);
        SetState(interval3Button, IntervalButtonState.Clickable);
    }

    private void Respond(int interval)
    {
        responseInterval = interval;
        SetState(interval2Button, IntervalButtonState.Disabled);
        SetState(interval3Button, IntervalButtonState.Disabled);
        // Applied after both choice buttons are disabled so that the pressed one keeps the Pressed
        // colour.
        SetState(intervalButtons[interval], IntervalButtonState.Pressed);

        SubmitResult(interval == targetInterval, new JsonObject
        {
            ["TargetInterval"] = targetInterval + 1,
            ["ResponseInterval"] = interval + 1
        });
    }

    protected override void ShowFeedback(bool correct)
    {
        SetState(intervalButtons[responseInterval],
            correct ? IntervalButtonState.FlashingCorrect : IntervalButtonState.FlashingIncorrect);
    }

    protected override void ClearFeedback()
    {
        SetState(intervalButtons[responseInterval], IntervalButtonState.Disabled);
    }

    private static void SetState(Button button, IntervalButtonState state)
    {
        button.interactable = state == IntervalButtonState.Clickable;
        SetColor(button, Theme.IntervalTasks.GetStateColor(state));
    }
}
