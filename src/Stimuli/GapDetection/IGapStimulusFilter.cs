/*
 * Offers two in-place filters for interleaved two-channel samples. One is a band-pass biquad
 * centred on CenterFrequency, with its width set by QualityFactor. The other leaves the samples
 * untouched.
 */
using Stimuli.Presentation;
using Stimuli.UI;
using System;

namespace Stimuli.GapDetection {
	[PropertyChoiceTitle("BiQuadBandPassFilter")]
	[InputFields.DoubleFieldDisplay("CenterFrequency", "Center Frequency", 1000, 0, 100000, "Hz")]
	[InputFields.DoubleFieldDisplay("QualityFactor", "Quality Factor", 0.707, 0, 1e6)]
	public class BiQuadBandPassFilter : StimulusPropertyGroup, IGapStimulusFilter {
		[InputFields.DisplayInputField("CenterFrequency")]
		public double CenterFrequency { get; set; }
		[InputFields.DisplayInputField("QualityFactor")]
		public double QualityFactor { get; set; }

		void IGapStimulusFilter.ApplyFilter(float[] samples) {
			// The coefficients assume a 44100 Hz rate. For example, 1000 Hz gives K =
			// tan(π·1000/44100) ≈ 0.0714.
			double K = Math.Tan(Math.PI * CenterFrequency / 44100.0);
			double norm = 1 / (1 + K / QualityFactor + K * K);
			double sB0 = K / QualityFactor * norm;
			double sB1 = 0;
			double sB2 = -sB0;
			double sA1 = 2 * (K * K - 1) * norm;
			double sA2 = (1 - K / QualityFactor + K * K) * norm;

			double z1 = 0, z2 = 0;
			// Runs a transposed direct form II over the even indices (the first channel), with z1
			// and z2 holding the delayed terms.
			for (int i = 0; i < samples.Length; i += 2) {
				double output = samples[i] * sB0 + z1;
				z1 = samples[i] * sB1 + z2 - sA1 * output;
				z2 = samples[i] * sB2 - sA2 * output;
				samples[i] = (float)output;
			}

			// The state is reset so the first channel's history does not carry into the pass over
			// the odd indices.
			z1 = 0;
			z2 = 0;
			for (int i = 1; i < samples.Length; i += 2) {
				double output = samples[i] * sB0 + z1;
				z1 = samples[i] * sB1 + z2 - sA1 * output;
				z2 = samples[i] * sB2 - sA2 * output;
				samples[i] = (float)output;
			}
		}
	}

	[PropertyChoiceTitle("No Filter")]
	public class NoGapStimulusFilter : StimulusPropertyGroup, IGapStimulusFilter {
		void IGapStimulusFilter.ApplyFilter(float[] samples) {
		}
	}
}
