/*
 * Holds two testing switches, one for showing parameters and one for showing feedback, and hands
 * them out through ITestingFeatures; parameters default to off and feedback to on.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Stimuli
{
    [BoolDisplay("DisplayParams", "Display Parameters", false)]
    [BoolDisplay(nameof(DisplayFeedback), "Display Feedback", true)]
    public class TestingFeatures : StimulusPropertyGroup, ITestingFeatures
    {
        /// <summary>
        /// Keyed by the literal "DisplayParams", so renaming the property leaves the key unchanged.
        /// </summary>
        [DisplayInputField("DisplayParams")]
        public bool DisplayParameters { get; set; }

        [DisplayInputField(nameof(DisplayFeedback))]
        public bool DisplayFeedback { get; set; }

        bool ITestingFeatures.GetDisplayParameters() => DisplayParameters;
        bool ITestingFeatures.GetDisplayFeedback() => DisplayFeedback;
    }

}
