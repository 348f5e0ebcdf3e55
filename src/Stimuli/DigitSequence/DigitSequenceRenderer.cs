/*
 * Builds one trial of a spoken digit sequence. It takes a digit count from the stimulus settings,
 * draws that many digits from a bag holding 1 to 6, 8 and 9, and joins their clips with mono
 * silences of the inter-digit interval between them. The drawn digits stay in sequence, so
 * GetSequence, GetSequenceLength and VerifyTarget describe the buffer built last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Audio.Synthesis;
using BGC.DataStructures.Generic;
using BGC.Extensions;
namespace Stimuli.DigitSequence
{
    public class DigitSequenceRenderer : SoundBase
    {
        private readonly List<int> sequence = new List<int>();
        /// <summary>
        /// Stays -1 until the first BuildBuffer call sets it.
        /// </summary>
        private int sequenceLength = -1;
        private readonly DepletableBag<int> randomBag;

        private DigitSequenceStimulus Stimulus { get { return (stimBase as DigitSequenceStimulus); } }

        public DigitSequenceRenderer(DigitSequenceStimulus stimulus) : base(stimulus)
        {
            randomBag = new DepletableBag<int>(Randomizer);
            randomBag.Add(1);
            randomBag.Add(2);
            randomBag.Add(3);
            randomBag.Add(4);
            randomBag.Add(5);
            randomBag.Add(6);
            randomBag.Add(8);
            randomBag.Add(9);
            randomBag.AutoRefill = true;
        }

        public IEnumerable<int> GetSequence()
        {
            return sequence;
        }

        public int GetSequenceLength()
        {
            return sequenceLength;
        }

        public bool VerifyTarget(IEnumerable<int> sequence)
        {
            // Order and length must match exactly: with sequence 3, 8, 1, the answer 1, 3, 8
            // fails.
            return this.sequence.SequenceEqual(sequence);
        }

        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            sequence.Clear();
            // Resetting at the start gives each trial the full bag.
            randomBag.Reset();
            sequenceLength = Stimulus.DigitCount.GetDigitCount();
            int idi;
            if (Stimulus.MinimizeDuplication)
            {
                // Without a Reset between pops all digits come from one bag, so repeats wait until
                // it runs out and refills.
                for (int i = 0; i < sequenceLength; i++)
                {
                    sequence.Add(randomBag.PopNext());
                }
                // The shuffle runs only when the sequence is longer than the bag's Count after
                // drawing.
                if (sequenceLength > randomBag.Count)
                {
                    sequence.Shuffle(Randomizer);
                }
            }
            else
            {
                for (int i = 0; i < sequenceLength; i++)
                {
                    sequence.Add(randomBag.PopNext());
                    // Resetting after each pop makes every draw independent of earlier ones, so
                    // digits may repeat.
                    randomBag.Reset();
                }
            }
            var stim = new StreamConcatenator();
            for (int i = 0; i < sequence.Count; i++)
            {
                stim.AddStream(DigitSequenceLibrary.GetDigitClip(sequence[i]));
                if (i < sequence.Count - 1)
                {
                    // The interval is fetched in seconds for each gap and converted to samples:
                    // 0.5 s at 44100 Hz gives 22050. No gap follows the last digit, and a gap that
                    // rounds to zero samples is skipped.
                    idi = (int)Math.Round(Stimulus.SamplingRate * Stimulus.InterDigitInterval.GetDuration());
                    if (idi > 0)
                    {
                        stim.AddStream(new SilenceStream(1, idi));
                    }
                }
            }
            return stim;
        }
    }
}
