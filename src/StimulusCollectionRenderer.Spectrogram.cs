using BGC.Audio;
using BGC.Audio.Visualization;
using UnityEngine;

public partial class StimulusCollectionRenderer
{
    private const int SpectrogramTimePoints = 400;
    private const int SpectrogramFrequencyPixels = 400;

    /// <summary>
    /// Spectrogram of one channel, or of both side by side (left, then right), between freqLB and
    /// freqUB; levels below minAmplitude dB (relative to the peak) map to the bottom of the colour map.
    /// </summary>
    private PlotData GetSpectrogram(double freqLB, double freqUB, bool linear, int index, AudioChannel channel, double minAmplitude)
    {
        if (!SoundReady(index))
        {
            Debug.LogError("Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        int[] channels = channel == AudioChannel.Both ? new[] { 0, 1 } : new[] { (int)channel };
        Texture2D tex = new Texture2D(SpectrogramTimePoints * channels.Length, SpectrogramFrequencyPixels);

        for (int i = 0; i < channels.Length; i++)
        {
            stimuli[index].Reset();
            SpectralDecomp decomp = new SpectralDecomp(stimuli[index], SpectrogramTimePoints, channels[i]);
            FillSpectrogram(decomp, tex, linear, freqLB, freqUB, minAmplitude, i * SpectrogramTimePoints, SpectrogramFrequencyPixels);
        }

        stimuli[index].Reset();
        tex.Apply();

        return new SimplePlotData()
        {
            plot = tex,
            xBounds = new Vector2(0, (float)stimuli[index].Duration()),
            yBounds = new Vector2((float)freqLB, (float)freqUB)
        };
    }
}
