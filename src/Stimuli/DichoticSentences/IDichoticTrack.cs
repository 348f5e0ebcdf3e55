/*
 * A dichotic track reports whether it regulates level and transforms a stream for the target or
 * standard interval.
 */
using BGC.Audio;

namespace Stimuli.DichoticSentences
{
    public interface IDichoticTrack : IPropertyGroup
    {
        bool HasLevelRegulation();
        IBGCStream ApplyTransforms(IBGCStream inputStream, bool target);
    }
}
