/*
 * Sets a fixed single-ear modulation: the chosen ear gets the modulated signal and the other ear
 * gets either the reference or silence. GetBehavior builds a two-element array indexed by the
 * channel's integer value. The dropdowns list only Left and Right for the ear and Reference or
 * Silence for the other ear, from the static methods named in the attributes.
 */
using System.Collections.Generic;
using UnityEngine;
using BGC.Audio;
namespace Stimuli.FM
{
    [PropertyChoiceTitle("Fixed Lateralization", "")]
    [EnumDropdownDisplayAttribute("ModulationLateralization", "Modulation Lateralization", 0, "GetModulationLatChoices")]
    [EnumDropdownDisplayAttribute("Contralateral", "Contralateral Presentation", 0, "GetModulationContraLatChoices")]
    public class OneEarFixedModulation : StimulusPropertyGroup, IModulationPresentation
    {
        [DisplayInputField("ModulationLateralization")]
        public AudioChannel TargetChannel { get; set; }

        [DisplayInputField("Contralateral")]
        public FMOtherEar OtherEar { get; set; }

        public static List<ValueNamePair> GetModulationLatChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)BGC.Audio.AudioChannel.Left, BGC.Audio.AudioChannel.Left.ToPresentationName()),
                new ValueNamePair((int)BGC.Audio.AudioChannel.Right, BGC.Audio.AudioChannel.Right.ToPresentationName()),
            };
        }
        public static List<ValueNamePair> GetModulationContraLatChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)FMOtherEar.Reference, FMOtherEar.Reference.ToDisplayName()),
                new ValueNamePair((int)FMOtherEar.Silence, FMOtherEar.Silence.ToDisplayName()),
            };
        }

        FMBehavior[] IModulationPresentation.GetBehavior()
        {
            var behaviors = new FMBehavior[2];
            int targetIndex = (int)TargetChannel;
            // With the target at index 0 the other ear is index 1 and vice versa; this holds only
            // when the channel's integer value is 0 or 1.
            int otherIndex = 1 - targetIndex;
            behaviors[targetIndex] = FMBehavior.Modulated;
            // Any OtherEar value except Silence gives Reference.
            behaviors[otherIndex] = OtherEar == FMOtherEar.Silence
                ? FMBehavior.Silence
                : FMBehavior.Reference;
            return behaviors;
        }
    }
}
