/*
 * Declares the property groups that set up a rippled stimulus. Direction, depth, temporal rate,
 * spectral rate and lowest frequency each take a target flag so target and standard can differ.
 * The component distribution has no flag and applies to both.
 */
using BGC.Audio.Synthesis;

namespace Stimuli.STM {
    /// <summary>
    /// MAX counts the directions and is never drawn.
    /// </summary>
    public enum RippleDirection {
        Up,
        Down,
        /// <summary>
        /// Serves as the exclusive count when a direction is drawn and as the initial per-thread
        /// value, so it must stay the last member.
        /// </summary>
        MAX
    }

    [PropertyGroupTitle("Ripple Direction", "")]
    public interface IRippleDirection : IPropertyGroup {
        RippleDirection GetRippleDirection(bool target);
    }

    [PropertyGroupTitle("Modulation Depth", "")]
    public interface IModulationDepth : IPropertyGroup {
        /// <summary>Linear depth in [0, 1]: 1 is full modulation.</summary>
        double GetModulationDepth(bool target);
    }

    [PropertyGroupTitle("Temporal Modulation Rate", "")]
    public interface ITemporalModulationRate : IPropertyGroup {
        /// <summary>In Hz.</summary>
        double GetTemporalModulationRate(bool target);
    }

    [PropertyGroupTitle("Spectral Modulation Rate", "")]
    public interface ISpectralModulationRate : IPropertyGroup {
        /// <summary>In cycles per octave.</summary>
        double GetSpectralModulationRate(bool target);
    }

    [PropertyGroupTitle("Lowest Frequency", "")]
    public interface ILowestFrequency : IPropertyGroup {
        /// <summary>In Hz.</summary>
        double GetLowestFrequency(bool target);
    }

    [PropertyGroupTitle("Component Distribution", "")]
    public interface IComponentDistribution : IPropertyGroup {
        /// <summary>
        /// Returns the spacing as ChiSTMAudioClip's own enum, which ties this choice to that
        /// synthesis clip type.
        /// </summary>
        ChiSTMAudioClip.ComponentSpacing GetComponentSpacing();
        double GetFrequencySpacing();
        /// <summary>In octaves.</summary>
        double GetBandwidth();
    }
}
