// Replacement for the maker's tools library (BGC.UI.Dialogs): a dialog offering a list to pick from.
using UnityEngine;

namespace BGC.UI.Dialogs
{
    public class ModalListDialog : MonoBehaviour
    {
        /// <summary>Readies the dialog: it starts hidden.</summary>
        public void Initialize()
        {
            gameObject.SetActive(false);
        }
    }
}
