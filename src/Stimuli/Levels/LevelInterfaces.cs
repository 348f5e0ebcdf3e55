using BGC.Audio;

namespace Stimuli
{
    [PropertyGroupTitle("Presentation Level", "")]
    public interface IStimulusLevel : IPropertyGroup
    {
        /// <summary>The level in dB; NaN when IsDichotic.</summary>
        double GetStimulusLevel();
        bool IsDichotic();
        /// <summary>Left and right levels in dB.</summary>
        (double, double) GetStimulusLevels();
    }

    [PropertyGroupTitle("Louder Ear", "")]
    public interface ILeadingEar : IPropertyGroup
    {
        AudioChannel Channel();
    }

    [PropertyGroupTitle("Louder Ear Level", "")]
    public interface ILouderEarLevel : IPropertyGroup
    {
        /// <summary>In dB.</summary>
        double GetLevel();
    }

    [PropertyGroupTitle("Softer Ear Level", "")]
    public interface ISofterEarLevel : IPropertyGroup
    {
        /// <summary>In dB, given the louder ear's level.</summary>
        double GetLevel(double louderLevel);
    }

    [PropertyGroupTitle("Presentation", "")]
    public interface IPresentationOptions : IPropertyGroup
    {
        AudioChannel GetAudioChannel();
    }
}
