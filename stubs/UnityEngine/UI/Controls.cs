// Stand-in for the engine's UI controls (UnityEngine.UI): they keep their state and fire their events when changed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = "";

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }
    }

    public class Image : Graphic
    {
    }

    public class RawImage : Graphic
    {
        [SerializeField] private Texture m_Texture;

        public Texture texture
        {
            get => m_Texture;
            set => m_Texture = value;
        }
    }

    /// <summary>A control the user can operate while it is interactable.</summary>
    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = "";

        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();

        /// <summary>Setting a different text fires onValueChanged.</summary>
        public string text
        {
            get => m_Text;
            set
            {
                value ??= "";
                // Any non-null text is stored as given here; Unity's InputField also cuts it to
                // characterLimit and filters it by content and line type before storing.
                if (m_Text != value)
                {
                    m_Text = value;
                    onValueChanged.Invoke(m_Text);
                }
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value;
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();

        /// <summary>Index of the chosen option; setting a different one (kept within the options) fires onValueChanged.</summary>
        public int value
        {
            get => m_Value;
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                {
                    return;
                }
                m_Value = Math.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options.Select(x => new OptionData(x)));
            RefreshShownValue();
        }

        /// <summary>Redraws the caption in the engine; nothing is drawn here.</summary>
        public void RefreshShownValue()
        {
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool m_IsOn;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        /// <summary>Setting a different state fires onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                // No ToggleGroup is consulted in this stub; in Unity, turning a grouped toggle on
                // turns its group's other toggles off.
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(m_IsOn);
                }
            }
        }
    }

    /// <summary>Clips its children to its rectangle while enabled.</summary>
    public class RectMask2D : MonoBehaviour
    {
    }
}
