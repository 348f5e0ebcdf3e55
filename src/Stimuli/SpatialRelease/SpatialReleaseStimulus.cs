using System;
using System.Collections.Generic;
using System.Linq;
using Stimuli.DichoticSentences;

namespace Stimuli.SpatialRelease
{
    /// <summary>
    /// A CRM target phrase from one talker among two masker phrases from others. Each phrase is
    /// placed and levelled by its own track's transforms, so maskers may share the target's ear or
    /// be separated from it.
    /// </summary>
    [PropertyChoiceTitle("Spatial Release", "SpatialRelease")]
    [EnumDropdownDisplay(nameof(TargetTalker), "Target Talker", 0, nameof(GetTalkerChoices))]
    [EnumDropdownDisplay(nameof(CallSign), "Target Call Sign", 1, nameof(GetCallSignChoices))]
    public class SpatialReleaseStimulus : StimulusBase
    {
        [DisplayInputField(nameof(TargetTalker))]
        public Talker TargetTalker { get; set; }

        [DisplayInputField(nameof(CallSign))]
        public int CallSign { get; set; }

        [AppendSelection(typeof(DichoticTrack))]
        [PropertyGroupTitle("Target", "")]
        public IDichoticTrack TargetTrack { get; set; }

        [AppendSelection(typeof(DichoticTrack))]
        [PropertyGroupTitle("Masker A", "")]
        public IDichoticTrack MaskerTrackA { get; set; }

        [AppendSelection(typeof(DichoticTrack))]
        [PropertyGroupTitle("Masker B", "")]
        public IDichoticTrack MaskerTrackB { get; set; }

        public static List<ValueNamePair> GetTalkerChoices() =>
            Enum.GetValues(typeof(Talker)).Cast<Talker>().Select(x => new ValueNamePair((int)x, x.ToString())).ToList();

        public static List<ValueNamePair> GetCallSignChoices() =>
            SpatialReleaseLibrary.CallSigns.Select((x, i) => new ValueNamePair(i, x)).ToList();

        public override SoundBase ConstructSound() { return new SpatialReleaseRenderer(this); }

        /// <summary>
        /// Maskers may come from any other talker, so every talker is required.
        /// </summary>
        public override bool GetHasRequiredModules() { return SpatialReleaseLibrary.GetAllTalkersAvailable(); }

        public override bool HasLevelRegulation()
        {
            return base.HasLevelRegulation() ||
                (TargetTrack.HasLevelRegulation() && MaskerTrackA.HasLevelRegulation() && MaskerTrackB.HasLevelRegulation());
        }
    }
}
