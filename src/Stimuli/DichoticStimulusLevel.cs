/*
 * Builds a per-ear level pair ordered (left, right). The louder ear's level is fetched first, the
 * softer ear's level is derived from it, and the leading ear decides which slot each goes into.
 * The single-level accessor returns NaN, so per-ear numbers come only from GetStimulusLevels.
 */
using BGC.Audio;
using Stimuli.Transforms;
using UnityEngine;

namespace Stimuli
{
    [PropertyChoiceTitle("Dichotic Level")]
    public class DichoticStimulusLevel : StimulusPropertyGroup, IStimulusLevel
    {
        [PropertyGroupTitle("Louder Ear", "")]
        [AppendSelection(typeof(LeftLeadingEar), typeof(RightLeadingEar), typeof(RandomLeadingEar))]
        public ILeadingEar LeadingEar { get; set; }

        [AppendSelection(typeof(FixedLouderEarLevel), typeof(RovingLouderEarLevel), typeof(ControlledLouderEarLevel))]
        public ILouderEarLevel LouderEarLevel { get; set; }

        [AppendSelection(typeof(RatioSofterEarLevel), typeof(FixedSofterEarLevel), typeof(DisabledSofterEarLevel), typeof(RovingSofterEarLevel), typeof(ControlledSofterEarLevel))]
        public ISofterEarLevel SofterEarLevel { get; set; }            

        double IStimulusLevel.GetStimulusLevel()
            => double.NaN;

        bool IStimulusLevel.IsDichotic()
            => true;

        (double, double) IStimulusLevel.GetStimulusLevels()
        {
            var louder = LouderEarLevel.GetLevel();
            // Takes the louder level as input, so the louder level has to be fetched first.
            var softer = SofterEarLevel.GetLevel(louder);
            var channel = LeadingEar.Channel();

            // Example: louder 60 and softer 50 with Right leading yields (50, 60). An unexpected
            // channel is logged, and both ears get the louder level.
            switch (channel)
            {
                case AudioChannel.Left:
                    return (louder, softer);

                case AudioChannel.Right:
                    return (softer, louder);

                default:
                    Debug.LogError($"Unexpected AudioChannel: {channel}");
                    return (louder, louder);
            }
        }
    }
}
