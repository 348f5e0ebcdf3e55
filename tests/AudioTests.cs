/*
 * Checks the audio pipeline against WAV files the tests write themselves. It covers the libraries'
 * prepared clips, a rendered and saved digit sequence, every plot type of a rendered clip,
 * continuous noise playback and failing custom imports. Files are read back with
 * WaveEncoding.LoadFile and compared by sample count and RMS level. DigitRenderer is the shared
 * setup: it builds one digit-sequence stimulus with a fixed count, a fixed interdigit interval of
 * 100 and a fixed level, then waits for the renderer's build.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Audio.Visualization;
using Stimuli;
using Stimuli.Custom;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.Exceptions;
using Stimuli.PreBuiltNoise;
using UnityEngine;
using Xunit;

/// <summary>
/// The renderer's saving and plots, and the digit and sentence libraries, on module WAV files the
/// test writes (a tone per item) into the folders the libraries read.
/// </summary>
public class AudioTests
{
    public AudioTests()
    {
        // xUnit makes a new instance for every test, so the module files are rewritten before each
        // one.
        TestModules.WriteDigitsAndSentences();
    }

    private static float[] Load(string path, out int channels)
    {
        Assert.True(WaveEncoding.LoadFile(path, out channels, out float[] samples));
        return samples;
    }

    /// <summary>
    /// This is the root mean square of the samples from index from up to but not including to,
    /// summed in double; an empty range divides 0 by 0 and gives NaN.
    /// </summary>
    private static double Rms(float[] samples, int from, int to) =>
        Math.Sqrt(samples.Skip(from).Take(to - from).Sum(x => (double)x * x) / (to - from));

    private static StimulusCollectionRenderer DigitRenderer(int digits, double level)
    {
        var collection = new StimulusCollection();
        var stimulus = (DigitSequenceStimulus)collection.CreateChild(typeof(DigitSequenceStimulus));
        collection.Stimuli.Add(stimulus);
        ((FixedDigitCount)stimulus.DigitCount).Value = digits;
        ((FixedInterDigitInterval)stimulus.InterDigitInterval).Value = 100;
        ((FixedStimulusLevel)collection.TransformCollection.StimulusLevel).Value = level;
        var renderer = new StimulusCollectionRenderer(collection, 1);
        renderer.BuildSet(new[] { true });
        // SpinUntil gives false after 20000 ms, so a build that never finishes fails here instead
        // of hanging; the build must also have caught no exception.
        Assert.True(SpinWait.SpinUntil(() => renderer.AllSoundsReady, 20000));
        Assert.Empty(renderer.cachedExceptions);
        return renderer;
    }

    [Fact]
    public void LibrariesPrepareLevelledWindowedPaddedClips()
    {
        var clips = new[]
        {
            (DigitSequenceLibrary.GetDigitClip(4), Path.Combine(TestModules.Dir(typeof(DigitSequenceLibrary)), "Digit_04.wav")),
            (DichoticSentencesLibrary.GetSentenceTrack(2), Path.Combine(TestModules.Dir(typeof(DichoticSentencesLibrary)), "DSI_3.wav"))
        };
        foreach ((IBGCStream clip, string file) in clips)
        {
            float[] samples = clip.Cache().Samples;
            int length = Load(file, out _).Length;
            // A prepared clip is the file's samples with 1024 samples of padding on each side, and
            // all of the padding must be exact zeros.
            Assert.Equal(length + 2 * 1024, samples.Length);
            Assert.All(samples.Take(1024).Concat(samples.Skip(1024 + length)), x => Assert.Equal(0f, x));
            // The steady level is measured 1000 samples in from each end of the file's part, past
            // the ramps, and must lie within 3% of the expected RMS.
            double steady = Rms(samples, 1024 + 1000, 1024 + length - 1000);
            Assert.InRange(steady, 0.0078125 * 0.97, 0.0078125 * 1.03);
            // The 20 ms ramps: the first and last 100 samples are far below the steady level.
            Assert.True(Rms(samples, 1024, 1124) < 0.25 * steady && Rms(samples, 924 + length, 1024 + length) < 0.25 * steady);
        }
    }

    [Fact]
    public void SavedDigitSequenceHasItsLengthAndLevel()
    {
        string folder = Path.Combine(Path.GetTempPath(), "AudioTests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        double[] rms = new double[2];
        for (int i = 0; i < 2; i++)
        {
            StimulusCollectionRenderer renderer = DigitRenderer(3, 40 + 20 * i);
            string path = Path.Combine(folder, $"seq{i}.wav");
            renderer.Save(0, path);
            float[] samples = Load(path, out int channels);
            // The saved file is stereo, so samples.Length / 2 counts frames.
            Assert.Equal(2, channels);
            // Each played digit contributes its file length plus 2048 samples of padding, and 2 ×
            // 4410 is added; three digits of length L give 3(L + 2048) + 8820.
            int digitsLength = renderer.GetDigitSequenceRenderer().GetSequence()
                .Sum(d => Load(Path.Combine(TestModules.Dir(typeof(DigitSequenceLibrary)), $"Digit_{d:D2}.wav"), out _).Length + 2 * 1024);
            Assert.Equal(digitsLength + 2 * 4410, samples.Length / 2);
            rms[i] = Rms(samples, 0, samples.Length);
        }
        // 20 dB more is ten times the amplitude.
        Assert.InRange(rms[1] / rms[0], 9.5, 10.5);
    }

    [Fact]
    public void EveryPlotOfEveryChannelDraws()
    {
        StimulusCollectionRenderer renderer = DigitRenderer(2, 60);
        // The loop relies on enum order: it covers every PlotType from LimitedSpectrogram up to
        // but not including Histogram, each for every AudioChannel.
        for (PlotType plotType = PlotType.LimitedSpectrogram; plotType < PlotType.Histogram; plotType++)
        {
            foreach (AudioChannel channel in Enum.GetValues(typeof(AudioChannel)))
            {
                // The clip is reset before every plot, so each plot is drawn from the clip's
                // start.
                renderer.GetClip(0).Reset();
                Texture2D plot = renderer.GenerateGraphic(0, plotType, channel).plot;
                int coloured = 0;
                // Every fourth pixel in each direction is sampled. A pixel counts only when its
                // channels differ, so black, white and greys never count, and more than 50 must.
                for (int x = 0; x < plot.width; x += 4)
                {
                    for (int y = 0; y < plot.height; y += 4)
                    {
                        Color c = plot.GetPixel(x, y);
                        coloured += (c.r != c.g || c.g != c.b) ? 1 : 0;
                    }
                }
                Assert.True(coloured > 50, $"{plotType} {channel}: {coloured} coloured pixels");
            }
        }
    }

    [Fact]
    public void ContinuousNoisePlaysFromItsFirstCall()
    {
        MenuManager menuManager = TestModules.NewScene("noise");
        TestModules.WriteTone(Path.Combine(TestModules.Dir(typeof(PreBuiltNoiseLibrary)), "TEN noise HDA-200.wav"), 500);
        ContinuousClipPlayer.Play(0);
        // This is checked right after Play, with no time run, so the player must already be
        // playing when Play returns.
        Assert.True(menuManager.gameObject.GetComponentInChildren<ContinuousClipPlayer>(true).GetComponent<BGCClipPlayer>().IsPlaying);
        ContinuousClipPlayer.Clear();
    }

    [Fact]
    public void CustomImportOfAMissingOrBadFileIsACompositionError()
    {
        string bad = Path.Combine(Path.GetTempPath(), $"AudioTests-{Guid.NewGuid():N}.wav");
        File.WriteAllText(bad, "not a wave file");
        // The first path holds text instead of wave data; the second was never written.
        foreach (string file in new[] { bad, bad + ".missing.wav" })
        {
            var collection = new StimulusCollection();
            var stimulus = (CustomImportStimulus)collection.CreateChild(typeof(CustomImportStimulus));
            collection.Stimuli.Add(stimulus);
            ((FixedImportScheme)stimulus.ImportScheme).Value = file;
            var renderer = new StimulusCollectionRenderer(collection, 1);
            renderer.SeriesBuildMethod(true, 0);
            // Exactly one cached exception is expected, and IsType demands exactly
            // StimulusCompositionException, not a subclass.
            Assert.IsType<StimulusCompositionException>(Assert.Single(renderer.cachedExceptions));
        }
    }
}
