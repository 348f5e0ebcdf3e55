/*
 * Holds one track's settings for the dichotic stimulus, forwarding level-regulation queries and
 * stream processing, with the target flag, to its transform collection.
 */
using BGC.Audio;
using Stimuli.Transforms;
namespace Stimuli.DichoticSentences
{
    public class DichoticTrack : StimulusPropertyGroup, IDichoticTrack
    {
        [AppendSelection(typeof(TransformCollection))]
        public TransformCollection TrackTransforms { get; set; }

        bool IDichoticTrack.HasLevelRegulation()
        {
            return TrackTransforms.HasLevelRegulation();
        }

        IBGCStream IDichoticTrack.ApplyTransforms(IBGCStream inputStream, bool target)
        {
            return TrackTransforms.ApplyTransforms(inputStream, target);
        }
    }
}
