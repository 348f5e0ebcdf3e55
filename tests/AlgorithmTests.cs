/*
 * Drives each step-control algorithm through a digit-sequence assessment, with a listener function
 * standing in for the participant. The assessment's ControlledDigitCount turns the algorithm's
 * step into a number of digits. Run sets up the context, asks for trials until IsDone, and returns
 * the digit count of every trial and the output the algorithm writes under the count's OutputName.
 * The listener gets the zero-based trial index and the digit count shown, so answers can depend on
 * either. Other tests call the scripted algorithm and import scheme against a GlobalRuntimeContext
 * directly, and the dial collection algorithms through a DialTask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Scripting;
using Stimuli;
using Stimuli.Algorithms;
using Stimuli.Algorithms.AdaptiveScan;
using Stimuli.Algorithms.ConstantStimulus;
using Stimuli.Algorithms.FixedCollection;
using Stimuli.Algorithms.FixedPresentation;
using Stimuli.Algorithms.Progressive;
using Stimuli.Algorithms.Scripted;
using Stimuli.Algorithms.SimpleStaircase;
using Stimuli.Algorithms.StagedStaircase;
using Stimuli.Custom;
using Stimuli.Dial;
using Stimuli.DigitSequence;
using Xunit;

public class AlgorithmTests
{
    /// <summary>A digit-sequence assessment whose digit count (3 + step, 1..20) the algorithm controls.</summary>
    private static (AssessmentInfo, ControlledDigitCount) DigitAssessment(IAlgorithm algorithm, ITaskConfiguration task = null)
    {
        var assessment = new AssessmentInfo { Name = "Digits" };
        // When a task is supplied it replaces the default, and the algorithm argument then goes
        // unused, which is how the dial test passes null; without a task the algorithm must be an
        // IBinaryOutcomeAlgorithm or this cast throws.
        assessment.TaskConfiguration = task ?? new DigitSequenceTask { Algorithm = (IBinaryOutcomeAlgorithm)algorithm };
        var stimulus = new DigitSequenceStimulus();
        var count = new ControlledDigitCount();
        // The same ControlledDigitCount is returned to the caller, who reads the current digit
        // count from it with GetValue and the output variable's name with OutputName.
        stimulus.DigitCount = count;
        assessment.StimulusCollection.Stimuli.Add(stimulus);
        return (assessment, count);
    }

    /// <summary>
    /// Runs the assessment as the preview and the engines do, answering by the listener, and
    /// returns the digit count of each trial and the output the algorithm leaves in the context.
    /// </summary>
    private static (List<int> counts, double output) Run(IBinaryOutcomeAlgorithm algorithm, Func<int, int, bool> listener)
    {
        (AssessmentInfo assessment, ControlledDigitCount count) = DigitAssessment(algorithm);
        var context = new GlobalRuntimeContext();
        assessment.InitializeParameters(context);
        assessment.InitializeScripts(context);
        algorithm.Initialize(0.5);
        assessment.InitializeAssessment();

        var counts = new List<int>();
        // The 500-trial cap ends the loop even if IsDone never turns true; the test's own
        // assertions on the counts then decide the result.
        while (!algorithm.IsDone() && counts.Count < 500)
        {
            counts.Add(count.GetValue());
            // The count is read before SubmitTrialResult because the submission moves the step,
            // and counts.Count - 1 is the index of the trial just recorded, so the first trial is
            // 0.
            algorithm.SubmitTrialResult(listener(counts.Count - 1, count.GetValue()));
        }

        ((IControlSource)algorithm).PopulateScriptContext(context);
        return (counts, Convert.ToDouble(context.GetExistingValue(count.OutputName)));
    }

    private static int Reversals(List<int> counts)
    {
        // These are the signs of successive changes with repeats dropped; each sign change between
        // neighbouring moves is one reversal, so counts 3, 3, 4, 4, 5, 5, 6, 6, 5, 5, 6 give moves
        // +1, +1, +1, −1, +1 and two reversals.
        int[] moves = counts.Zip(counts.Skip(1), (a, b) => Math.Sign(b - a)).Where(d => d != 0).ToArray();
        return moves.Zip(moves.Skip(1), (a, b) => a != b).Count(x => x);
    }

    /// <summary>Right below six digits, wrong above, and on every other trial at six.</summary>
    private static bool Threshold(int trial, int digits) => digits < 6 || (digits == 6 && trial % 2 == 0);

    [Fact]
    public void SimpleStaircaseStepsTwoDownOneUpAndEndsAfterItsReversals()
    {
        var (counts, output) = Run(new SimpleStaircaseAlgorithm(), Threshold);

        // Traced with Threshold, two right answers at 3 raise the count to 4, and likewise to 5
        // and 6. At 6, trial 6 is right and trial 7 wrong, and that one error drops the count to
        // 5; two more right answers bring it back to 6.
        Assert.Equal(new[] { 3, 3, 4, 4, 5, 5, 6, 6, 5, 5, 6 }, counts.Take(11));
        // The eighth reversal ends it: the last trial's answer turned the staircase an eighth time.
        Assert.Equal(7, Reversals(counts));
        // The output must lie between 5 and 6, the two counts that Threshold makes always right
        // and half right.
        Assert.InRange(output, 5.0, 6.0);
    }

    [Fact]
    public void StagedStaircaseHalvesItsStepEachStage()
    {
        var (counts, output) = Run(new StagedStaircaseAlgorithm(), Threshold);

        // Two right answers at 3 raise the count by 4 to 7, and the wrong answer there drops it by
        // 4 to 3. The next two right answers raise it only by 2, to 5, the halved step.
        Assert.Equal(new[] { 3, 3, 7, 3, 3, 5 }, counts.Take(6));
        Assert.Equal(1, counts.Skip(8).Zip(counts.Skip(9), (a, b) => Math.Abs(b - a)).Max());
        Assert.InRange(output, 5.0, 6.0);
    }

    [Fact]
    public void FixedPresentationHoldsItsStepForItsTrials()
    {
        // Step 2 shows 3 + 2 = 5 digits, and every answer is wrong, so the count staying at 5 for
        // all seven trials shows that answers do not move it.
        var (counts, output) = Run(new FixedPresentationAlgorithm { Step = 2, Trials = 7 }, (t, d) => false);

        Assert.Equal(Enumerable.Repeat(5, 7), counts);
        Assert.Equal(5, output);
    }

    [Fact]
    public void ProgressiveStepsUpEachBlockAndReportsTheLastPassedStep()
    {
        // Steps 0 to 5 at two trials each give twelve trials from 3 to 8 digits. Answers are right
        // only below 6 digits, yet the run goes on through the failed blocks; the last passed
        // block shows 5 digits, the output.
        var (counts, output) = Run(new ProgressiveAlgorithm { TrialsPerStep = 2, StepSize = 1, Steps = 6 }, (t, d) => d < 6);

        Assert.Equal(new[] { 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8 }, counts);
        Assert.Equal(5, output);
    }

    [Fact]
    public void ConstantStimulusPresentsEachStepAlikeAndInterpolatesTheCrossing()
    {
        int sevens = 0;
        // Steps 0, 2, 4 and 6 show 3, 5, 7 and 9 digits. Because of the post-increment, only the
        // first of the four presentations at 7 is answered right, and 9 is never right.
        var (counts, output) = Run(new ConstantStimulusAlgorithm { FirstStep = 0, StepSpacing = 2, StepCount = 4, Repetitions = 4 },
            (t, d) => d <= 5 || (d == 7 && sevens++ == 0));

        Assert.Equal(new[] { 3, 5, 7, 9 }, counts.Distinct().OrderBy(x => x));
        // Each count appears Repetitions = 4 times, in any order. The final expectation is (1 −
        // 0.5) / (1 − 0.25) = 2/3 of the spacing 2, that is 4/3 above step 2, plus 3 digits.
        Assert.All(counts.GroupBy(x => x), g => Assert.Equal(4, g.Count()));
        // Shares 1, 1, 0.25, 0 at steps 0, 2, 4, 6: 0.5 is crossed two thirds of the way from step 2 to 4.
        Assert.Equal(3 + 2 + 4 / 3.0, output, 9);
    }

    [Fact]
    public void AdaptiveScanEndsScansByItsRulesAndRestartsBelowTheResult()
    {
        var scan = new AdaptiveScanAlgorithm
        {
            StartOffset = 2,
            ConvergenceRange = 0,
            ScanTerminationRule = new ErrorCountScanTerminationRule { Value = 2 },
            StoppingRule = new TotalScansStoppingRule { Value = 3 }
        };
        // Answers are wrong above 6 digits and on trial index 1 whatever its count. With Value 2,
        // a scan ends at its second error, and the count keeps rising after the first error.
        var (counts, output) = Run(scan, (t, d) => d <= 6 && t != 1);

        // Scan 1 errs at 4 and 7 digits (result 6), scan 2 starts two below and errs at 7 and 8.
        Assert.Equal(new[] { 3, 4, 5, 6, 7, 4, 5, 6, 7, 8 }, counts);
        Assert.Equal(6, output);

        // With no scan termination rule and every answer wrong, the single scan climbs one digit
        // per trial from 3 to the 20-digit ceiling, which is Range(3, 18).
        var endless = new AdaptiveScanAlgorithm { ScanTerminationRule = new NoScanTerminationRule(), StoppingRule = new TotalScansStoppingRule { Value = 1 } };
        var (all, _) = Run(endless, (t, d) => false);
        Assert.Equal(Enumerable.Range(3, 18), all);
    }

    [Fact]
    public void TestDurationRuleStopsOnlyOnceTheTaskTimeIsUp()
    {
        IStoppingRule minute = new TestDurationStoppingRule { Value = 1 };
        IStoppingRule none = new TestDurationStoppingRule { Value = 0 };
        Assert.True(minute.IsDone(0));

        minute.InitiatePhase(GenerationPhase.Task);
        none.InitiatePhase(GenerationPhase.Task);

        // Once the Task phase starts, Value 1 leaves time remaining, so IsDone(10) is false, while
        // Value 0 is done at once; before any phase, even Value 1 reports done.
        Assert.False(minute.IsDone(10));
        Assert.True(none.IsDone(0));
    }

    /// <summary>
    /// start comes from the caller's context; submitted is global, so the test can read it back
    /// there; step lives only in the script. A right answer adds 2 to step and a wrong one takes 1
    /// away.
    /// </summary>
    private const string HalvingScript =
        "extern int start;\n" +
        "global int submitted = 0;\n" +
        "int step = 0;\n" +
        "int Initialize(double stepFraction) { step = start; return step; }\n" +
        "int SubmitTrialResult(bool correct) { submitted++; step += correct ? 2 : -1; return step; }\n" +
        "bool IsDone() { return submitted >= 4; }\n" +
        "double GetOutputStepValue() { return step / 2.0; }";

    [Fact]
    public void ScriptedAlgorithmRunsItsScriptAgainstTheContext()
    {
        var algorithm = new ScriptedAlgorithm { Script = HalvingScript };
        (AssessmentInfo assessment, ControlledDigitCount count) = DigitAssessment(algorithm);
        var context = new GlobalRuntimeContext();
        context.DeclareVariable("start", typeof(int), 1);

        assessment.InitializeScripts(context);
        ((IBinaryOutcomeAlgorithm)algorithm).Initialize(0.5);
        assessment.InitializeAssessment();
        var counts = new List<int>();
        foreach (bool correct in new[] { true, false, true, true })
        {
            counts.Add(count.GetValue());
            algorithm.SubmitTrialResult(correct);
        }

        // From start 1, Initialize gives step 1 (4 digits). Then right gives 3 (6 digits), wrong
        // gives 2 (5), and right gives 4 (7). The final right answer makes submitted 4, so IsDone
        // is true.
        Assert.Equal(new[] { 4, 6, 5, 7 }, counts);
        Assert.True(algorithm.IsDone());
        Assert.Equal(4, context.GetExistingValue<int>("submitted"));
        var rectifier = new InputRectificationContainer();
        ((IBescriptedPropertyGroup)algorithm).UpdateStateVarRectifier(rectifier);
        // After the run, the rectifier still names start as unsatisfied, although the context
        // declared it.
        Assert.Equal(new[] { "start" }, rectifier.unsatisfiedVariables);
    }

    [Fact]
    public void ScriptedImportPicksItsFilesByScript()
    {
        var scheme = new ScriptedImportScheme
        {
            Script = "global int trial = 0;\nvoid Initialize() { trial = 10; }\nvoid NextTrial() { trial++; }\n" +
                     "string GetFilepath(bool target) { return (target ? \"T\" : \"S\") + trial + \".wav\"; }"
        };
        var context = new GlobalRuntimeContext();
        ((IBescriptedPropertyGroup)scheme).Initialize(context);

        // Initialize set trial to 10, and starting the Trial phase moves it to 11, as both file
        // names and the global read back show.
        scheme.InitiatePhase(GenerationPhase.Trial);

        Assert.Equal(("T11.wav", "S11.wav"), (((IImportScheme)scheme).GetFilepath(true), ((IImportScheme)scheme).GetFilepath(false)));
        Assert.Equal(11, context.GetExistingValue<int>("trial"));
    }

    [Fact]
    public void ScriptLackingARequiredFunctionIsRefused()
    {
        (AssessmentInfo assessment, _) = DigitAssessment(new ScriptedAlgorithm
        {
            Script = "int Initialize(double stepFraction) { return 0; }\nbool IsDone() { return true; }\ndouble GetOutputStepValue() { return 0; }"
        });
        // Assigning the incomplete script did not throw; it is refused only when InitializeScripts
        // parses it.
        var error = Assert.Throws<ScriptParsingException>(() => assessment.InitializeScripts(new GlobalRuntimeContext()));

        Assert.Equal("Script is missing required function: int SubmitTrialResult(bool correct)", error.Message);
    }

    [Fact]
    public void DialCollectionsEndAfterTheirResponsesAndReportTheirMean()
    {
        var dial = new DialTask();
        var fixedCollection = new FixedCollectionAlgorithm { Responses = 3 };
        dial.Algorithm = fixedCollection;
        (AssessmentInfo assessment, ControlledDigitCount count) = DigitAssessment(null, dial);
        var context = new GlobalRuntimeContext();
        assessment.InitializeParameters(context);
        fixedCollection.Initialize();
        assessment.InitializeAssessment();

        foreach (int step in new[] { 2, 4, 6 })
        {
            Assert.False(fixedCollection.IsDone());
            ((IDialTaskParameters)dial).SetStepValue(step);
            fixedCollection.SubmitTrialResult(step);
            // The dial goes back to its initial step for the next trial.
            Assert.Equal(fixedCollection.IsDone() ? 3 + step : 3, count.GetValue());
        }

        Assert.True(fixedCollection.IsDone());
        ((IControlSource)dial).PopulateScriptContext(context);
        // The mean response, (2 + 4 + 6) / 3 = 4, plus 3 digits gives 7.
        Assert.Equal(3 + 4.0, Convert.ToDouble(context.GetExistingValue(count.OutputName)));

        var expanding = new ExpandingCollectionAlgorithm { MinResponses = 2, MaxResponses = 5, Tolerance = 1 };
        expanding.Initialize();
        foreach (int step in new[] { 1, 5, 4 })
        {
            Assert.False(expanding.IsDone());
            expanding.SubmitTrialResult(step);
        }

        // It is not done after 1 and 5, which are four apart. It is done after 4, which lies
        // within Tolerance 1 of 5, well before MaxResponses 5.
        Assert.True(expanding.IsDone());
    }
}
