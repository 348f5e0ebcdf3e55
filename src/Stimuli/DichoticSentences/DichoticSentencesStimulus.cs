/*
 * Holds the settings for the dichotic sentences stimulus: two independently configured tracks
 * whose transforms the renderer built here applies, available only when the sentence files exist.
 */
using Stimuli.Transforms;
namespace Stimuli.DichoticSentences
{
    [PropertyChoiceTitle("Dichotic Sentences", "DichoticSentences")]
    public class DichoticSentencesStimulus : StimulusBase
    {
        [AppendSelection(typeof(DichoticTrack))]
        [PropertyGroupTitle("Track A","")]
        public IDichoticTrack TrackAProperties { get; set; }

        [AppendSelection(typeof(DichoticTrack))]
        [PropertyGroupTitle("Track B","")]
        public IDichoticTrack TrackBProperties { get; set; }

        public override SoundBase ConstructSound() { return new DichoticSentencesRenderer(this); }
        public override bool GetHasRequiredModules() { return DichoticSentencesLibrary.GetDichoticSentencesAvailable(); }
        /// <summary>
        /// The tracks count toward level regulation only when both regulate; one regulated track
        /// alone is not enough unless the base settings regulate.
        /// </summary>
        public override bool HasLevelRegulation()
        {
            return base.HasLevelRegulation() ||
                (TrackAProperties.HasLevelRegulation() && TrackBProperties.HasLevelRegulation());
        }
    }
}
