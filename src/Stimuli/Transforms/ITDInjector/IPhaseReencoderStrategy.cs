/*
 * Declares a selectable property-group strategy that turns an audio stream into a new stream,
 * given a time shift and leading channel.
 */
namespace Stimuli.Transforms.ITDInjector
{
    using BGC.Audio;

    [PropertyGroupTitle("Reencoder Strategy", "")]
    [PropertyGroupInfo("Different methods of accomplishing the Phase Reencoding.")]
    public interface IPhaseReencoderStrategy : IPropertyGroup
    {
        IBGCStream ApplyITD(IBGCStream stream, double timeShift, AudioChannel leadingChannel);
    }
}
