using System;
using System.Collections.Generic;
using BGC.Audio;
using Stimuli.Transforms;

namespace Stimuli
{
    /// <summary>
    /// The stimuli presented together in each interval, summed, then passed through the
    /// collection's transforms (level and lateralization).
    /// </summary>
    public class StimulusCollection : StimulusPropertyGroup
    {
        [AppendSelection(typeof(DigitSequence.DigitSequenceStimulus),
                         typeof(DichoticSentences.DichoticSentencesStimulus),
                         typeof(SpatialRelease.SpatialReleaseStimulus),
                         typeof(Glide.GlideStimulus),
                         typeof(FM.FrequencyModulationStimulus),
                         typeof(GapDetection.GapDetectionStimulus),
                         typeof(STM.ChiSTMStimulus),
                         typeof(Custom.CustomImportStimulus))]
        public List<StimulusBase> Stimuli { get; set; }

        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TransformCollection { get; set; }

        /// <summary>
        /// A renderer with a slot per sound of a trial of the assessment's task: four for the
        /// four-interval tasks, three for the three-interval task, two (reference and comparison)
        /// for the swipe task, one otherwise.
        /// </summary>
        public StimulusCollectionRenderer ConstructSound()
        {
            int soundCount = (ParentGroup as AssessmentInfo)?.TaskType switch
            {
                TaskType._4I2A or TaskType._4I2C => 4,
                TaskType._3I2A => 3,
                TaskType.REABX => 2,
                _ => 1
            };

            return new StimulusCollectionRenderer(this, soundCount);
        }

        /// <summary>Every randomizing group below draws from the source, e.g. one System.Random per thread.</summary>
        public void InitializeAllRandomizers(Func<Random> randomizerSource)
        {
            foreach (RandomizingStimulusPropertyGroup group in GetAll<RandomizingStimulusPropertyGroup>())
            {
                group.InitializeRandomizer(randomizerSource);
            }
        }
    }

    public abstract class StimulusBase : StimulusPropertyGroup
    {
        public double SamplingRate => 44100.0;

        public int Channels => 2;

        public abstract SoundBase ConstructSound();

        /// <summary>Whether the downloadable modules this stimulus plays are present.</summary>
        public virtual bool GetHasRequiredModules() => true;

        /// <summary>Whether the stimulus sets its own presentation level.</summary>
        public virtual bool HasLevelRegulation() => false;
    }

    /// <summary>Builds the streams of one stimulus, one per interval.</summary>
    public abstract class SoundBase
    {
        protected readonly StimulusBase stimBase;

        protected SoundBase(StimulusBase stimBase)
        {
            this.stimBase = stimBase;
        }

        /// <summary>Thread-safe, since intervals are built in parallel.</summary>
        protected Random Randomizer => Random.Shared;

        protected abstract IBGCStream BuildBuffer(bool target, int index);

        public virtual IBGCStream BuildStream(bool target, int index) => BuildBuffer(target, index);

        /// <summary>Called before each set of intervals is built.</summary>
        public virtual void PrepareForBuilding() { }

        /// <summary>
        /// A deferred sound is built after the others, sized by UpdateDeferredDuration to their
        /// summed duration.
        /// </summary>
        public virtual bool UtilizesDeferredFeature() => false;

        public virtual void UpdateDeferredDuration(double duration) { }
    }
}
