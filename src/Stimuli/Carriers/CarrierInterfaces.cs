using System.Collections.Generic;
using BGC.Audio;

namespace Stimuli
{
    /// <summary>
    /// Tone carriers are made of ComplexCarrierTones; Stream carriers only offer a stream.
    /// </summary>
    public enum CarrierScheme
    {
        Tone,
        Stream
    }

    [PropertyGroupTitle("Carrier", "")]
    public interface ICarrierComposition : IPropertyGroup
    {
        CarrierScheme CarrierScheme { get; }
        IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target);
        IBGCStream GetCarrierStream(bool target);
        Synthesized.IWaveform GetWaveform();
    }

    [PropertyGroupTitle("Carrier", "")]
    public interface ICarrierDistribution : IPropertyGroup
    {
        CarrierScheme CarrierScheme { get; }
        IEnumerable<ComplexCarrierTone> GetCarrierTones(bool target);
    }
}

namespace Stimuli.Synthesized
{
    [PropertyGroupTitle("Waveform", "")]
    public interface IWaveform : IPropertyGroup
    {
        IBGCStream GetStream(ComplexCarrierTone tone);
    }

    [PropertyGroupTitle("Bandwidth", "")]
    public interface IBandwidth : IPropertyGroup
    {
        /// <summary>
        /// Lower and upper edge of the band around centerFreq, in Hz.
        /// </summary>
        (double, double) GetRange(double centerFreq);
    }
}
