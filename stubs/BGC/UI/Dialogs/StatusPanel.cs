// Replacement for the maker's tools library (BGC.UI.Dialogs): a panel showing the progress of a long job.
using UnityEngine;
using UnityEngine.UI;

namespace BGC.UI.Dialogs
{
    public class StatusPanel : MonoBehaviour
    {
        [SerializeField] private Text titleText;
        [SerializeField] private Text statusText;

        public string Title
        {
            get => titleText.text;
            set => titleText.text = value;
        }

        public string Status
        {
            get => statusText.text;
            set => statusText.text = value;
        }
    }
}
