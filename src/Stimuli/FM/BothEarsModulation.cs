/*
 * Holds the binaural modulation choice for the FM stimulus and turns it into a two-element array
 * giving each ear's behaviour. The dropdown's options come from GetModulationBothChoices, which
 * the class attribute names.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Stimuli.FM
{
    [PropertyChoiceTitle("Binaural", "")]
    [EnumDropdownDisplayAttribute("FMBothBehavior", "Binaural Presentation", 1, "GetModulationBothChoices")]
    public class BothEarsModulation : StimulusPropertyGroup, IModulationPresentation
    {

        [DisplayInputField("FMBothBehavior")]
        public FMBothEarsModulation FMBothBehavior { get; set; }

        public static List<ValueNamePair> GetModulationBothChoices()
        {
            return new List<ValueNamePair>
            {
                new ValueNamePair((int)FMBothEarsModulation.Inverted, FMBothEarsModulation.Inverted.ToDisplayName()),
                new ValueNamePair((int)FMBothEarsModulation.Diotic, FMBothEarsModulation.Diotic.ToDisplayName()),
            };
        }

        FMBehavior[] IModulationPresentation.GetBehavior()
        {
            // Diotic modulates both elements alike; Inverted modulates element 0 and
            // inverse-modulates element 1. Any other value logs an error and returns null, so
            // callers get no array.
            switch (FMBothBehavior)
            {
                case FMBothEarsModulation.Diotic:
                    return new[] { FMBehavior.Modulated, FMBehavior.Modulated };
                case FMBothEarsModulation.Inverted:
                    return new[] { FMBehavior.Modulated, FMBehavior.InverseModulated };
                default:
                    Debug.LogError($"Unexpected FMBothEarsModulation: {FMBothBehavior}");
                    return null;
            }
        }
    }
}
