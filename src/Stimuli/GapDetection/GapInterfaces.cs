namespace Stimuli.GapDetection {
    [PropertyGroupTitle("Gap Depth", "")]
    public interface IGapDepth : IPropertyGroup {
        /// <summary>
        /// The amplitude gain inside the gap, in [0, 1]: 0 is a silent gap.
        /// </summary>
        double GetDepth(bool target);
    }

    [PropertyGroupTitle("Gap Duration", "")]
    public interface IGapDuration : IPropertyGroup {
        /// <summary>In seconds.</summary>
        double GetDuration(bool target);

        /// <summary>The longest duration this can return, in seconds.</summary>
        double GetMaxDuration();
    }

    [PropertyGroupTitle("Gap Position", "")]
    public interface IGapPosition : IPropertyGroup {
        /// <summary>
        /// Offset of the gap from the middle of the interval, in seconds.
        /// </summary>
        double GetOffset(bool target);
    }
}
