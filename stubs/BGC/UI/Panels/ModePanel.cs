// Replacement for the maker's tools library (BGC.UI.Panels): a screen the panel manager shows one at a time.
using UnityEngine;

namespace BGC.UI.Panels
{
    public abstract class ModePanel : MonoBehaviour
    {
        /// <summary>Called after the panel is shown.</summary>
        public virtual void FocusAcquired() { }

        /// <summary>Called before the panel is hidden.</summary>
        public virtual void FocusLost() { }
    }
}
