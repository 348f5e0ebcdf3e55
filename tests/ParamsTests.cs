/*
 * Unit tests for stimulus parameter groups: the defaults a new group takes from its attributes,
 * how roving values spread, JSON round trips and clones, phases reaching randomized settings, and
 * dial steps that move a linked level. Most tests start from DigitsAtControlledLevel and seed
 * randomizers with a fixed Random, so every draw repeats from run to run. A randomizer is
 * initialized before any phase is initiated. As the swipe test checks, a setting redraws on the
 * phase named by its GenerationFrequency and keeps its value through other phases.
 */
using System;
using System.Linq;
using System.Threading;
using BGC.Audio;
using LightJson.Serialization;
using Stimuli;
using Stimuli.Dial;
using Stimuli.DigitSequence;
using Xunit;
using static Stimuli.UI.InputFields;

public class ParamsTests
{
    /// <summary>
    /// Minimal property group: its AppendSelection attribute gives a new holder a
    /// RandomSwipeDirection in Direction, so the swipe test can reach it through
    /// holder.InitiatePhase without assigning it.
    /// </summary>
    private class SwipeHolder : StimulusPropertyGroup
    {
        [AppendSelection(typeof(RandomSwipeDirection))]
        public ISwipeTargetDirection Direction { get; set; }
    }

    /// <summary>
    /// One default DigitSequenceStimulus at a controlled level; the task configuration stays at its
    /// default, which the tests cast to FourInterval.
    /// </summary>
    private static AssessmentInfo DigitsAtControlledLevel()
    {
        var assessment = new AssessmentInfo { Name = "Digits" };
        assessment.StimulusCollection.Stimuli.Add(new DigitSequenceStimulus());
        assessment.StimulusCollection.TransformCollection.StimulusLevel = new ControlledStimulusLevel();
        return assessment;
    }

    [Fact]
    public void NewGroupsHoldTheAttributeDefaults()
    {
        AssessmentInfo assessment = DigitsAtControlledLevel();
        var task = (FourInterval)assessment.TaskConfiguration;
        var level = (ControlledStimulusLevel)assessment.StimulusCollection.TransformCollection.StimulusLevel;

        // Each value here comes from the attributes alone, with no setter called beforehand.
        Assert.Equal(250.0, task.InterStimulusInterval);
        Assert.Equal(500.0, task.MinimumStimulusInterval);
        Assert.IsType<FixedIntertrialInterval>(task.IntertrialInterval);
        Assert.False(assessment.TestingFeatures.GetDisplayParameters());
        Assert.True(assessment.TestingFeatures.GetDisplayFeedback());
        Assert.IsType<FixedDigitCount>(((DigitSequenceStimulus)assessment.StimulusCollection.Stimuli[0]).DigitCount);
        Assert.Equal((50.0, -20.0, 90.0), (level.BaseValue, level.Min, level.Max));
        var swipe = new RandomSwipeDirection();
        // The expected pattern is that 0 is refused and 1 to 3 are accepted for
        // GenerationFrequency, each call returning whether the value was taken.
        Assert.Equal(new[] { false, true, true, true }, new[] { 0, 1, 2, 3 }.Select(x => swipe.SetFieldValue("GenerationFrequency", x)));
        // An unaccepted Style value returns false instead of throwing.
        Assert.False(task.SetFieldValue("Style", 7));
    }

    [Fact]
    public void RovingSettingsKeepToTheirRanges()
    {
        // Digit counts rove evenly over their bounds, 2 to 4.
        var count = new RovingDigitCount { GenerationFrequency = GenerationPhase.Instance };
        // With three equally likely counts, 3000 draws give about 1000 each, so 800 to 1200 allows
        // a spread of 200 either way; seed 3 makes the result fixed.
        var random = new Random(3);
        // The factory returns the same Random on every call, so all draws share one sequence.
        count.InitializeRandomizer(() => random);
        var counts = Enumerable.Range(0, 3000).Select(_ => ((IDigitCount)count).GetDigitCount()).GroupBy(x => x).ToDictionary(x => x.Key, x => x.Count());
        Assert.Equal(new[] { 2, 3, 4 }, counts.Keys.OrderBy(x => x));
        Assert.All(counts.Values, n => Assert.InRange(n, 800, 1200));

        // A saved radial factor of a roving gap depth is read back.
        var depth = new Stimuli.GapDetection.RovingLinearGapDepth();
        // The JSON integer 3 must be read into the double property.
        depth.ReadValues(JsonReader.Parse("{\"RovingRadialFactor\": 3}").AsJsonObject);
        Assert.Equal(3.0, depth.RovingRadialFactor);
    }

    [Fact]
    public void AssessmentsSerializeReadBackAndClone()
    {
        AssessmentInfo assessment = DigitsAtControlledLevel();
        ((FourInterval)assessment.TaskConfiguration).FeedbackDuration = 125.0;
        // Compact JSON, so the comparisons below are exact string matches.
        string json = assessment.Serialize().ToString(false);

        AssessmentInfo readBack = AssessmentInfo.Deserialize(JsonReader.Parse(json).AsJsonObject);

        // Equal strings show that reading back and cloning keep every serialized field, including
        // the 125 set above.
        Assert.Equal(json, readBack.Serialize().ToString(false));
        Assert.Equal(json, assessment.Clone().Serialize().ToString(false));
        Assert.IsType<ControlledStimulusLevel>(readBack.StimulusCollection.TransformCollection.StimulusLevel);
        Assert.Equal(125.0, ((FourInterval)readBack.TaskConfiguration).FeedbackDuration);
    }

    [Fact]
    public void PhasesReachRandomizedLateralizationPerThread()
    {
        var collection = new StimulusCollection();
        // MonauralOnly means a draw yields a single side, so Both shows that no draw has been made
        // on that thread.
        var lateralization = new RandomizedLateralization { GenerationFrequency = GenerationPhase.Interval, MonauralOnly = true };
        collection.TransformCollection.Lateralization = lateralization;
        var random = new Random(7);
        collection.InitializeAllRandomizers(() => random);
        IPresentationOptions options = lateralization;

        collection.InitiatePhase(GenerationPhase.Task);
        Assert.NotEqual(AudioChannel.Both, options.GetAudioChannel());

        // Another thread has its own slot: Both until its Interval phase draws.
        (AudioChannel before, AudioChannel after) = (AudioChannel.Left, AudioChannel.Both);
        var thread = new Thread(() =>
        {
            before = options.GetAudioChannel();
            collection.InitiatePhase(GenerationPhase.Interval);
            after = options.GetAudioChannel();
        });
        thread.Start();
        // Join makes the thread's writes to before and after visible to the asserts that follow.
        thread.Join();
        Assert.Equal(AudioChannel.Both, before);
        Assert.NotEqual(AudioChannel.Both, after);
    }

    [Fact]
    public void PhasesReachRandomSwipeDirectionAtItsFrequency()
    {
        var holder = new SwipeHolder();
        var swipe = (RandomSwipeDirection)holder.Direction;
        // UpDown limits draws to Up and Down, the only two values expected at the end.
        swipe.Orientation = SwipeOrientation.UpDown;
        var random = new Random(3);
        swipe.InitializeRandomizer(() => random);
        ISwipeTargetDirection direction = swipe;

        // At Task frequency, the direction drawn at the Task phase must survive 20 Trial phases
        // unchanged.
        swipe.GenerationFrequency = GenerationPhase.Task;
        holder.InitiatePhase(GenerationPhase.Task);
        SwipeTargetDirection first = direction.GetTargetSwipeDirection();
        for (int i = 0; i < 20; i++)
        {
            holder.InitiatePhase(GenerationPhase.Trial);
            Assert.Equal(first, direction.GetTargetSwipeDirection());
        }

        swipe.GenerationFrequency = GenerationPhase.Trial;
        var seen = Enumerable.Range(0, 40).Select(_ =>
        {
            holder.InitiatePhase(GenerationPhase.Trial);
            return direction.GetTargetSwipeDirection();
        }).Distinct().OrderBy(x => x);
        Assert.Equal(new[] { SwipeTargetDirection.Up, SwipeTargetDirection.Down }.OrderBy(x => x), seen);
    }

    [Fact]
    public void DialStepsLinkedParametersWithinBounds()
    {
        AssessmentInfo assessment = DigitsAtControlledLevel();
        var dial = new DialTask();
        assessment.TaskConfiguration = dial;
        var level = (ControlledStimulusLevel)assessment.StimulusCollection.TransformCollection.StimulusLevel;
        IDialTaskParameters parameters = dial;

        // InitializeAssessment links the dial to the level, which then reads its base value of 50.
        assessment.InitializeAssessment();
        Assert.Equal(50.0, level.GetValue());

        // A step of 3 lowers the level below 50. Stepping by StepRange itself is out of bounds, so
        // valid steps lie below StepRange.
        Assert.Equal(StepStatus.Success, parameters.SetStepValue(3));
        Assert.True(level.GetValue() < 50.0);
        Assert.Equal(StepStatus.OutOfBounds, parameters.SetStepValue(dial.StepRange));

        // A step taking the level below its minimum is refused and changes nothing.
        dial.StepRange = 1000;
        double before = level.GetValue();
        Assert.Equal(StepStatus.OutOfBounds, parameters.SetStepValue(200));
        Assert.Equal(before, level.GetValue());

        // After Cleanup the dial no longer reaches the level: the step reports Success but the
        // level keeps its value.
        assessment.Cleanup();
        Assert.Equal(StepStatus.Success, parameters.SetStepValue(200));
        Assert.Equal(before, level.GetValue());
    }
}
