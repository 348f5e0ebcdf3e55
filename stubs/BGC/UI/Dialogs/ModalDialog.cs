// Replacement for the maker's tools library (BGC.UI.Dialogs): a message box over the screens.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BGC.UI.Dialogs
{
    public class ModalDialog : MonoBehaviour
    {
        /// <summary>Which buttons the dialog offers.</summary>
        public enum Mode
        {
            /// <summary>One button, OK.</summary>
            OK,
            /// <summary>Yes and No.</summary>
            YesNo,
            /// <summary>One button, Dismiss.</summary>
            Dismissable
        }

        /// <summary>The button pressed; None while the dialog is open.</summary>
        public enum Response
        {
            None,
            OK,
            Yes,
            No,
            Dismiss
        }

        [SerializeField] private Text titleText;
        [SerializeField] private Text bodyText;
        [SerializeField] private Button primaryButton;
        [SerializeField] private Text primaryButtonText;
        [SerializeField] private Button secondaryButton;
        [SerializeField] private Text secondaryButtonText;

        private static ModalDialog instance;

        private Response primaryResponse;
        private Response secondaryResponse;
        private Action<Response> callback;

        /// <summary>Makes this the dialog the static calls show, and hides it.</summary>
        public void Initialize()
        {
            instance = this;
            primaryButton.onClick.AddListener(() => ButtonPressed(primaryResponse));
            secondaryButton.onClick.AddListener(() => ButtonPressed(secondaryResponse));
            gameObject.SetActive(false);
        }

        /// <summary>Shows the title and body with the buttons of the mode; the callback gets the button pressed.</summary>
        public static void ShowSimpleModal(Mode mode, string title, string body, Action<Response> callback = null)
        {
            if (instance == null)
            {
                Debug.LogError($"No ModalDialog is initialized to show \"{title}\"");
                return;
            }
            instance.Show(mode, title, body, callback);
        }

        private void Show(Mode mode, string title, string body, Action<Response> callback)
        {
            titleText.text = title;
            bodyText.text = body;
            this.callback = callback;

            switch (mode)
            {
                case Mode.OK:
                    SetButtons(Response.OK, Response.None);
                    break;
                case Mode.YesNo:
                    SetButtons(Response.Yes, Response.No);
                    break;
                case Mode.Dismissable:
                    SetButtons(Response.Dismiss, Response.None);
                    break;
                default:
                    Debug.LogError($"Unexpected ModalDialog.Mode: {mode}");
                    SetButtons(Response.OK, Response.None);
                    break;
            }

            gameObject.SetActive(true);
        }

        /// <summary>Labels the buttons by their responses; a None response hides its button.</summary>
        private void SetButtons(Response primary, Response secondary)
        {
            primaryResponse = primary;
            secondaryResponse = secondary;
            SetButton(primaryButton, primaryButtonText, primary);
            SetButton(secondaryButton, secondaryButtonText, secondary);
        }

        private static void SetButton(Button button, Text label, Response response)
        {
            label.text = response.ToString();
            button.gameObject.SetActive(response != Response.None);
            label.gameObject.SetActive(response != Response.None);
        }

        private void ButtonPressed(Response response)
        {
            Action<Response> pendingCallback = callback;
            callback = null;
            gameObject.SetActive(false);
            pendingCallback?.Invoke(response);
        }
    }
}
