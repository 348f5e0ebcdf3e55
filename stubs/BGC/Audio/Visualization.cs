// Replacement for the maker's tools library (BGC.Audio.Visualization): plot types, plot data, drawing and spectrogram data.
using System;
using BGC.Mathematics;
using UnityEngine;
using UnityEngine.UI;

namespace BGC.Audio.Visualization
{
    /// <summary>A rendered plot: its texture and the data ranges of its axes.</summary>
    public abstract class PlotData
    {
        public Texture2D plot;
        public Vector2 xBounds;
        public Vector2 yBounds;

        /// <summary>Puts the plot into the widget: a child "plot" showing the texture, plus the axis ranges.</summary>
        public virtual void PopulateWidget(GameObject widget)
        {
            GameObject plotObject = new GameObject("plot");
            plotObject.transform.SetParent(widget.transform, false);
            plotObject.AddComponent<RawImage>().texture = plot;
        }

        protected static void AddLabel(GameObject widget, string name, string text)
        {
            GameObject label = new GameObject(name);
            label.transform.SetParent(widget.transform, false);
            label.AddComponent<Text>().text = text;
        }
    }

    public class SimplePlotData : PlotData
    {
        public override void PopulateWidget(GameObject widget)
        {
            base.PopulateWidget(widget);
            AddLabel(widget, "xAxis", $"{xBounds.x:G4} to {xBounds.y:G4}");
            AddLabel(widget, "yAxis", $"{yBounds.x:G4} to {yBounds.y:G4}");
        }
    }

    /// <summary>A blank plot, shown when there is nothing to draw.</summary>
    public class EmptyPlotData : PlotData { }

    public static class PlotUtility
    {
        /// <summary>Draws a line between two pixels; the parts outside the texture are left out.</summary>
        public static void DrawLine(int x1, int y1, int x2, int y2, Texture2D tex, Color color)
        {
            // Liang-Barsky clipping to the texture, so far-off points cost nothing.
            double t0 = 0, t1 = 1, dx = (double)x2 - x1, dy = (double)y2 - y1;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { x1, tex.width - 1 - (double)x1, y1, tex.height - 1 - (double)y1 };
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0)
                    {
                        return;
                    }
                }
                else
                {
                    double r = q[i] / p[i];
                    if (p[i] < 0)
                    {
                        t0 = Math.Max(t0, r);
                    }
                    else
                    {
                        t1 = Math.Min(t1, r);
                    }
                }
            }

            if (t0 > t1)
            {
                return;
            }

            int ax = (int)Math.Round(x1 + t0 * dx), ay = (int)Math.Round(y1 + t0 * dy);
            int bx = (int)Math.Round(x1 + t1 * dx), by = (int)Math.Round(y1 + t1 * dy);
            int steps = Math.Max(Math.Abs(bx - ax), Math.Abs(by - ay));
            for (int s = 0; s <= steps; s++)
            {
                double t = steps == 0 ? 0 : (double)s / steps;
                tex.SetPixel((int)Math.Round(ax + t * (bx - ax)), (int)Math.Round(ay + t * (by - ay)), color);
            }
        }
    }

    public static class ColorMapExtensions
    {
        /// <summary>Jet colour map of a level from min (dark blue) to 0 (dark red); values outside are held at the ends.</summary>
        public static Color JetMapLimit(this double value, double min)
        {
            double t = (1.0 - value / min).Clamp01();
            float Channel(double centre) => (float)(1.5 - Math.Abs(4 * t - centre)).Clamp01();
            return new Color(Channel(3), Channel(2), Channel(1), 1f);
        }
    }

    /// <summary>
    /// A spectrogram of one channel: spectralValues[time, frequency bin] in dB relative to its
    /// highest value (so the peak is 0); a silent channel stays at the power floor.
    /// </summary>
    public class SpectralDecomp
    {
        public readonly double[,] spectralValues;
        /// <summary>Hz between frequency bins.</summary>
        public readonly double frequencyStep;

        /// <summary>
        /// Short-time spectra of one channel at timePoints evenly spread times over the stream,
        /// Hann windows of 2^windowExponent samples. The stream is read from its start and rewound.
        /// </summary>
        public SpectralDecomp(IBGCStream stream, int timePoints, int channel = 0, int windowExponent = 11)
        {
            int size = 1 << windowExponent;
            float[] samples = BGC.Audio.PowerSpectralDensity.ReadChannel(stream, channel);
            frequencyStep = stream.SamplingRate / (double)size;
            spectralValues = new double[timePoints, size / 2];
            Complex64[] buffer = new Complex64[size];
            double max = double.NegativeInfinity;

            for (int column = 0; column < timePoints; column++)
            {
                int start = (int)((long)column * samples.Length / Math.Max(1, timePoints)) - size / 2;
                for (int i = 0; i < size; i++)
                {
                    int at = start + i;
                    double window = 0.5 - 0.5 * Math.Cos(2 * Math.PI * i / size);
                    buffer[i] = at >= 0 && at < samples.Length ? samples[at] * window : 0.0;
                }

                Fourier.Forward(buffer);
                for (int bin = 0; bin < size / 2; bin++)
                {
                    double level = 10 * Math.Log10(Math.Max(buffer[bin].MagnitudeSquared, BGC.Audio.PowerSpectralDensity.PowerFloor));
                    spectralValues[column, bin] = level;
                    max = Math.Max(max, level);
                }
            }

            // A silent channel, all at the power floor, stays there rather than becoming its own 0 dB peak.
            if (max <= 10 * Math.Log10(BGC.Audio.PowerSpectralDensity.PowerFloor))
            {
                return;
            }

            for (int column = 0; column < timePoints; column++)
            {
                for (int bin = 0; bin < size / 2; bin++)
                {
                    spectralValues[column, bin] -= max;
                }
            }
        }

        /// <summary>The level at a time index and a frequency, interpolated linearly between bins.</summary>
        public double Linterp(int sample, double frequency)
        {
            int bins = spectralValues.GetLength(1);
            double position = Math.Max(0.0, Math.Min(bins - 1, frequency / frequencyStep));
            int lower = Math.Min((int)position, bins - 2);
            double fraction = position - lower;
            return spectralValues[sample, lower] * (1 - fraction) + spectralValues[sample, lower + 1] * fraction;
        }
    }
}
