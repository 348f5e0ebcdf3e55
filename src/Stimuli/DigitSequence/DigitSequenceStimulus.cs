/*
 * Holds the digit sequence stimulus settings: how many digits, the silence between them, and
 * whether repeats are minimized, which the renderer built here reads on every trial; it counts as
 * available only when the digit clips exist.
 */
namespace Stimuli.DigitSequence
{
    [PropertyChoiceTitle("Digit Sequence", "")]
    [BoolDisplay("MinimizeDuplication", "Minimize Duplication", true)]

    public class DigitSequenceStimulus : StimulusBase
    {
        [AppendSelection(typeof(FixedDigitCount),
                         typeof(RovingDigitCount),
                         typeof(ControlledDigitCount))]
        public IDigitCount DigitCount { get; set; }

        [AppendSelection(typeof(FixedInterDigitInterval),
                         typeof(RovingInterDigitInterval))]
        public IInterDigitInterval InterDigitInterval { get; set; }

        /// <summary>
        /// Bound to the display key above, whose default is true.
        /// </summary>
        [DisplayInputField("MinimizeDuplication")]
        public bool MinimizeDuplication { get; set; }

        public override SoundBase ConstructSound() { return new DigitSequenceRenderer(this); }
        public override bool GetHasRequiredModules() { return DigitSequenceLibrary.GetDigitsAvailable(); }
    }
}
