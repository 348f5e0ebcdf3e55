/*
 * Declares a configurable property group that yields a single delay magnitude as a double.
 */
namespace Stimuli.Transforms.ITDInjector
{
    using UnityEngine;
    using BGC.Audio;
    using BGC.Audio.Transforms;

    [PropertyGroupTitle("Time Delay", "")]
    [PropertyGroupInfo("The magnitude of the time delay.")]
    public interface ITimeDelay : IPropertyGroup
    {
        double GetDelay();
    }
}
