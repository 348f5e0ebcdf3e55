using BGC.Audio;

namespace Stimuli.Glide {
    /// <summary>
    /// MAX counts the directions and is never drawn.
    /// </summary>
    public enum GlideDirection {
        Up,
        Down,
        MAX
    }

    [PropertyGroupTitle("Glide Direction", "")]
    public interface IGlideDirection : IPropertyGroup {
        GlideDirection GetGlideDirection(bool target);
    }

    [PropertyGroupTitle("Frequency Change", "")]
    public interface IFrequencyChange : IPropertyGroup {
        /// <summary>
        /// The frequency the glide ends on, in Hz, starting from frequency.
        /// </summary>
        double GetFinalFrequency(double frequency, bool target, GlideDirection direction);
    }

    [PropertyGroupTitle("Frequency Change Delta", "")]
    public interface IFrequencyChangeDelta : IPropertyGroup {
        /// <summary>In Hz.</summary>
        double GetFrequencyChangeDelta(bool target);
    }

    [PropertyGroupTitle("Frequency Change Factor", "")]
    public interface IFrequencyChangeFactor : IPropertyGroup {
        /// <summary>Fractional change: 0.25 is 25 percent.</summary>
        double GetFrequencyChangeFactor(bool target);
    }

    [PropertyGroupTitle("Glide Function", "")]
    public interface IGlideFunction : IPropertyGroup {
        /// <summary>
        /// Adds the tone, gliding to finalFrequency over the buffer, into samples.
        /// </summary>
        void PopulateSamples(float[] samples, ComplexCarrierTone tone, double finalFrequency);
    }
}
