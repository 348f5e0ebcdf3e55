using System.Collections.Generic;
using System.Linq;
using BGC.Audio;
using BGC.Audio.Filters;
using BGC.Extensions;

namespace Stimuli.SpatialRelease
{
    public class SpatialReleaseRenderer : SoundBase
    {
        private SpatialReleaseStimulus Stimulus { get { return stimBase as SpatialReleaseStimulus; } }

        /// <summary>
        /// The last built target phrase: what the CRM grid scores the response against.
        /// Call sign and colour are 0-based indices into SpatialReleaseLibrary.CallSigns and Colors;
        /// the number is the spoken one, 1 to 8.
        /// </summary>
        public Talker TargetTalker { get; private set; }
        public int TargetCallSign { get; private set; } = -1;
        public int TargetColor { get; private set; } = -1;
        public int TargetNumber { get; private set; } = -1;

        public SpatialReleaseRenderer(SpatialReleaseStimulus stimulus) : base(stimulus) { }

        public bool VerifyTarget(int color, int number)
        {
            return color == TargetColor && number == TargetNumber;
        }

        /// <summary>
        /// The two maskers are other talkers saying other call signs, colours and numbers than the
        /// target and each other.
        /// </summary>
        protected override IBGCStream BuildBuffer(bool target, int index)
        {
            List<Talker> talkers = System.Enum.GetValues(typeof(Talker)).Cast<Talker>()
                .Where(x => x != Stimulus.TargetTalker).ToList();
            List<int> callSigns = Enumerable.Range(0, SpatialReleaseLibrary.CallSigns.Length)
                .Where(x => x != Stimulus.CallSign).ToList();
            List<int> colors = Enumerable.Range(0, SpatialReleaseLibrary.Colors.Length).ToList();
            List<int> numbers = Enumerable.Range(1, SpatialReleaseLibrary.NumberCount).ToList();
            talkers.Shuffle(Randomizer);
            callSigns.Shuffle(Randomizer);
            colors.Shuffle(Randomizer);
            numbers.Shuffle(Randomizer);

            TargetTalker = Stimulus.TargetTalker;
            TargetCallSign = Stimulus.CallSign;
            TargetColor = colors[0];
            TargetNumber = numbers[0];

            return new StreamAdder(
                Stimulus.TargetTrack.ApplyTransforms(
                    SpatialReleaseLibrary.GetPhrase(TargetTalker, TargetCallSign, TargetColor, TargetNumber), target),
                Stimulus.MaskerTrackA.ApplyTransforms(
                    SpatialReleaseLibrary.GetPhrase(talkers[0], callSigns[0], colors[1], numbers[1]), target),
                Stimulus.MaskerTrackB.ApplyTransforms(
                    SpatialReleaseLibrary.GetPhrase(talkers[1], callSigns[1], colors[2], numbers[2]), target));
        }
    }
}
