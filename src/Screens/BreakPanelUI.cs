using System;
using UnityEngine;
using UnityEngine.UI;
using BGC.UI.Panels;
using Study;

/// <summary>
/// A pause in the battery: its text and a countdown of its duration. When the countdown runs out
/// the break ends by itself if asked to, else the continue button appears; the skip button ends
/// it at once and is there only when skipping is allowed.
/// </summary>
public class BreakPanelUI : ModePanel
{
    [SerializeField] private BatteryRunner batteryRunner = null;

    [Header("Break Elements")]
    [SerializeField] private Text breakText = null;
    [SerializeField] private Text countdownText = null;
    [SerializeField] private Button skipButton = null;
    [SerializeField] private Button continueButton = null;

    private float remainingTime;
    private bool automaticallyEnd;
    private bool counting;
    private bool breakActive;

    private void Awake()
    {
        skipButton.onClick.AddListener(EndBreak);
        continueButton.onClick.AddListener(EndBreak);
    }

    public void StartBreak(string breakText, int breakDuration, bool automaticallyEnd, bool allowSkip)
    {
        this.breakText.text = breakText;
        this.automaticallyEnd = automaticallyEnd;
        remainingTime = breakDuration;
        counting = true;
        breakActive = true;

        skipButton.gameObject.SetActive(allowSkip);
        continueButton.gameObject.SetActive(false);
        UpdateCountdown();
    }

    private void Update()
    {
        if (!counting)
        {
            return;
        }

        remainingTime -= Time.deltaTime;
        if (remainingTime <= 0f)
        {
            remainingTime = 0f;
            counting = false;
            if (automaticallyEnd)
            {
                EndBreak();
                return;
            }

            continueButton.gameObject.SetActive(true);
        }

        UpdateCountdown();
    }

    private void UpdateCountdown()
    {
        int seconds = (int)Math.Ceiling(remainingTime);
        countdownText.text = $"{seconds / 60}:{seconds % 60:00}";
    }

    private void EndBreak()
    {
        // A second press, or the countdown after a skip, must not end the next stage too.
        if (!breakActive)
        {
            return;
        }

        breakActive = false;
        counting = false;
        batteryRunner.StageFinished();
    }

    public override void FocusLost()
    {
        counting = false;
    }
}
