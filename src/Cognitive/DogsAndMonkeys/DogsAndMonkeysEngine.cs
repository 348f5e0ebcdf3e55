/*
 * Runs a fixed block of dog and monkey trials and scores each press against a side rule.
 * PrepareAssessment fills and shuffles the trial list, resets the counters and starts the first
 * fixation. From then on ShowFixation, ShowTrial and Respond cycle through the shared trialIndex
 * until Respond runs out of trials and calls Finish. Finish logs the totals and either shows the
 * score with the continue button or hands back at once; the continue button's listener hides that
 * button and hands back. PrepareAssessment must run before any button is pressed, because Respond
 * reads trials[trialIndex].
 */
using System.Collections.Generic;
using System.Linq;
using BGC.Extensions;
using LightJson;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.DogsAndMonkeys
{
    /// <summary>
    /// Dogs and monkeys: a dog or a monkey appears on the left or the right; the participant
    /// presses the button on the dog's side, or on the side opposite the monkey, as fast as
    /// possible. Accuracy and response times are logged.
    /// </summary>
    public class DogsAndMonkeysEngine : EngineScreen
    {
        /// <summary>
        /// Each of the four animal and side pairs is repeated this many times, so a run has 2 × 2 ×
        /// 6 = 24 trials.
        /// </summary>
        private const int TrialsPerKind = 6;
        /// <summary>
        /// Blank gap, in seconds, given to After before each stimulus appears.
        /// </summary>
        private const double FixationDuration = 0.5;

        [Header("UI Elements")]
        [SerializeField] private Text promptText = null;
        [SerializeField] private Text leftStimulus = null;
        [SerializeField] private Text rightStimulus = null;
        [SerializeField] private Button leftButton = null;
        [SerializeField] private Button rightButton = null;
        [SerializeField] private Button continueButton = null;

        /// <summary>
        /// One entry per trial in presentation order: whether the animal is a monkey and whether it
        /// appears on the left.
        /// </summary>
        private readonly List<(bool monkey, bool left)> trials = new List<(bool monkey, bool left)>();
        private readonly List<float> responseTimes = new List<float>();
        private bool showScore;
        private int trialIndex;
        private int correctCount;
        /// <summary>
        /// Time.time when the current stimulus appeared; Respond subtracts it to get the response
        /// time in seconds.
        /// </summary>
        private float trialStartTime;

        protected override string LogName => "DogsAndMonkeys";

        private void Awake()
        {
            leftButton.onClick.AddListener(() => Respond(true));
            rightButton.onClick.AddListener(() => Respond(false));
            continueButton.onClick.AddListener(() =>
            {
                continueButton.gameObject.SetActive(false);
                HandBack();
            });
        }

        public void PrepareAssessment(bool showScore)
        {
            this.showScore = showScore;

            // Every kind of trial equally often, in random order.
            trials.Clear();
            foreach (bool monkey in new[] { false, true })
            {
                foreach (bool left in new[] { false, true })
                {
                    // Four Repeat calls of six entries each are made before shuffling, so every
                    // pair appears exactly six times whatever order Shuffle gives.
                    trials.AddRange(Enumerable.Repeat((monkey, left), TrialsPerKind));
                }
            }

            trials.Shuffle(random);

            trialIndex = 0;
            correctCount = 0;
            responseTimes.Clear();
            continueButton.gameObject.SetActive(false);
            promptText.text = "Dog: press its side. Monkey: press the other side.";
            WriteLog("TaskStart", new JsonObject { ["Trials"] = trials.Count });

            CancelScheduled();
            ShowFixation();
        }

        private void ShowFixation()
        {
            // The buttons are disabled during the blank gap so that a press cannot be scored
            // against a trial that is not yet shown.
            SetButtons(false);
            leftStimulus.text = "";
            rightStimulus.text = "";
            After(FixationDuration, ShowTrial);
        }

        private void ShowTrial()
        {
            (bool monkey, bool left) = trials[trialIndex];
            (left ? leftStimulus : rightStimulus).text = monkey ? "Monkey" : "Dog";
            SetButtons(true);
            trialStartTime = Time.time;
        }

        private void Respond(bool pressedLeft)
        {
            float responseTime = Time.time - trialStartTime;
            // Disabling comes first so that a second press cannot be taken for the same trial,
            // because a non-interactable Unity button raises no click.
            SetButtons(false);
            (bool monkey, bool left) = trials[trialIndex];
            // A dog is answered on its own side, a monkey on the opposite side.
            bool correct = pressedLeft == (monkey ? !left : left);
            if (correct)
            {
                correctCount++;
            }

            responseTimes.Add(responseTime);
            WriteLog("Trial", new JsonObject
            {
                ["Trial"] = trialIndex + 1,
                ["Animal"] = monkey ? "Monkey" : "Dog",
                ["Side"] = left ? "Left" : "Right",
                ["Response"] = pressedLeft ? "Left" : "Right",
                ["Correct"] = correct,
                ["ResponseTime"] = responseTime
            });

            trialIndex++;
            // trialIndex has already moved on, so it equals trials.Count after the 24th response.
            if (trialIndex < trials.Count)
            {
                ShowFixation();
            }
            else
            {
                Finish();
            }
        }

        private void Finish()
        {
            leftStimulus.text = "";
            rightStimulus.text = "";
            // Accuracy is a fraction, so 18 correct of 24 trials gives 0.75. responseTimes is
            // never empty here because the trial list always holds 24 entries.
            double accuracy = (double)correctCount / trials.Count;
            double meanResponseTime = responseTimes.Average();
            WriteLog("TaskEnd", new JsonObject
            {
                ["Correct"] = correctCount,
                ["Accuracy"] = accuracy,
                ["MeanResponseTime"] = meanResponseTime
            });

            if (showScore)
            {
                promptText.text = $"Score: {correctCount} of {trials.Count} correct, mean time {meanResponseTime:0.00} s";
                continueButton.gameObject.SetActive(true);
            }
            else
            {
                HandBack();
            }
        }

        private void SetButtons(bool interactable)
        {
            leftButton.interactable = interactable;
            rightButton.interactable = interactable;
        }
    }
}
