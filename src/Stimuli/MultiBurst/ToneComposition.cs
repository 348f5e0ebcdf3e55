/*
 * Describes a bank of DiscreteToneCount carrier tones spread between LowerBound and UpperBound,
 * either linearly or on a log scale. GetTone maps an index to a frequency and gives it a random
 * phase from the assigned randomizer. GetClosestToneIndex is its inverse, rounding and clamping to
 * a valid index. AssignRandomizer must be called before GetTone, because Randomizer invokes the
 * stored delegate and a null delegate throws.
 */
using BGC.Audio;
using BGC.Mathematics;
using System;
using System.Collections.Generic;
using UnityEngine;
using static Stimuli.MultiBurst.ToneDistribution;
using static Stimuli.UI.InputFields;
using Random = System.Random;

namespace Stimuli.MultiBurst {
	[PropertyChoiceTitle("", "Default"), EnumDropdownDisplay("ToneDistribution", "Tone Distribution", (int)Exponential, "GetToneDistributionChoices"), IntFieldDisplay("DiscreteToneCount", "Discrete Tone Count", 200, 1, 100000, "tones"), DoubleFieldDisplay("LowerBound", "Frequency Lower Bound", 180, 0, 100000, "Hz"), DoubleFieldDisplay("UpperBound", "Frequency Upper Bound", 8000, 0, 100000, "Hz")]
	public class ToneComposition : StimulusPropertyGroup, IToneComposition, IRandomizer {
		[DisplayInputField("ToneDistribution")]
		public ToneDistribution ToneDistribution { get; set; }
		[DisplayInputField("DiscreteToneCount")]
		public int DiscreteToneCount { get; set; }
		[DisplayInputField("LowerBound")]
		public double LowerBound { get; set; }
		[DisplayInputField("UpperBound")]
		public double UpperBound { get; set; }

		int IToneComposition.GetDiscreteToneCount() => DiscreteToneCount;
		double IToneComposition.GetFrequencyLowerBound() => LowerBound;
		double IToneComposition.GetFrequencyUpperBound() => UpperBound;

		/// <summary>
		/// Index 0 gives LowerBound and index DiscreteToneCount - 1 gives UpperBound (a single tone
		/// is LowerBound). Unknown distributions log an error and return a default tone.
		/// </summary>
		ComplexCarrierTone IToneComposition.GetTone(int index) {
			double frequency;
			switch (ToneDistribution) {
				case Linear:
					// For example, 180 to 8000 Hz over 200 tones gives a step of (8000 - 180) /
					// 199 ≈ 39.3 Hz, so index 1 is about 219.3 Hz.
					frequency = LowerBound + (index * (UpperBound - LowerBound)) / Math.Max(1, DiscreteToneCount - 1);
					break;

				case Exponential:
					// Each step has an equal frequency ratio. Halfway along, the frequency is the
					// geometric mean: sqrt(180 · 8000) = 1200 Hz for bounds of 180 and 8000 Hz.
					frequency = LowerBound * Math.Pow(UpperBound / LowerBound, (double)index / Math.Max(1, DiscreteToneCount - 1));
					break;

				default:
					Debug.LogError($"Unexpected ToneDistribution: {ToneDistribution}");
					return new ComplexCarrierTone();
			}
			return new ComplexCarrierTone(frequency, Complex64.FromPolarCoordinates(1, 2 * Math.PI * Randomizer.NextDouble()));
		}

		int IToneComposition.GetClosestToneIndex(double frequency) {
			switch (ToneDistribution) {
				case Linear:
					// Rounds to the nearest index and clamps, so frequencies outside the bounds
					// map to the first or last tone.
					return GeneralMath.Clamp((int)Math.Round((DiscreteToneCount - 1) * (frequency - LowerBound) / (UpperBound - LowerBound)), 0, DiscreteToneCount - 1);

				case Exponential:
					// Applies the same rounding and clamping, measured in log-frequency so that it
					// inverts the exponential spacing.
					return GeneralMath.Clamp((int)Math.Round((DiscreteToneCount - 1) * Math.Log(frequency / LowerBound) / Math.Log(UpperBound / LowerBound)), 0, DiscreteToneCount - 1);

				default:
					Debug.LogError($"Unexpected ToneDistribution: {ToneDistribution}");
					return 0;
			}
		}

		/// <summary>
		/// Matches the method name given in the class's EnumDropdownDisplay attribute.
		/// </summary>
		public static List<ValueNamePair> GetToneDistributionChoices() => new List<ValueNamePair>() {
			new ValueNamePair((int)Linear, Linear.ToDisplayName()),
			new ValueNamePair((int)Exponential, Exponential.ToDisplayName()),
		};

		#region IRandomizer

		protected Random Randomizer => randomizerGetter();

		void IRandomizer.AssignRandomizer(Func<Random> randomizerGetter) {
			this.randomizerGetter = randomizerGetter;
		}
		private Func<Random> randomizerGetter;

		#endregion
	}
}
