// Replacement for the maker's tools library (BGC.UI): the form that creates a participant through the study server.
using System;
using UnityEngine;
using UnityEngine.UI;
using LightJson;
using BGC.UI.Dialogs;
using BGC.Web;

namespace BGC.UI
{
    /// <summary>
    /// A form in the scene (created active; it hides itself in Awake) asking for the new user's name
    /// and the code of the study the user joins.
    /// </summary>
    public class CreateUserMenu : MonoBehaviour
    {
        [SerializeField] private InputField userNameInput;
        [SerializeField] private InputField studyCodeInput;
        [SerializeField] private Button createButton;
        [SerializeField] private Button cancelButton;
        [SerializeField] private Text messageText;

        private static CreateUserMenu instance;

        private StatusPanel statusPanel;
        private string gameName;
        private Func<string, JsonObject, bool> userCreated;

        private void Awake()
        {
            instance = this;
            createButton.onClick.AddListener(CreatePressed);
            cancelButton.onClick.AddListener(() => gameObject.SetActive(false));
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Asks for a user name and a study code, has the study server create the user of the study for
        /// the game, and hands the name and the server's data on the user to userCreated (which returns false on failure).
        /// </summary>
        public static void OnlineOnly(StatusPanel statusPanel, string gameName, Func<string, JsonObject, bool> userCreated)
        {
            if (instance == null)
            {
                Debug.LogError("No CreateUserMenu is in the scene");
                return;
            }

            instance.statusPanel = statusPanel;
            instance.gameName = gameName;
            instance.userCreated = userCreated;
            instance.userNameInput.text = "";
            instance.studyCodeInput.text = "";
            instance.messageText.text = "Enter the new user's ID and the study code";
            instance.gameObject.SetActive(true);
        }

        private async void CreatePressed()
        {
            string userName = userNameInput.text.Trim();
            if (userName.Length == 0)
            {
                messageText.text = "The user ID may not be empty";
                return;
            }

            string studyCode = studyCodeInput.text.Trim();
            if (studyCode.Length == 0)
            {
                messageText.text = "The study code may not be empty";
                return;
            }

            gameObject.SetActive(false);
            statusPanel.gameObject.SetActive(true);
            statusPanel.Title = "Creating User";
            statusPanel.Status = userName;

            JsonObject serverData;
            try
            {
                serverData = await AWSServer.CreateUser(gameName, userName, studyCode);
            }
            catch (Exception e)
            {
                statusPanel.gameObject.SetActive(false);
                ModalDialog.ShowSimpleModal(ModalDialog.Mode.Dismissable, "User Creation Error", e.Message);
                return;
            }

            statusPanel.gameObject.SetActive(false);
            userCreated(userName, serverData);
        }
    }
}
