/*
 * Rendering tests through StimulusCollectionRenderer, with module files written again by the
 * constructor before each test. Build starts a set, waits up to 10 s for every sound, and fails
 * with the renderer's error report if one is set. The tests check a missing module file, digit
 * repetition with and without minimized duplication, sentence pairs that never repeat a track, and
 * where and how deep a gap sits in rendered audio.
 */
using System;
using System.Linq;
using System.Threading;
using BGC.Audio;
using BGC.Audio.Filters;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.Exceptions;
using Stimuli.GapDetection;
using Xunit;

/// <summary>
/// Stimuli built through StimulusCollectionRenderer on module files written to a temporary data
/// folder: a distinct tone per digit and per sentence.
/// </summary>
public class StimuliTests
{
    public StimuliTests()
    {
        TestModules.WriteDigitsAndSentences();
    }

    /// <summary>
    /// Both are returned so a test can set the stimulus while the renderer works on the collection.
    /// </summary>
    private static (StimulusCollection, T) Collection<T>() where T : StimulusBase
    {
        var collection = new StimulusCollection();
        var stimulus = (T)collection.CreateChild(typeof(T));
        collection.Stimuli.Add(stimulus);
        return (collection, stimulus);
    }

    /// <summary>
    /// One flag per interval; the tests pass as many as the interval count given to the renderer, 1
    /// or 2.
    /// </summary>
    private static void Build(StimulusCollectionRenderer renderer, params bool[] targets)
    {
        renderer.BuildSet(targets);
        // SpinUntil gives up after 10 s; the assert below then turns a timeout into a failure.
        SpinWait.SpinUntil(() => renderer.AllSoundsReady, 10000);
        Assert.True(renderer.AllSoundsReady);
        // The error report doubles as the assert message.
        Assert.True(string.IsNullOrEmpty(renderer.errorReport), renderer.errorReport);
    }

    [Fact]
    public void MissingModuleFileRaisesCompositionException()
    {
        DigitSequenceLibrary.DeleteAssets();
        var (collection, _) = Collection<DigitSequenceStimulus>();
        var renderer = new StimulusCollectionRenderer(collection, 1);

        // Building directly leaves the failure in cachedExceptions, where it is expected as the
        // only entry.
        renderer.SeriesBuildMethod(true, 0);

        Assert.IsType<StimulusCompositionException>(Assert.Single(renderer.cachedExceptions));
        // Writes the files back, since the libraries are shared by later tests in the process.
        TestModules.WriteDigitsAndSentences();
    }

    [Fact]
    public void DigitSequenceRepeatsDigitsOnlyWithoutMinimizedDuplication()
    {
        var (collection, stimulus) = Collection<DigitSequenceStimulus>();
        ((FixedDigitCount)stimulus.DigitCount).Value = 8;
        ((FixedInterDigitInterval)stimulus.InterDigitInterval).Value = 0;
        var renderer = new StimulusCollectionRenderer(collection, 1);
        DigitSequenceRenderer digits = renderer.GetDigitSequenceRenderer();

        stimulus.MinimizeDuplication = true;
        for (int i = 0; i < 10; i++)
        {
            Build(renderer, true);
            // With minimized duplication, each build gives eight distinct digits, the same set
            // every time.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 8, 9 }, digits.GetSequence().OrderBy(x => x));
            Assert.True(digits.VerifyTarget(digits.GetSequence().ToArray()));
        }

        stimulus.MinimizeDuplication = false;
        bool repeated = false;
        for (int i = 0; i < 20; i++)
        {
            Build(renderer, true);
            // Without it, at least one of 20 builds must repeat a digit, giving fewer than 8
            // distinct.
            repeated |= digits.GetSequence().Distinct().Count() < 8;
        }
        Assert.True(repeated);
    }

    [Fact]
    public void DichoticSentencesNeverRepeatEitherTrackOfThePreviousPair()
    {
        var (collection, _) = Collection<DichoticSentencesStimulus>();
        var renderer = new StimulusCollectionRenderer(collection, 1);
        DichoticSentencesRenderer sentences = renderer.GetDSIRenderer();

        int[] previous = null;
        for (int i = 0; i < 100; i++)
        {
            Build(renderer, true);
            int[] pair = sentences.GetTargets().ToArray();
            // The two tracks of a pair differ, and each track differs from the same track of the
            // previous pair.
            Assert.NotEqual(pair[0], pair[1]);
            if (previous != null)
            {
                Assert.NotEqual(previous[0], pair[0]);
                Assert.NotEqual(previous[1], pair[1]);
            }
            previous = pair;
        }
    }

    [Fact]
    public void GapSitsAtItsOffsetWithItsDepth()
    {
        var (collection, stimulus) = Collection<GapDetectionStimulus>();
        var carrier = (FixedSingleToneCarrierComposition)stimulus.CreateChild(typeof(FixedSingleToneCarrierComposition));
        carrier.Value = 1000;
        stimulus.CarrierComposition = carrier;
        var depth = (FixedLinearGapDepth)stimulus.GapDepth;
        depth.Value = 1.0;
        depth.StandardValue = 0.5;
        var duration = (FixedGapDuration)stimulus.GapDuration;
        // Target and standard share the duration, while depth (1.0 against 0.5) and position (100
        // against -100) differ.
        duration.Value = duration.StandardValue = 20;
        var position = (FixedGapPosition)stimulus.GapPosition;
        position.Value = 100;
        position.StandardValue = -100;
        var renderer = new StimulusCollectionRenderer(collection, 2);

        Build(renderer, true, false);

        // 0.5 s gives 22051 samples; the 882-sample gap starts offset + 11025 - 441 samples in.
        AssertGap(renderer.GetClip(0), 4410 + 11025 - 441, 0.0);
        AssertGap(renderer.GetClip(1), -4410 + 11025 - 441, 0.5);
    }

    /// <summary>
    /// RMS of the left channel (even indices of interleaved stereo) inside the gap, divided by RMS
    /// just before it, must equal gain within 0.02. The inner window skips 44 samples at each end
    /// of the 882-sample gap (44 + 794 + 44 = 882). The reference spans 1764 samples ending 236
    /// before the gap. The level 100 samples after the gap must match the reference within 2%.
    /// </summary>
    private static void AssertGap(IBGCStream clip, int gapStart, double gain)
    {
        // Rewinds the stream so Cache reads it from the start.
        clip.Reset();
        float[] samples = clip.Cache().Samples;
        Assert.Equal(2 * 22051, samples.Length);
        double Rms(int start, int count) =>
            Math.Sqrt(Enumerable.Range(start, count).Average(i => (double)samples[2 * i] * samples[2 * i]));

        double outside = Rms(gapStart - 2000, 1764);
        Assert.True(outside > 0.0);
        Assert.InRange(Rms(gapStart + 44, 794) / outside, gain - 0.02, gain + 0.02);
        Assert.InRange(Rms(gapStart + 882 + 100, 1764) / outside, 0.98, 1.02);
    }
}
