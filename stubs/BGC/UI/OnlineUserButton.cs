// Replacement for the maker's tools library (BGC.UI): a button in the list of participants on the device.
using System;
using UnityEngine;
using UnityEngine.UI;
using BGC.Users;

namespace BGC.UI
{
    public class OnlineUserButton : MonoBehaviour
    {
        private static readonly Color normalColor = Color.white;
        private static readonly Color highlightedColor = new Color(0.4f, 1f, 0f);

        [SerializeField] private Button button;
        [SerializeField] private Text userNameText;
        [SerializeField] private Image background;

        public string UserName { get; private set; }

        /// <summary>
        /// Shows the user and reports presses to onPressed. The button takes the user's name, so it
        /// can be found by it.
        /// </summary>
        public void Initialize(UserData userData, Action<OnlineUserButton> onPressed)
        {
            UserName = userData.UserName;
            userNameText.text = UserName;
            button.gameObject.name = UserName;
            button.onClick.AddListener(() => onPressed(this));
            SetHighlighted(false);
        }

        public void SetHighlighted(bool highlighted)
        {
            background.color = highlighted ? highlightedColor : normalColor;
        }
    }
}
