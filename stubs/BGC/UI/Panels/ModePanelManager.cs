// Replacement for the maker's tools library (BGC.UI.Panels): shows one screen at a time (no transition animation).
using UnityEngine;

namespace BGC.UI.Panels
{
    /// <summary>How a panel change would be animated; without animations every mode shows the panel at once.</summary>
    public enum ShowPanelMode
    {
        Normal,
        PushStack,
        PopAndPush,
        PushAndPop
    }

    public class ModePanelManager : MonoBehaviour
    {
        private ModePanel currentPanel;

        /// <summary>Shows the panel at once, without a transition.</summary>
        public void ImmediatePanelSet(ModePanel panel) => SetPanelActive(panel, ShowPanelMode.Normal);

        /// <summary>
        /// The shown panel loses focus and is hidden, then the new one is shown and gains focus.
        /// A null panel only hides the shown one.
        /// </summary>
        public void SetPanelActive(ModePanel panel, ShowPanelMode mode)
        {
            if (currentPanel != null)
            {
                currentPanel.FocusLost();
                currentPanel.gameObject.SetActive(false);
            }

            currentPanel = panel;

            if (panel != null)
            {
                panel.gameObject.SetActive(true);
                panel.FocusAcquired();
            }
        }
    }
}
