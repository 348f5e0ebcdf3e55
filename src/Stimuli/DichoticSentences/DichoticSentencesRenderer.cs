/*
 * Chooses which two of six sentences play together on each trial and mixes them into one stream.
 * The constructor fills a self-refilling bag with every ordered pair of different sentences.
 * BuildBuffer draws a pair that shares neither its track A nor its track B sentence with the
 * previous trial, records it in lastTrial, and passes each sentence through its track's transforms
 * before summing them. VerifyTargets and GetTargets answer for the pair chosen by the most recent
 * BuildBuffer call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.DataStructures.Generic;
namespace Stimuli.DichoticSentences
{
    public class DichoticSentencesRenderer : SoundBase
    {
        private DichoticSentencesStimulus Stimulus { get { return (stimBase as DichoticSentencesStimulus); } }
        /// <summary>
        /// (-1, -1) matches no sentence index, so the first draw is always accepted.
        /// </summary>
        private (int trackAIndex, int trackBIndex) lastTrial = (-1, -1);

        private readonly List<(int trackAIndex, int trackBIndex)> rejects = new List<(int trackAIndex, int trackBIndex)>();
        private readonly DepletableBag<(int trackAIndex, int trackBIndex)> trialCollection;

        public DichoticSentencesRenderer(DichoticSentencesStimulus stimulus) : base(stimulus)
        {
            trialCollection = new DepletableBag<(int trackAIndex, int trackBIndex)>(Randomizer);
            // Six sentences, indices 0 to 5, give 6 × 5 = 30 ordered pairs; (2, 4) and (4, 2) are
            // distinct trials.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (i != j)
                    {
                        trialCollection.Add((i, j));
                    }
                }
            }
            trialCollection.AutoRefill = true;
        }

        public bool VerifyTargets(IEnumerable<int> responses)
        {
            // Order is ignored and extra responses are allowed: with lastTrial (2, 4), the
            // responses {4, 1, 2} pass.
            return responses.Contains(lastTrial.trackAIndex) && responses.Contains(lastTrial.trackBIndex);
        }

        public IEnumerable<int> GetTargets()
        {
            yield return lastTrial.trackAIndex;
            yield return lastTrial.trackBIndex;
        }


        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            rejects.Clear();
            var test = trialCollection.PopNext();
            // Draws again while the pair repeats the last track A or track B sentence; if the bag
            // empties, the last drawn pair is used even if it repeats.
            while (trialCollection.Count > 0 && (test.trackAIndex == lastTrial.trackAIndex || test.trackBIndex == lastTrial.trackBIndex))
            {
                rejects.Add(test);
                test = trialCollection.PopNext();
            }
            lastTrial = test;
            if (rejects.Count > 0)
            {
                // Reset the rejects, so they can be randomly selected.
                foreach (var reject in rejects)
                {
                    trialCollection.ReplenishValue(reject);
                }
                rejects.Clear();
            }
            var a = Stimulus.TrackAProperties.ApplyTransforms(
                DichoticSentencesLibrary.GetSentenceTrack(test.trackAIndex),target);
            var b = Stimulus.TrackBProperties.ApplyTransforms(
                DichoticSentencesLibrary.GetSentenceTrack(test.trackBIndex),target);
            // Both processed tracks are added together into a single stream.
            return new StreamAdder(a, b);
        }
    }
}
