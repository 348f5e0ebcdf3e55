/*
 * Presents one form of matrix items, optionally after a single practice item, and scores one
 * answer per item. PrepareMRAssessment loads the form's items from an embedded CSV resource,
 * resets the shared itemIndex, score and finished fields, and defers the first display through
 * After. ShowItem builds one button per option, and a pick goes to Answer. Answer logs the pick
 * and then either shows practice feedback with the continue button or counts the score and moves
 * on through NextItem. NextItem calls Finish once itemIndex passes the last item, and Continue
 * uses the finished flag to tell leaving the practice apart from leaving the task.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LightJson;
using UnityEngine;
using UnityEngine.UI;

namespace Cognitive.MatrixReasoning
{
    /// <summary>
    /// Matrix reasoning: each item shows a matrix with a missing piece and its answer options; the
    /// participant picks one option per item. The items of each form come from a data file
    /// (item, number of options, correct option); the art is a blank placeholder.
    /// </summary>
    public class MatrixReasoningEngine : EngineScreen
    {
        /// <summary>
        /// One row of a form file; correctOption is 1-based, matching the option numbers that
        /// ShowItem puts on the buttons.
        /// </summary>
        private readonly struct Item
        {
            public readonly string name;
            public readonly int optionCount;
            public readonly int correctOption;

            public Item(string name, int optionCount, int correctOption)
            {
                this.name = name;
                this.optionCount = optionCount;
                this.correctOption = correctOption;
            }
        }

        [Header("UI Elements")]
        [SerializeField] private Text titleText = null;
        [SerializeField] private Text itemText = null;
        [SerializeField] private Image matrixImage = null;
        [SerializeField] private GameObject optionGrid = null;
        [SerializeField] private Button continueButton = null;

        private readonly List<Item> items = new List<Item>();
        private bool showScore;
        private int formNumber;
        private int itemIndex;
        private int score;
        private float itemStartTime;
        /// <summary>
        /// True while the practice item is up; while it is set, Answer skips scoring, and Continue
        /// clears it before the first scored item.
        /// </summary>
        private bool inTutorial;
        /// <summary>
        /// Set only by Finish; Continue hands back when it is true and otherwise starts the scored
        /// items.
        /// </summary>
        private bool finished;

        protected override string LogName => "MatrixReasoning";

        private void Awake()
        {
            continueButton.onClick.AddListener(Continue);
        }

        public void PrepareMRAssessment(bool showTutorial, bool showScore, int formNumber)
        {
            this.showScore = showScore;
            this.formNumber = formNumber;

            items.Clear();
            // Form 2 reads the resource whose name ends in MRForm2.csv. A missing resource gives
            // an empty list, and the task then goes straight to Finish with a score of 0 of 0.
            items.AddRange(LoadItems($"MRForm{formNumber}.csv"));
            itemIndex = 0;
            score = 0;
            finished = false;
            WriteLog("TaskStart", new JsonObject { ["Form"] = formNumber, ["Items"] = items.Count });

            inTutorial = showTutorial;
            titleText.text = "";
            itemText.text = "";
            ClearContainer(optionGrid);
            continueButton.gameObject.SetActive(false);
            // The first item is shown once the screen is up.
            CancelScheduled();
            After(0.0, () =>
            {
                if (inTutorial)
                {
                    titleText.text = "Practice";
                    // The practice item is read from its own resource, and only its first row is
                    // used; it is not added to items and does not move itemIndex.
                    ShowItem(LoadItems("MRTutorial.csv").First());
                }
                else
                {
                    NextItem();
                }
            });
        }

        private void NextItem()
        {
            titleText.text = "Matrix Reasoning";
            // Reached both after the last answer and, for an empty form, before any item is shown.
            if (itemIndex >= items.Count)
            {
                Finish();
                return;
            }

            ShowItem(items[itemIndex]);
        }

        private void ShowItem(Item item)
        {
            continueButton.gameObject.SetActive(false);
            // itemIndex is 0-based, so the first scored item reads "Item 1 of N".
            itemText.text = inTutorial ? "Pick the piece that completes the pattern" : $"Item {itemIndex + 1} of {items.Count}";
            matrixImage.color = Color.white;
            ClearContainer(optionGrid);
            for (int option = 1; option <= item.optionCount; option++)
            {
                // A for loop's variable is shared across iterations, so each closure takes its own
                // copy; capturing option directly would make every button answer with optionCount
                // + 1.
                int chosen = option;
                SetColor(AddButton(optionGrid, $"Option{option}", () => Answer(item, chosen)), Color.white);
            }

            itemStartTime = Time.time;
        }

        /// <summary>
        /// One answer per item: the options go as soon as one is picked.
        /// </summary>
        private void Answer(Item item, int option)
        {
            // Clearing the options removes every button first, so a second answer cannot be given
            // for the same item.
            ClearContainer(optionGrid);
            bool correct = option == item.correctOption;
            WriteLog(inTutorial ? "TutorialItem" : "Item", new JsonObject
            {
                ["Item"] = item.name,
                ["Response"] = option,
                ["CorrectOption"] = item.correctOption,
                ["Correct"] = correct,
                ["ResponseTime"] = Time.time - itemStartTime
            });

            // Practice answers stop here: the score and itemIndex stay untouched, and the continue
            // button leads on to item 1.
            if (inTutorial)
            {
                itemText.text = correct ? "Correct!" : $"Not quite: the answer was option {item.correctOption}";
                continueButton.gameObject.SetActive(true);
                return;
            }

            if (correct)
            {
                score++;
            }

            itemIndex++;
            NextItem();
        }

        private void Finish()
        {
            finished = true;
            WriteLog("TaskEnd", new JsonObject { ["Form"] = formNumber, ["Score"] = score, ["Items"] = items.Count });
            if (showScore)
            {
                itemText.text = $"Score: {score} of {items.Count}";
                continueButton.gameObject.SetActive(true);
            }
            else
            {
                HandBack();
            }
        }

        private void Continue()
        {
            continueButton.gameObject.SetActive(false);
            // finished separates the two uses of the continue button, after the practice feedback
            // and after the final score.
            if (finished)
            {
                HandBack();
            }
            else
            {
                inTutorial = false;
                NextItem();
            }
        }

        /// <summary>
        /// Reads a form's items from the data file shipped with the code (embedded in the program).
        /// </summary>
        private static IEnumerable<Item> LoadItems(string fileName)
        {
            Assembly assembly = typeof(MatrixReasoningEngine).Assembly;
            // Embedded resource names usually carry a namespace and folder prefix, so a name
            // ending in ".MRForm1.csv" matches as well as the bare file name; the first match
            // wins.
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(x => x == fileName || x.EndsWith("." + fileName));
            using Stream stream = resource == null ? null : assembly.GetManifestResourceStream(resource);
            if (stream == null)
            {
                Debug.LogError($"Matrix reasoning form not found: {fileName}");
                yield break;
            }

            // The method is an iterator and runs only as its results are read; the reader and
            // stream are disposed when enumeration ends, including when First stops after one
            // item.
            using var reader = new StreamReader(stream);
            // The first line holds the column names.
            reader.ReadLine();
            // Reading stops at the end of the stream, where ReadLine returns null, or at the first
            // blank line, so any rows after a blank line are ignored.
            for (string line = reader.ReadLine(); !string.IsNullOrWhiteSpace(line); line = reader.ReadLine())
            {
                string[] fields = line.Split(',');
                // The columns are name, option count and correct option. int.Parse accepts
                // surrounding spaces but throws FormatException on a non-numeric field, and a row
                // with fewer than three fields throws IndexOutOfRangeException.
                yield return new Item(fields[0].Trim(), int.Parse(fields[1]), int.Parse(fields[2]));
            }
        }
    }
}
