/*
 * Declares a configurable property group that yields the shift as an integer offset in whole
 * samples rather than as a time.
 */
namespace Stimuli.Transforms.ITDInjector
{
    using UnityEngine;
    using BGC.Audio;
    using BGC.Audio.Transforms;

    [PropertyGroupTitle("Sample Shift", "")]
    [PropertyGroupInfo("The magnitude of the sample shift used to create the ITD.")]
    public interface ISampleShift : IPropertyGroup
    {
        int GetSampleOffset();
    }
}
