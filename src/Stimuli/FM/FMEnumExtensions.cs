/*
 * Maps the FM ear-presentation enums to the labels shown in the UI. An unhandled value logs an
 * error and yields an empty string.
 */
using UnityEngine;

namespace Stimuli.FM {
	public static class FMEnumExtensions {
		public static string ToDisplayName(this FMOtherEar modulation) {
			switch (modulation) {
				case FMOtherEar.Reference:
					return "Reference";
				case FMOtherEar.Silence:
					return "Silence";

				// Reached only for values outside the listed cases, such as an integer cast to the
				// enum.
				default:
					Debug.LogError($"Unexpected FMOtherEar: {modulation}");
					return "";
			}
		}

		public static string ToDisplayName(this FMBothEarsModulation modulation) {
			switch (modulation) {
				case FMBothEarsModulation.Diotic:
					return "Diotic";
				case FMBothEarsModulation.Inverted:
					return "Inverted";

				default:
					Debug.LogError($"Unexpected FMBothEarsModulation: {modulation}");
					return "";
			}
		}
	}
}
