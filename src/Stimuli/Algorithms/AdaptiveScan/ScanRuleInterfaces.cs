namespace Stimuli.Algorithms.AdaptiveScan
{
    /// <summary>Ends one scan, given the errors since the scan started.</summary>
    [PropertyGroupTitle("Scan Termination", "")]
    public interface IScanTerminationRule : IPropertyGroup
    {
        bool IsDone(int errorCount);
    }

    /// <summary>Ends the whole run early, given the scans completed so far.</summary>
    [PropertyGroupTitle("Additional Stopping Rule", "")]
    public interface IStoppingRule : IPropertyGroup
    {
        bool IsDone(int totalScans);
    }
}
