/*
 * Renders the audio for a stimulus collection into indexed slots and draws waveform, envelope and
 * spectrum textures from those slots. The constructor sizes parallel per-slot lists, builds one
 * SoundBase per stimulus, hands the collection a randomizer factory and enters the Task phase.
 * BuildSet prepares every sound base and enters the Trial phase, then RebuildSubset clears ready
 * flags, stores target flags, snapshots two settings into static fields and queues one thread-pool
 * work item per slot. Each work item runs BuildBuffer, which enters the Interval phase, sums the
 * non-deferred streams, builds deferred streams using that sum's duration, and stores the
 * transformed, cached, stereo result. The slot is flagged ready whether or not the build threw,
 * with failures queued in cachedExceptions. Readers such as GetClip, GetClips and the plot methods
 * check the ready flags before using a slot.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using BGC.Audio;
using BGC.Audio.AnalyticStreams;
using BGC.Audio.Filters;
using BGC.Audio.Visualization;
using BGC.Mathematics;
using Stimuli;
using Stimuli.DichoticSentences;
using Stimuli.DigitSequence;
using Stimuli.SpatialRelease;
using UnityEngine;
using CustomRandom = BGC.Mathematics.CustomRandom;

[SuppressMessage("ReSharper", "ConditionIsAlwaysTrueOrFalse")]
// ReSharper disable once ConstantConditionalAccessQualifier
public partial class StimulusCollectionRenderer
{
    /// <summary>
    /// Refreshed from SettingsMenu in RebuildSubset just before builds start; being static, the
    /// latest rebuild of any renderer sets them for every renderer.
    /// </summary>
    public static bool cachedSafetyLimit = true;
    public static ClippingResponse cachedClippingResponse = ClippingResponse.ThrowError;

    private readonly StimulusCollection stimulusCollection;

    public string errorReport;
    /// <summary>
    /// One entry per stimulus in stimulusCollection.Stimuli, in the same order, built once in the
    /// constructor.
    /// </summary>
    private readonly List<SoundBase> soundBases;

    /// <summary>
    /// stimuli, stimReady and stimIsTarget are parallel lists indexed by slot, each holding exactly
    /// maxStimuli entries from construction on.
    /// </summary>
    private readonly List<IBGCStream> stimuli;
    private readonly List<bool> stimReady;
    private readonly List<bool> stimIsTarget;
    /// <summary>
    /// Holds exceptions thrown by slot builds; ParallelBuildMethod locks on the queue itself before
    /// enqueuing.
    /// </summary>
    public Queue<Exception> cachedExceptions = new();
    /// <summary>
    /// Writes to stimReady take this lock, both when RebuildSubset clears flags and when a build
    /// sets one.
    /// </summary>
    private object _stimReadyLock = new object();

    /// <summary>
    /// System.Random is not thread-safe, so each pool thread gets its own instance, seeded from
    /// CustomRandom.Next() the first time that thread reads Randomizer.
    /// </summary>
    private ThreadLocal<System.Random> _randomizer = new(() => new System.Random(CustomRandom.Next()));

    private System.Random Randomizer => _randomizer.Value;

    /// <summary>
    /// True when no slot is false, which includes the case of zero slots.
    /// </summary>
    public bool AllSoundsReady => !stimReady.Contains(false);

    public bool SoundReady(int index) => stimReady[index];

    /// <summary>
    /// Always true, so RebuildSubset takes the thread-pool branch and SeriesBuildMethod is reached
    /// only by direct calls.
    /// </summary>
    private bool BuildParallel => true;

    /// <summary>
    /// maxStimuli fixes the slot count; every later index passed to RebuildSubset, GetClip or the
    /// plot methods must lie below it.
    /// </summary>
    public StimulusCollectionRenderer(StimulusCollection stimulusCollection, int maxStimuli)
    {
        this.stimulusCollection = stimulusCollection;

        stimReady = new List<bool>(maxStimuli);
        stimuli = new List<IBGCStream>(maxStimuli);
        stimIsTarget = new List<bool>(maxStimuli);

        for (int i = 0; i < maxStimuli; i++)
        {
            // A List created with a capacity still has Count 0, so these placeholders are what let
            // the indexer assignments in RebuildSubset and BuildBuffer succeed.
            stimuli.Add(null);
            stimIsTarget.Add(false);
            stimReady.Add(false);
        }

        soundBases = stimulusCollection.Stimuli.Select(x => x.ConstructSound()).ToList();
        // The factory reads Randomizer at each call, so each call yields the instance belonging to
        // the thread that makes it.
        stimulusCollection.InitializeAllRandomizers(() => Randomizer);
        stimulusCollection.InitiatePhase(GenerationPhase.Task);
    }

    /// <summary>
    /// Returns the first SpatialReleaseRenderer among the sound bases and throws if none exists;
    /// the two getters below do the same for their own types.
    /// </summary>
    public SpatialReleaseRenderer GetSRRenderer()
    {
        SpatialReleaseRenderer renderer = soundBases.OfType<SpatialReleaseRenderer>().FirstOrDefault();

        if (renderer == null)
        {
            throw new Exception("SpatialReleaseRenderer not found!");
        }

        return renderer;
    }

    public DichoticSentencesRenderer GetDSIRenderer()
    {
        DichoticSentencesRenderer renderer = soundBases.OfType<DichoticSentencesRenderer>().FirstOrDefault();

        if (renderer == null)
        {
            throw new Exception("DichoticSentencesRenderer not found!");
        }

        return renderer;
    }

    public DigitSequenceRenderer GetDigitSequenceRenderer()
    {
        DigitSequenceRenderer renderer = soundBases.OfType<DigitSequenceRenderer>().FirstOrDefault();

        if (renderer == null)
        {
            throw new Exception("DigitSequenceRenderer not found!");
        }

        return renderer;
    }

    /// <summary>
    /// Because this is an iterator, the ready check runs at the first MoveNext rather than at the
    /// call. A slot whose last build threw keeps its earlier stream, which is null if no build has
    /// succeeded yet.
    /// </summary>
    public virtual IEnumerable<IBGCStream> GetClips()
    {
        if (!AllSoundsReady)
        {
            throw new Exception("Sounds not ready!");
        }

        for (int i = 0; i < stimuli.Count; i++)
        {
            yield return stimuli[i];
        }
    }

    /// <summary>
    /// Throws if the slot is still building; an index outside the slot range throws from the list
    /// indexer instead.
    /// </summary>
    public virtual IBGCStream GetClip(int index)
    {
        if (!SoundReady(index))
        {
            throw new Exception($"Sound {index} not ready!");
        }

        return stimuli[index];
    }

    /// <summary>
    /// isTarget is enumerated twice, once by Count and once by the foreach, so it must give the
    /// same sequence both times. For example, isTarget {true, false, true} with startingIndex 2
    /// clears slots 2 to 4, stores their flags and queues three builds. The method returns before
    /// the builds finish, and callers poll SoundReady or AllSoundsReady.
    /// </summary>
    public void RebuildSubset(IEnumerable<bool> isTarget, int startingIndex)
    {
        int count = isTarget.Count();

        // Flags are cleared before any work is queued, so a reader cannot take a slot's previous
        // stream as the new result.
        lock (_stimReadyLock)
        {
            for (int i = 0; i < count; i++)
            {
                stimReady[startingIndex + i] = false;
            }
        }

        int index = startingIndex;

        foreach (bool target in isTarget)
        {
            stimIsTarget[index++] = target;
        }

        cachedSafetyLimit = SettingsMenu.SafetyLimit;
        cachedClippingResponse = (ClippingResponse)SettingsMenu.GetSettingInt("ClippingResponse");

        if (BuildParallel)
        {
            // The renderer is registered with the monitor before any build is queued.
            SoundExceptionMonitor.QueueSoundForMonitoring(this);

            for (int remakeIndex = startingIndex; remakeIndex < startingIndex + count; remakeIndex++)
            {
                // BuilderInfo copies the target flag and index at queue time, so each work item
                // carries its own values rather than a shared loop variable.
                ThreadPool.QueueUserWorkItem(BuildStimulus, new BuilderInfo(this, stimIsTarget[remakeIndex], remakeIndex));
            }
        }
        else
        {
            for (int remakeIndex = startingIndex; remakeIndex < startingIndex + count; remakeIndex++)
            {
                SeriesBuildMethod(stimIsTarget[remakeIndex], remakeIndex);
            }
        }
    }

    /// <summary>
    /// Unlike BuildSet, this neither calls PrepareForBuilding nor enters the Trial phase; it only
    /// rebuilds the one slot.
    /// </summary>
    public void RebuildStimulus(bool target, int index)
    {
        RebuildSubset(new[] { target }, index);
    }

    /// <summary>
    /// Generates a full set of stimuli, according to the specified target flags
    /// </summary>
    /// <param name="isTarget">Specifies the target flags of the sound set.</param>
    public void BuildSet(IEnumerable<bool> isTarget)
    {
        // Every sound base is prepared, and the Trial phase entered, before any slot build starts,
        // since RebuildSubset queues the builds immediately.
        foreach (SoundBase soundBase in soundBases)
        {
            soundBase.PrepareForBuilding();
        }

        stimulusCollection.InitiatePhase(GenerationPhase.Trial);
        RebuildSubset(isTarget, 0);
    }

    /// <summary>
    /// State object passed through ThreadPool.QueueUserWorkItem; it is boxed as object and unboxed
    /// in BuildStimulus.
    /// </summary>
    private readonly struct BuilderInfo
    {
        public readonly StimulusCollectionRenderer stimulusCollectionRenderer;
        public readonly bool target;
        public readonly int index;

        public BuilderInfo(StimulusCollectionRenderer stimulusCollectionRenderer, bool target, int index)
        {
            this.stimulusCollectionRenderer = stimulusCollectionRenderer;
            this.target = target;
            this.index = index;
        }
    }

    /// <summary>
    /// Thread-pool callback that unpacks the boxed BuilderInfo and runs the build on the renderer
    /// it names.
    /// </summary>
    private static void BuildStimulus(object stateInfo)
    {
        BuilderInfo builderInfo = (BuilderInfo)stateInfo;

        builderInfo.stimulusCollectionRenderer.ParallelBuildMethod(builderInfo.target, builderInfo.index);
    }

    /// <summary>
    /// Runs the build on the caller's thread; like the parallel path, it queues any exception and
    /// still flags the slot ready.
    /// </summary>
    public void SeriesBuildMethod(bool target, int index)
    {
        try
        {
            BuildBuffer(target, index);
        }
        catch (Exception e)
        {
            cachedExceptions.Enqueue(e);
        }

        lock (_stimReadyLock)
        {
            stimReady[index] = true;
        }
    }

    public void ParallelBuildMethod(bool target, int index) {
        try
        {
            BuildBuffer(target, index);
        }
        catch (Exception e)
        {
            // On a pool thread an unhandled exception would end the process, so it is kept here
            // and the slot is still flagged ready so that waiters are not blocked forever. Builds
            // run on several pool threads, so the queue is locked as its readers lock it.
            lock (cachedExceptions)
            {
                cachedExceptions.Enqueue(e);
            }
        }

        // The flag is set only after BuildBuffer returns or throws, so a slot that reads as ready
        // has either its new stream stored or its exception queued.
        lock (_stimReadyLock)
        {
            stimReady[index] = true;
        }
    }

    private void BuildBuffer(bool target, int index)
    {
        // Each slot build enters the Interval phase on the shared collection before any sound base
        // builds its stream.
        stimulusCollection.InitiatePhase(GenerationPhase.Interval);
        
        // This query is lazy and is evaluated again by Count and by the foreach, so
        // UtilizesDeferredFeature is called once per pass.
        var deferredSounds = soundBases.Where(x => x.UtilizesDeferredFeature());
        // Non-deferred sound bases build their streams first; null streams are dropped before they
        // reach the adder.
        var immediateStreamAdder = new StreamAdder(soundBases.Where(x => !x.UtilizesDeferredFeature()).Select(x => x.BuildStream(target, index)).Where(x => x != null));

        if (deferredSounds.Count() != 0)
        {
            // The summed immediate streams' duration is given to each deferred sound before it
            // builds, so its stream can be sized to the rest of the interval.
            double duration = immediateStreamAdder.Duration();

            foreach (SoundBase deferredSound in deferredSounds)
            {
                deferredSound.UpdateDeferredDuration(duration);

                IBGCStream stream = deferredSound.BuildStream(target, index);
                
                if (stream != null)
                {
                    immediateStreamAdder.AddStream(stream);
                }
            }
        }

        // The chain runs transforms chosen by the target flag, then clipping monitoring, caching
        // and stereo up-channeling. The slot is assigned last, so it changes only if the whole
        // chain succeeds.
        stimuli[index] = stimulusCollection.TransformCollection.ApplyTransforms(immediateStreamAdder, target).HandleClippingMonitor().Cache().SafeStereoUpChannel();
    }

    /// <summary>
    /// Resets the stored stream before reading it for writing; a mono result is up-channeled to two
    /// channels. Only IOException is caught and logged, so other exceptions reach the caller.
    /// </summary>
    public void Save(int index, string filepath)
    {
        try
        {
            stimuli[index].Reset();

            IBGCStream writable = stimuli[index].SlowRangeFitter();

            if (writable.Channels == 1)
            {
                writable = writable.UpChannel(2);
            }

            WaveEncoding.SaveStream(filepath, writable, true);
        }
        catch (System.IO.IOException e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// An empty stimulus collection gives a blank placeholder. Both spectrogram kinds span 200 to
    /// 16000 and differ only in the last argument, -40 versus -300.
    /// </summary>
    public PlotData GenerateGraphic(int index, PlotType plotType, AudioChannel channel)
    {
        if (stimulusCollection.Stimuli.Count == 0)
        {
            return GenerateEmptyGraphic();
        }

        switch (plotType)
        {
            case PlotType.LimitedSpectrogram:
                return GetSpectrogram(200, 16000, false, index, channel, -40);
            case PlotType.Spectrogram:
                return GetSpectrogram(200, 16000, false, index, channel, -300);
            case PlotType.Waveform:
                return GetLinePlot(index, channel);
            case PlotType.Envelope:
                return RenderEnvelope(index, channel);
            case PlotType.PowerSpectralDensity:
                return GetPowerSpectralDensity(false, index, channel);
            default:
                Debug.LogError($"Unexpected PlotType: {plotType}");
                return GenerateEmptyGraphic();
        }
    }

    /// <summary>
    /// A 10 by 10 texture with every pixel set to white.
    /// </summary>
    private EmptyPlotData GenerateEmptyGraphic()
    {
        EmptyPlotData retVal = new EmptyPlotData();

        retVal.plot = new Texture2D(10, 10);

        for (int x = 0; x < 10; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                retVal.plot.SetPixel(x, y, Color.white);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Each time column of the decomposition, shifted right by xOffset, gets freqPixels rows, each
    /// colored by the interpolated value at that row's frequency. On the log axis the frequency is
    /// freqUB^r times freqLB^(1-r), a geometric interpolation. With 200 and 16000 at r = 0.5 this
    /// gives about 1789. Row 0 lands on freqLB, and the ratio never reaches 1, so freqUB itself is
    /// never sampled.
    /// </summary>
    private static void FillSpectrogram(SpectralDecomp decomp, Texture2D tex, bool linear, double freqLB, double freqUB, double minAmplitude, int xOffset, int freqPixels)
    {
        for (int sample = 0; sample < decomp.spectralValues.GetLength(0); sample++)
        {
            for (int pixel = 0; pixel < freqPixels; pixel++)
            {
                double freqRatio = (double)pixel / freqPixels;
                double frequency;

                if (linear)
                {
                    frequency = freqLB.Lerp(freqUB, freqRatio);
                }
                else
                {
                    frequency = Math.Pow(freqUB, freqRatio) * Math.Pow(freqLB, 1 - freqRatio);
                }

                tex.SetPixel(sample + xOffset, pixel, decomp.Linterp(sample, frequency).JetMapLimit(minAmplitude));
            }
        }
    }

    private PlotData GetPowerSpectralDensity(bool linear, int index, AudioChannel channel)
    {
        if (!SoundReady(index))
        {
            Debug.LogError("Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        double[] leftSpectrum = null, rightSpectrum = null;
        double minValue;
        int freqSampleCount;

        switch (channel)
        {
            case AudioChannel.Left:
                // Decompose returns a spectrum and a bound; passing 1 as the third argument
                // selects the second channel.
                leftSpectrum = PowerSpectralDensity.Decompose(stimuli[index], 12).Item1;
                minValue = leftSpectrum.Min();
                freqSampleCount = leftSpectrum.Length;
                break;
            case AudioChannel.Right:
                rightSpectrum = PowerSpectralDensity.Decompose(stimuli[index], 12, 1).Item1;
                minValue = rightSpectrum.Min();
                freqSampleCount = rightSpectrum.Length;
                break;
            case AudioChannel.Both:
                (leftSpectrum, double leftUb) = PowerSpectralDensity.Decompose(stimuli[index], 12);

                (rightSpectrum, double rightUb) = PowerSpectralDensity.Decompose(stimuli[index], 12, 1);

                // The spectrum with the smaller bound is lowered by the gap between the two
                // bounds. For example, leftUb 10 and rightUb 4 give a gap of 6, which is
                // subtracted from every right value.
                if (leftUb > rightUb)
                {
                    var diff = leftUb - rightUb;
                    for (var i = 0; i < rightSpectrum.Length; i++)
                    {
                        rightSpectrum[i] -= diff;
                    }
                }
                else if (leftUb < rightUb)
                {
                    var diff = rightUb - leftUb;
                    for (var i = 0; i < leftSpectrum.Length; i++)
                    {
                        leftSpectrum[i] -= diff;
                    }
                }

                minValue = Math.Min(leftSpectrum.Min(), rightSpectrum.Min());
                freqSampleCount = leftSpectrum.Length;
                break;
            default:
                throw new ArgumentException($"Unexpected Channel: {channel}");
        }

        // freqUB is half the sampling rate, and freqLB is that range divided by the bin count,
        // rounded down. For example, 44100 Hz with 2048 bins gives 22050 and floor(10.77) = 10.
        double freqUB = stimuli[index].SamplingRate / 2f;
        double freqLB = Math.Floor(freqUB / freqSampleCount);

        Texture2D retVal = new Texture2D(800, 800);

        // Rounds the floor down to a multiple of 10, so -47.3 becomes -50.
        minValue = 10 * Math.Floor(minValue / 10);

        // Maps minValue to row 0 and 0 to row 800, which assumes minValue is negative. With
        // minValue -50, an amplitude of -20 maps to 800 * 30 / 50 = 480.
        Func<double, int> ConvertAmplitudeToPixel = value => (int)Math.Floor(800 * ((value - minValue) / (-minValue)));
        Func<double, int> ConvertFrequencyToPixel;

        if (linear)
        {
            ConvertFrequencyToPixel = value => (int)Math.Floor(800 * ((value - freqLB) / (freqUB - freqLB)));
        }
        else
        {
            // Log frequency axis: with freqLB 10 and freqUB 22050, 100 Hz maps to floor(800 * ln
            // 10 / ln 2205), about 239.
            ConvertFrequencyToPixel = value => (int)Math.Floor(800 * (Math.Log(value / freqLB) / Math.Log(freqUB / freqLB)));
        }

        // Bin frequencies are taken from a complex spectrum of twice the bin count, matching the
        // one-sided spectra that Decompose returns.
        Func<int, double> GetFrequencyOfSample = sample => FrequencyDomain.GetComplexSampleFrequency(2 * freqSampleCount, sample);

        //Background
        for (int x = 0; x < 800; x++)
        {
            for (int y = 0; y < 800; y++)
            {
                retVal.SetPixel(x, y, Color.white);
            }
        }

        //X Axis
        for (double amp = -20; amp > minValue; amp -= 20)
        {
            int y = ConvertAmplitudeToPixel(amp);

            if (y < 0 || y >= 800)
            {
                break;
            }

            for (int x = 0; x < 800; x++)
            {
                retVal.SetPixel(x, y, Color.black);
            }
        }

        {
            int y = ConvertAmplitudeToPixel(0);
            if (y >= 0 && y < 800)
            {
                for (int x = 0; x < 800; x++)
                {
                    retVal.SetPixel(x, y, Color.black);
                }
            }
        }

        //Y Axis
        if (linear)
        {
            for (double freq = Math.Pow(10, Math.Ceiling(Math.Log10(freqLB))); freq <= freqUB; freq *= 10)
            {
                int x = ConvertFrequencyToPixel(freq);

                if (x < 0 || x > 800)
                {
                    break;
                }

                for (int y = 0; y < 800; y++)
                {
                    retVal.SetPixel(x, y, Color.black);
                }
            }
        }
        else
        {
            for (double freq = Math.Pow(10, Math.Ceiling(Math.Log10(freqLB))); freq <= freqUB; freq *= 10)
            {
                int x = ConvertFrequencyToPixel(freq);

                if (x < 0 || x > 800)
                {
                    break;
                }

                for (int y = 0; y < 800; y++)
                {
                    retVal.SetPixel(x, y, Color.black);
                }
            }
        }

        //Graph
        if (rightSpectrum != null)
        {
            int x1, x2, y1, y2;

            x2 = ConvertFrequencyToPixel(GetFrequencyOfSample(1));
            y2 = ConvertAmplitudeToPixel(rightSpectrum[1]);

            for (int sample = 2; sample < rightSpectrum.Length - 1; sample++)
            {
                x1 = x2;
                x2 = ConvertFrequencyToPixel(GetFrequencyOfSample(sample));

                y1 = y2;
                y2 = ConvertAmplitudeToPixel(rightSpectrum[sample]);

                PlotUtility.DrawLine(x1, y1, x2, y2, retVal, Color.red);
            }
        }

        if (leftSpectrum != null)
        {
            int x1, x2, y1, y2;
            x2 = ConvertFrequencyToPixel(GetFrequencyOfSample(1));
            y2 = ConvertAmplitudeToPixel(leftSpectrum[1]);

            for (int sample = 2; sample < leftSpectrum.Length - 1; sample++)
            {
                x1 = x2;
                x2 = ConvertFrequencyToPixel(GetFrequencyOfSample(sample));

                y1 = y2;
                y2 = ConvertAmplitudeToPixel(leftSpectrum[sample]);

                PlotUtility.DrawLine(x1, y1, x2, y2, retVal, Color.blue);
            }
        }

        retVal.Apply();

        // The bounds let the caller label the axes: Hz from freqLB to freqUB, and amplitude from
        // the rounded minValue up to 0.
        return new SimplePlotData()
        {
            plot = retVal,
            xBounds = new Vector2((float)freqLB, (float)freqUB),
            yBounds = new Vector2((float)minValue, 0)
        };
    }

    private PlotData GetLinePlot(int index, AudioChannel channel)
    {
        if (!SoundReady(index))
        {
            Debug.LogError("Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        Texture2D retVal = new Texture2D(800, 800);
        float[] samples;

        switch (channel)
        {
            case AudioChannel.Left:
                // Each channel option hard-clips and caches a copy, so the stored slot stream is
                // not altered by plotting.
                samples = stimuli[index].IsolateChannel(0).HardClip().Cache().Samples;
                break;
            case AudioChannel.Right:
                samples = stimuli[index].IsolateChannel(1).HardClip().Cache().Samples;
                break;
            case AudioChannel.Both:
                samples = stimuli[index].HardClip().Cache().Samples;
                break;
            default:
                throw new ArgumentException($"Unexpected Channel: {channel}");
        }

        float timeMax = (float)stimuli[index].Duration();
        float ampMax = 0;

        // ampMax ends as the largest absolute sample value, which sets the symmetric vertical
        // range.
        for (int i = 0; i < samples.Length; i++)
        {
            if (samples[i] > ampMax)
            {
                ampMax = samples[i];
            }
            else if (-samples[i] > ampMax)
            {
                ampMax = -samples[i];
            }
        }

        // Scales ±ampMax to ±half the height. For example, ampMax 0.5 gives 800, so a sample of
        // 0.25 is drawn 200 pixels above the center row 400.
        float amplitudeFactor = retVal.height / (2 * ampMax);

        //Clear the texture to white
        for (int x = 0; x < retVal.width; x++)
        {
            for (int y = 0; y < retVal.height; y++)
            {
                retVal.SetPixel(x, y, Color.white);
            }
        }

        {
            int y = retVal.height / 2;
            for (int x = 0; x < retVal.width; x++)
            {
                retVal.SetPixel(x, y, Color.black);
            }
        }

        // A single isolated channel is contiguous, so it uses stride 1; the stereo buffer is
        // interleaved, so left is read at offset 0 and right at offset 1 with stride 2.
        switch (channel)
        {
            case AudioChannel.Left:
                RenderInterwovenData(samples, stimuli[index].SamplingRate, 0, 1, amplitudeFactor, timeMax, retVal, Color.red);
                break;
            case AudioChannel.Right:
                RenderInterwovenData(samples, stimuli[index].SamplingRate, 0, 1, amplitudeFactor, timeMax, retVal, Color.blue);
                break;
            case AudioChannel.Both:
                RenderInterwovenData(samples, stimuli[index].SamplingRate, 0, 2, amplitudeFactor, timeMax, retVal, Color.red);
                RenderInterwovenData(samples, stimuli[index].SamplingRate, 1, 2, amplitudeFactor, timeMax, retVal, Color.blue);
                break;
            default:
                throw new ArgumentException($"Unexpected Channel: {channel}");
        }
        
        retVal.Apply(); 

        PlotData retData = new SimplePlotData();

        retData.plot = retVal;
        retData.xBounds = new Vector2(0, timeMax);
        retData.yBounds = new Vector2(-ampMax, ampMax);

        return retData;
    }

    /// <summary>
    /// Draws one channel of an interleaved buffer as connected line segments. Frame samp maps to x
    /// = samp * width / (rate * timeMax); at 44100 Hz and 1 s, frame 22050 lands at x = 400. Rows
    /// are measured from the center, with amplitudeFactor setting the scale.
    /// </summary>
    private static void RenderInterwovenData(float[] samples, double samplingRate, int sampleOffset, int stride, float amplitudeFactor, float timeMax, Texture2D tex, Color color)
    {
        int frameCount = samples.Length / stride;

        int x1;
        int x2 = 0;
        int y1, y2;

        y2 = (tex.height / 2) + (int)Math.Floor(amplitudeFactor * samples[sampleOffset]);

        for (int samp = 1; samp < frameCount; samp++)
        {
            x1 = x2;
            x2 = (int)Math.Floor(samp * tex.width / (samplingRate * timeMax));

            y1 = y2;
            y2 = (tex.height / 2) + (int)Math.Floor(amplitudeFactor * samples[(stride * samp) + sampleOffset]);

            PlotUtility.DrawLine(x1, y1, x2, y2, tex, color);
        }
    }

    private PlotData RenderEnvelope(int index, AudioChannel channel)
    {
        if (!SoundReady(index))
        {
            Debug.LogError("Sound wasn't ready");
            return GenerateEmptyGraphic();
        }

        Texture2D retVal = new Texture2D(800, 800);

        // The cached stream is split into its two channels, and each is turned into an analytic
        // stream and then an envelope. BuildBuffer stores every slot up-channeled to stereo, which
        // supplies the second channel.
        var leftHilbert = stimuli[index].StreamCache().Split(out IBGCStream rightStream).ToAnalyticStream().ToEnvelopeStream();
        var rightHilbert = rightStream.ToAnalyticStream().ToEnvelopeStream();

        // The two envelopes are merged back into one interleaved buffer: left at even indices,
        // right at odd ones.
        float[] samples = new StreamMergeFilter(leftHilbert, rightHilbert).HardClip().Cache().Samples;

        float timeMax = (float)stimuli[index].Duration();
        float ampMax = 0, rightAmpMax = 0;
        float yBounds;

        // Tracks each channel's peak absolute envelope value separately, so a single-channel plot
        // is scaled to its own peak.
        for (int i = 0; i < samples.Length / 2; i++)
        {
            if (samples[2 * i] > ampMax)
            {
                ampMax = samples[2 * i];
            }
            else if (samples[2 * i] < -ampMax)
            {
                ampMax = -samples[2 * i];
            }

            if (samples[(2 * i) + 1] > rightAmpMax)
            {
                rightAmpMax = samples[(2 * i) + 1];
            }
            else if (samples[(2 * i) + 1] < -rightAmpMax)
            {
                rightAmpMax = -samples[(2 * i) + 1];
            }
        }

        yBounds = channel switch
        {
            AudioChannel.Left => ampMax,
            AudioChannel.Right => rightAmpMax,
            AudioChannel.Both => Math.Max(ampMax, rightAmpMax),
            _ => throw new ArgumentException($"Unexpected Channel: {channel}"),
        };

        float amplitudeFactor = retVal.height / (2 * yBounds);

        //Clear the texture to white
        for (int x = 0; x < 800; x++)
        {
            for (int y = 0; y < 800; y++)
            {
                retVal.SetPixel(x, y, Color.white);
            }
        }

        {
            int y = 800 / 2;
            for (int x = 0; x < retVal.width; x++)
            {
                retVal.SetPixel(x, y, Color.black);
            }
        }

        // sampleWidth is the frame count, since each frame holds one left and one right value.
        int sampleWidth = samples.Length / 2;

        int center = 800 / 2,
            x1, x2, y1, y2;

        // Each envelope is drawn mirrored above and below the center row, right in red first and
        // then left in blue.
        if (channel == AudioChannel.Right || channel == AudioChannel.Both)
        {
            int offset = 1;
            x2 = 0;
            y2 = (int)Math.Floor(amplitudeFactor * samples[offset]);

            for (int i = 1; i < sampleWidth; i++)
            {
                x1 = x2;
                x2 = (int)Math.Floor(i * 800 / (stimuli[index].SamplingRate * timeMax));
                y1 = y2;
                y2 = (int)Math.Floor(amplitudeFactor * samples[(2 * i) + offset]);
                PlotUtility.DrawLine(x1, center + y1, x2, center + y2, retVal, Color.red);
                PlotUtility.DrawLine(x1, center - y1, x2, center - y2, retVal, Color.red);
            }
        }

        if (channel == AudioChannel.Left || channel == AudioChannel.Both)
        {
            int offset = 0;
            x2 = 0;
            y2 = (int)Math.Floor(amplitudeFactor * samples[offset]);

            for (int i = 1; i < sampleWidth; i++)
            {
                x1 = x2;
                x2 = (int)Math.Floor((float)i * 800 / (stimuli[index].SamplingRate * timeMax));
                y1 = y2;
                y2 = (int)Math.Floor(amplitudeFactor * samples[(2 * i) + offset]);
                PlotUtility.DrawLine(x1, center + y1, x2, center + y2, retVal, Color.blue);
                PlotUtility.DrawLine(x1, center - y1, x2, center - y2, retVal, Color.blue);
            }
        }

        retVal.Apply();

        PlotData retData = new SimplePlotData();

        retData.plot = retVal;
        retData.xBounds = new Vector2(0, timeMax);
        // Symmetric bounds match the mirrored drawing around the center row.
        retData.yBounds = new Vector2(-yBounds, yBounds);

        return retData;
    }
}
