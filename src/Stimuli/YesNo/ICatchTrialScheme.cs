/*
 * Declares catch-trial settings: error text, a duration for it, and an integer from
 * GetNextCatchTrial.
 */
namespace Stimuli.YesNo
{
    using UnityEngine;

    [PropertyGroupTitle("Catch Trials", "")]
    public interface ICatchTrialScheme : IPropertyGroup
    {
        string ErrorText { get; }
        double ErrorTextDuration { get; }
        int GetNextCatchTrial();
    }
}
