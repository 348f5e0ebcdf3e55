namespace Stimuli.FM {
    /// <summary>
    /// What one ear plays: nothing, the reference modulation, or the interval's modulation
    /// (inverted in phase for InverseModulated).
    /// </summary>
    public enum FMBehavior {
        Silence,
        Reference,
        Modulated,
        InverseModulated
    }

    public enum FMBothEarsModulation {
        Inverted,
        Diotic
    }

    public enum FMOtherEar {
        Reference,
        Silence
    }

    [PropertyGroupTitle("Modulation Presentation", "")]
    public interface IModulationPresentation : IPropertyGroup {
        /// <summary>
        /// One behaviour per ear, left first.
        /// </summary>
        FMBehavior[] GetBehavior();
    }

    [PropertyGroupTitle("Modulation Rate", "")]
    public interface IFrequencyModulationRate : IPropertyGroup {
        /// <summary>In Hz.</summary>
        double GetFrequencyModulationRate(bool target);
    }

    [PropertyGroupTitle("Modulation Range", "")]
    public interface IFrequencyModulationRange : IPropertyGroup {
        /// <summary>In Hz.</summary>
        double GetFrequencyModulationRange(bool target);
    }
}
