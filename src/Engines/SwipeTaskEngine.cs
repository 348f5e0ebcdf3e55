/*
 * Runs two-sound swipe trials: a reference clip, a gap, then a second clip that is either the
 * target or a standard. BuildTrial reads the target direction, draws isTarget and builds the
 * two-entry set. PresentTrial chains the two clips through their completion callbacks and After,
 * then opens the response. Swipe scores the direction against isTarget and targetDirection. The
 * card's colour marks the phase of the trial and, at feedback, whether the second sound was the
 * target.
 */
using LightJson;
using Stimuli;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Swipe task (REABX): a reference sound, then a sound that is the target or a standard; the
/// participant swipes toward the target direction for a target and the opposite way for a
/// standard.
/// </summary>
public class SwipeTaskEngine : TaskEngine
{
    [Header("Swipe")]
    [SerializeField] private Text promptText = null;
    [SerializeField] private Image card = null;
    [SerializeField] private Button swipeLeftButton = null;
    [SerializeField] private Button swipeRightButton = null;
    [SerializeField] private Button swipeUpButton = null;
    [SerializeField] private Button swipeDownButton = null;

    /// <summary>
    /// Drawn each trial with probability 0.5; it sets the second clip's flag and decides which
    /// direction is correct.
    /// </summary>
    private bool isTarget;
    private SwipeTargetDirection targetDirection;

    private REABXTask Parameters => (REABXTask)assessment.TaskConfiguration;

    protected override double InterTrialInterval => Parameters.IntertrialInterval.GetDuration();

    /// <summary>
    /// Scaled by 0.001, so a FeedbackDuration of 500 gives 0.5.
    /// </summary>
    protected override double FeedbackDuration => 0.001 * Parameters.FeedbackDuration;

    private void Awake()
    {
        swipeLeftButton.onClick.AddListener(() => Swipe(SwipeTargetDirection.Left));
        swipeRightButton.onClick.AddListener(() => Swipe(SwipeTargetDirection.Right));
        swipeUpButton.onClick.AddListener(() => Swipe(SwipeTargetDirection.Up));
        swipeDownButton.onClick.AddListener(() => Swipe(SwipeTargetDirection.Down));
    }

    protected override void BuildTrial()
    {
        // Read before SetSwipes below, because SetSwipes needs it to choose which buttons to show.
        targetDirection = Parameters.TargetDirection.GetTargetSwipeDirection();
        isTarget = random.NextDouble() < 0.5;
        SetSwipes(false);
        promptText.text = "Listen";
        card.color = Theme.SwipeTasks.Shading;
        // The first flag is false for the reference, and the second is isTarget for the compared
        // sound.
        stimCollection.BuildSet(new[] { false, isTarget });
    }

    protected override void PresentTrial()
    {
        card.color = Theme.SwipeTasks.StandardColor;
        PlayClip(0, () =>
        {
            card.color = Theme.SwipeTasks.Shading;
            // InterStimulusInterval is scaled the same way, so 250 gives a 0.25 gap between the
            // two clips.
            After(0.001 * Parameters.InterStimulusInterval, () =>
            {
                card.color = Theme.SwipeTasks.StandardColor;
                PlayClip(1, OpenResponse);
            });
        });
    }

    protected override void ShowResponse()
    {
        promptText.text = $"Swipe {targetDirection} if the second sound differed, {Opposite(targetDirection)} if not";
        SetSwipes(true);
    }

    private void Swipe(SwipeTargetDirection direction)
    {
        SetSwipes(false);
        // With an Up target direction, a target trial is correct on Up and a standard trial on
        // Down; Left and Right are hidden and cannot be pressed.
        SubmitResult(direction == (isTarget ? targetDirection : Opposite(targetDirection)), new JsonObject
        {
            ["TargetDirection"] = targetDirection.ToString(),
            ["IsTarget"] = isTarget,
            ["Swipe"] = direction.ToString()
        });
    }

    protected override void ShowFeedback(bool correct)
    {
        // The colour depends only on isTarget, so it shows what the second sound was rather than
        // whether the swipe was right.
        card.color = isTarget ? Theme.SwipeTasks.TargetColor : Theme.SwipeTasks.NonTargetColor;
    }

    protected override void ClearFeedback()
    {
        card.color = Theme.SwipeTasks.Shading;
    }

    /// <summary>
    /// Only the two directions of the target's orientation can be swiped; the target's side is
    /// shown in the target colour.
    /// </summary>
    private void SetSwipes(bool active)
    {
        foreach ((Button button, SwipeTargetDirection direction) in new[]
        {
            (swipeLeftButton, SwipeTargetDirection.Left), (swipeRightButton, SwipeTargetDirection.Right),
            (swipeUpButton, SwipeTargetDirection.Up), (swipeDownButton, SwipeTargetDirection.Down)
        })
        {
            // used is true for the target direction and its opposite, so exactly two of the four
            // buttons are shown.
            bool used = direction == targetDirection || direction == Opposite(targetDirection);
            button.gameObject.SetActive(used);
            button.interactable = active && used;
            SetColor(button, direction == targetDirection ? Theme.SwipeTasks.TargetColor : Theme.SwipeTasks.NonTargetColor);
        }
    }

    private static SwipeTargetDirection Opposite(SwipeTargetDirection direction)
    {
        switch (direction)
        {
            case SwipeTargetDirection.Left:
                return SwipeTargetDirection.Right;
            case SwipeTargetDirection.Right:
                return SwipeTargetDirection.Left;
            case SwipeTargetDirection.Up:
                return SwipeTargetDirection.Down;
            // Among the four directions, only Down reaches this branch, and it maps to Up.
            default:
                return SwipeTargetDirection.Up;
        }
    }
}
