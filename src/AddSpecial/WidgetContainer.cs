/*
 * Wraps each row of a settings editor in a container that keeps the row's values in plain fields
 * and builds its Unity UI objects only when first asked. GetSettingWidget calls the subclass's
 * CreateSettingWidget, which assigns settingWidget and records the controls it creates, then
 * parents the result under WidgetPool.pool. Property setters store the value and also push it to
 * the live control when one exists, so values can be set before or after the row is built. User
 * edits flow back into the same fields through the onEndEdit or onValueChanged callbacks.
 * Obliterate destroys the row so that the next GetSettingWidget rebuilds it from the stored
 * values.
 */
using BGC.Audio.Visualization;
using BGC.Scripting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace AddSpecial
{
    /// <summary>
    /// Base for the lazily built setting rows; subclasses supply only CreateSettingWidget and their
    /// own backing fields.
    /// </summary>
    public abstract class WidgetContainer
    {
        /// <summary>
        /// Root of the built row; it is null until the first GetSettingWidget or GetButton call,
        /// and null again after Obliterate.
        /// </summary>
        protected GameObject settingWidget;

        /// <summary>
        /// Must assign settingWidget, because GetSettingWidget reparents it right after this call
        /// and would throw on null.
        /// </summary>
        protected abstract void CreateSettingWidget();

        public GameObject GetSettingWidget()
        {
            // Unity's overloaded equality also reports a destroyed GameObject as null, so a row
            // that was destroyed elsewhere is rebuilt here too.
            if (settingWidget == null)
            {
                CreateSettingWidget();
                // worldPositionStays is false, so the row keeps its local layout values instead of
                // being adjusted to hold its world position under the pool.
                settingWidget.transform.SetParent(WidgetPool.pool, false);
            }

            return settingWidget;
        }

        /// <summary>
        /// Destroys the built row, if there is one; the stored values survive, so a later
        /// GetSettingWidget can rebuild it.
        /// </summary>
        public void Obliterate()
        {
            if(settingWidget != null)
            {
                Object.Destroy(settingWidget);
                // Object.Destroy only takes effect at the end of the frame, but clearing the field
                // makes the row count as unbuilt immediately.
                settingWidget = null;
            }
        }
    }

    /// <summary>
    /// Row with a right-aligned label and a decimal-number input that edits Key.
    /// </summary>
    public class KeyWidgetContainer : WidgetContainer
	{
		readonly string label;
		InputField keyInput;
		string key;
		public string Key
		{
			get
			{
				return key;
			}
			// The value is stored first, so it survives even when no input exists yet and is used
			// when the row is later built.
			set
			{
				key = value;
				if (keyInput != null)
					keyInput.text = value;
			}
		}

		public KeyWidgetContainer(string label, string defaultKey)
		{
			this.label = label;
			this.key = defaultKey;
		}

		protected override void CreateSettingWidget()
		{
			settingWidget = WidgetFactory.GetContainerWidget(
				WidgetFactory.ContainerConfig.Config_AddSpecial_OptionDelete,
				elements: 3);
			Text labelText = WidgetFactory.CreateLabelWidget(settingWidget,
					label,
					WidgetFactory.TextItemFormattingOptions.None,
					alignment: TextAnchor.MiddleRight)
				.GetComponent<Text>();
			// The DecimalNumber content type limits typing to decimal numbers, and the input
			// starts from the stored Key.
			keyInput = WidgetFactory.CreateInputFieldWidget(settingWidget,
					Key,
					formattingOptions: WidgetFactory.EditorWidgetFormattingOptions._ThemeType_Bit_0,
					contentType: InputField.ContentType.DecimalNumber,
					onEndEdit: SubmitKey)
				.GetComponent<InputField>();
		}

		/// <summary>
		/// Runs when editing ends and writes only the backing field; going through Key would push
		/// the same text back into the input.
		/// </summary>
		void SubmitKey(string input)
		{
			key = input;
		}
	}

	/// <summary>
	/// Row with a button, an editable label and a decimal key input whose theme depends on KeyType.
	/// </summary>
	public class LKBWidgetContainer : WidgetContainer
	{
		private string _label;
		Type _type;
		private string _key;
		private string _buttonText;
		InputField labelInput;
		InputField keyInput;
		Button button;

		public string Label
		{
			get
			{
				return _label;
			}

			set
			{
				_label = value;
				if (labelInput != null)
					labelInput.text = value;
			}
		}

		/// <summary>
		/// Chooses the key input's theme: int, double, bool and string get _ThemeType_Bit_0,
		/// List&lt;PlotPoint&gt; gets _ThemeType_Bit_1, and any other type only logs an error and
		/// keeps the current theme.
		/// </summary>
		public Type KeyType
		{
			get
			{
				return _type;
			}

			set
			{
				_type = value;
				if (keyInput != null)
				{
					if (KeyType == typeof(int) || KeyType == typeof(double) || KeyType == typeof(bool) || KeyType == typeof(string))
						WidgetFactory.UpdateInputFieldFormattingOptions(keyInput.gameObject, WidgetFactory.EditorWidgetFormattingOptions._ThemeType_Bit_0);
					else if (KeyType == typeof(List<PlotPoint>))
						WidgetFactory.UpdateInputFieldFormattingOptions(keyInput.gameObject, WidgetFactory.EditorWidgetFormattingOptions._ThemeType_Bit_1);
					else
						Debug.LogError(string.Format("Unexpected KeyType: {0}", KeyType));
				}
			}
		}

		public string Key
		{
			get
			{
				return _key;
			}

			set
			{
				_key = value;
				if (keyInput != null)
					keyInput.text = value;
			}
		}

		public string ButtonText
		{
			get
			{
				return _buttonText;
			}
			set
			{
				_buttonText = value;
				if (button != null)
					button.GetComponentInChildren<Text>().text = _buttonText;
			}
		}

		/// <summary>
		/// keyType defaults to double when it is omitted or null.
		/// </summary>
		public LKBWidgetContainer(string defaultLabel, string defaultKey, string buttonText, Type keyType = null)
		{
			_label = defaultLabel;
			_key = defaultKey;
			if(keyType == null) {
				keyType = typeof(double);
			}
			// This goes through the setter, but keyInput is still null here, so only _type is set.
			KeyType = keyType;
			_buttonText = buttonText;
		}

		protected override void CreateSettingWidget()
		{
			settingWidget = WidgetFactory.GetContainerWidget(
				WidgetFactory.ContainerConfig.Config_AddSpecial_OptionDelete,
				elements: 3);
			// The button is created first, ahead of the two inputs, and GetButton lets callers
			// reach it.
			button = WidgetFactory.CreateButtonWidget(settingWidget,
					ButtonText,
					formattingOptions: WidgetFactory.ButtonFormattingOptions.ThemeType_DeleteButton,
					additionalConfig: WidgetFactory.ContainerConfig.Small_Element_0| WidgetFactory.ContainerConfig.Spacing_Internal|WidgetFactory.ContainerConfig._Spacing_Bit_0 | WidgetFactory.ContainerConfig._Height_Bit_2 | WidgetFactory.ContainerConfig._Smallness_Bit_0 | WidgetFactory.ContainerConfig._Smallness_Bit_1 | WidgetFactory.ContainerConfig._Squeeze_Y_Bit_1
					)
				.GetComponent<Button>();
			// The label input uses the default formatting and content type, so any text is
			// accepted.
			labelInput = WidgetFactory.CreateInputFieldWidget(settingWidget,
					Label,
					onEndEdit: SubmitLabel)
				.GetComponent<InputField>();
			// Uses the same theme choice as the KeyType setter, except that an unexpected type
			// falls back to _ThemeType_Bit_0 without logging.
			var theme = WidgetFactory.EditorWidgetFormattingOptions._ThemeType_Bit_0;
			if (KeyType == typeof(List<PlotPoint>))
				theme = WidgetFactory.EditorWidgetFormattingOptions._ThemeType_Bit_1;
			// The content type is DecimalNumber whatever KeyType is.
			keyInput = WidgetFactory.CreateInputFieldWidget(settingWidget,
					Key,
					formattingOptions: theme,
					contentType: InputField.ContentType.DecimalNumber,
					onEndEdit: SubmitKey)
				.GetComponent<InputField>();
		}

		/// <summary>
		/// The editing callbacks write only the backing fields and leave the input text untouched.
		/// </summary>
		void SubmitLabel(string input)
		{
			_label = input;
		}

		void SubmitKey(string input)
		{
			_key = input;
		}

		/// <summary>
		/// Builds the row on demand when no button exists yet. That path calls CreateSettingWidget
		/// directly, so the row is not parented under WidgetPool.pool, and a later GetSettingWidget
		/// sees settingWidget already set and returns it as it is.
		/// </summary>
		public Button GetButton()
		{
			if(button == null)
			{
				CreateSettingWidget();
			}
			return button;
		}
	}

    /// <summary>
    /// Row with a button and a centred header text that cannot be edited.
    /// </summary>
    public class InputWidgetHeaderContainer : WidgetContainer
    {
        string _text;
        string _buttonText;
        Text header;
        Button button;

        public string Text
        {
            get { return _text; }
            set 
            {
                _text = value;
                if (header != null)
                    header.text = value;
            }
        }

        public string ButtonText
        {
            get
            {
                return _buttonText;
            }
            set
            {
                _buttonText = value;
                if (button != null)
                    button.GetComponentInChildren<Text>().text = _buttonText;
            }
        }

        public InputWidgetHeaderContainer(string text, string buttonText)
        {
            this._text = text;
            this._buttonText = buttonText;
        }

        protected override void CreateSettingWidget()
        {
            settingWidget = WidgetFactory.GetContainerWidget(
                WidgetFactory.ContainerConfig.Config_AddSpecial_OptionDelete,
                elements: 2
            );
			button = WidgetFactory.CreateButtonWidget(settingWidget,
					ButtonText,
					formattingOptions: WidgetFactory.ButtonFormattingOptions.ThemeType_DeleteButton,
					additionalConfig: WidgetFactory.ContainerConfig.Small_Element_0 | WidgetFactory.ContainerConfig.Spacing_Internal | WidgetFactory.ContainerConfig._Spacing_Bit_0 | WidgetFactory.ContainerConfig._Height_Bit_2 | WidgetFactory.ContainerConfig._Smallness_Bit_0 | WidgetFactory.ContainerConfig._Smallness_Bit_1 | WidgetFactory.ContainerConfig._Squeeze_Y_Bit_1
					)
				.GetComponent<Button>();
			// The header is a plain Text with no callback, so its content changes only through the
			// Text setter.
			header = WidgetFactory.CreateLabelWidget(settingWidget,
                    Text,
                    WidgetFactory.TextItemFormattingOptions.None,
                    TextAnchor.MiddleCenter,
                    WidgetFactory.ContainerConfig.None,
                    0,
                    1)
                .GetComponent<Text>();
        }

        /// <summary>
        /// Builds on demand the same way as LKBWidgetContainer.GetButton, which also skips the pool
        /// parenting done by GetSettingWidget.
        /// </summary>
        public Button GetButton()
        {
            if (button == null)
            {
                CreateSettingWidget();
            }
            return button;
        }
    }

    /// <summary>
    /// Row with a single control, a TMP script editor sized to a fixed height.
    /// </summary>
    public class ScriptInputWidgetContainer : WidgetContainer
    {
        string _text;
        readonly float height;
        TMP_InputField scriptInput;
        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (scriptInput != null)
                    scriptInput.text = value;
            }
        }

        /// <summary>
        /// height is in the RectTransform's units, with 800 as the default.
        /// </summary>
        public ScriptInputWidgetContainer(string text, float height = 800f)
        {
            this._text = text;
            this.height = height;
        }

        protected override void CreateSettingWidget()
        {
            settingWidget = WidgetFactory.GetContainerWidget(
                WidgetFactory.ContainerConfig.Height_Mask,
                elements: 1
            );
            // A zero width delta leaves the width to the anchors, while the y component fixes the
            // row's height.
            settingWidget.GetComponent<RectTransform>().sizeDelta = new Vector2(0, height);
            scriptInput = WidgetFactory.CreateScriptInputFieldWidget(settingWidget,
                    Text,
                    onEndEdit: SubmitText)
                .GetComponent<TMP_InputField>();
        }

        void SubmitText(string input)
        {
            _text = input;
        }
    }

    /// <summary>
    /// Same layout as ScriptInputWidgetContainer, but it uses the large plain text input and a
    /// default height of 400.
    /// </summary>
    public class InputWidgetContainer : WidgetContainer
    {
        string _text;
        readonly float height;
        TMP_InputField textInput;
        public string Text
        {
            get { return _text; }
            set 
            {
                _text = value;
                if (textInput != null)
                    textInput.text = value;
            }
        }

        public InputWidgetContainer(string text, float height = 400f)
        {
            this._text = text;
            this.height = height;
        }

        protected override void CreateSettingWidget()
        {
            settingWidget = WidgetFactory.GetContainerWidget(
                WidgetFactory.ContainerConfig.Height_Mask,
                elements: 1
            );
			settingWidget.GetComponent<RectTransform>().sizeDelta = new Vector2(0, height);
			textInput = WidgetFactory.CreateLargeInputFieldWidget(settingWidget,
                    Text,
                    onEndEdit: SubmitText)
                .GetComponent<TMP_InputField>();
        }

        void SubmitText(string input)
        {
            _text = input;
        }
    }

    /// <summary>
    /// Row with a right-aligned label and a toggle bound to Toggled.
    /// </summary>
    public class LTWidgetContainer : WidgetContainer
    {
        string _label;
        bool _toggled;
        Text labelText;
        Toggle toggleButton;

        public string Label
        {
            get { return _label; }
            set 
            {
                _label = value;
                if (labelText != null)
                    labelText.text = value;
            }
        }

        public bool Toggled
        {
            get { return _toggled; }
            set 
            {
                _toggled = value;
                if (toggleButton != null)
                    toggleButton.isOn = value;
            }
        }

        public LTWidgetContainer(string defaultLabel, bool value)
        {
            this._label = defaultLabel;
            this._toggled = value;
        }

        protected override void CreateSettingWidget()
        {
            settingWidget = WidgetFactory.GetContainerWidget(
                WidgetFactory.ContainerConfig.Config_Normal_Even,
                elements: 2);
            labelText = WidgetFactory.CreateLabelWidget(settingWidget,
                    Label,
                    alignment: TextAnchor.MiddleRight)
                .GetComponent<Text>();
            // The toggle starts from _toggled, and user changes arrive through SetToggled.
            toggleButton = WidgetFactory.CreateToggleWidget(settingWidget,
                    _toggled,
                    onValueChanged: SetToggled)
                .GetComponent<Toggle>();
        }

        /// <summary>
        /// This goes through Toggled, so toggleButton.isOn is written back with the value it
        /// already has; Toggle ignores an unchanged isOn, so the callback is not re-entered.
        /// </summary>
        void SetToggled(bool value)
        {
            Toggled = value;
        }
    }

    /// <summary>
    /// Row with a label and a free-text input; Text defaults to "Break" when no default is given.
    /// </summary>
    public class StringWidgetContainer : WidgetContainer
    {
        private string _label;
        private string _text;
        private InputField stringInput;
        private Text labelText;

        public string Label
		{
			get
			{
                return _label;
			}
			set
			{
                _label = value;
                if(labelText != null)
                {
                    labelText.text = _label;
                }
			}
		}


        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                if (stringInput != null)
                    stringInput.text = value;
            }
        }

        public StringWidgetContainer(string label, string defaultText = "Break")
        {
            this._label = label;
            this._text = defaultText;
        }

        protected override void CreateSettingWidget()
        {
            settingWidget = WidgetFactory.GetContainerWidget(
                WidgetFactory.ContainerConfig.Config_Normal_Even,
                elements: 2
                );
            labelText = WidgetFactory.CreateLabelWidget(settingWidget,
                    Label,
                    alignment: TextAnchor.MiddleRight)
                .GetComponent<Text>();
            stringInput = WidgetFactory.CreateInputFieldWidget(settingWidget,
                    Text,
                    onEndEdit: SubmitEntry)
                .GetComponent<InputField>();
        }

        /// <summary>
        /// Stores the text only when editing ends, so Text does not change while the user is still
        /// typing.
        /// </summary>
        void SubmitEntry(string input)
        {
            _text = input;
        }
    }

    /// <summary>
    /// Row with a label and a dropdown whose options match choices index for index. It keeps the
    /// selected index and passes user changes to an optional callback.
    /// </summary>
    public class DropdownContainer : WidgetContainer
    {
        string _label;
        /// <summary>
        /// A private copy of the options; some entries may carry an appended " (Invalid)" marker.
        /// </summary>
        List<string> choices;
        int currentIndex;
        Text labelText;
        Dropdown dropdown;
        readonly Action<int> onValueChanged;

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                _label = value;
                if (labelText != null)
                {
                    labelText.text = _label;
                }
            }
        }

        /// <summary>
        /// Throws when choices is empty, because currentIndex is then 0 and out of range.
        /// </summary>
        public string CurrentText
        {
            get
            {
                return choices[currentIndex];
            }

        }

        public int CurrentIndex
        {
            get
            {
                return currentIndex;
            }
        }

        /// <summary>
        /// Example: with choices A and B, a currentChoice of B gives index 1, while C appends "C
        /// (Invalid)" and selects index 2; an empty or null currentChoice selects index 0.
        /// </summary>
        public DropdownContainer(string label, IEnumerable<string> choices, Action<int> onValueChanged = null, string currentChoice = "")
        {
            _label = label;
            // ToList copies the sequence, so appending invalid entries never changes the caller's
            // sequence.
            this.choices = choices.ToList();

            if (!string.IsNullOrEmpty(currentChoice))
            {
                if (this.choices.Contains(currentChoice))
                {
                    currentIndex = this.choices.IndexOf(currentChoice);
                }
                else
                {
                    this.choices.Add(currentChoice + " (Invalid)");
                    currentIndex = this.choices.Count - 1;
                }
            }
            else
                currentIndex = 0;

            this.onValueChanged = onValueChanged;
        }

        protected override void CreateSettingWidget()
        {
            settingWidget = WidgetFactory.GetContainerWidget(
                WidgetFactory.ContainerConfig.Config_Normal_Even,
                elements: 2
                );
            labelText = WidgetFactory.CreateLabelWidget(settingWidget,
                    Label,
                    alignment: TextAnchor.MiddleRight)
                .GetComponent<Text>();
            dropdown = WidgetFactory.CreateDropdownWidget(settingWidget,
                    currentIndex,
                    WidgetFactory.EditorWidgetFormattingOptions.None,
                    onValueChanged: ValueChanged,
                    choices: choices)
                .GetComponent<Dropdown>();
        }

        /// <summary>
        /// Selects value if it is present. If not, and addInvalidOnFail is set, it appends a marked
        /// entry and selects it; otherwise the current index stays. In every case a built dropdown
        /// is then set to the current index.
        /// </summary>
        public void SetSelection(string value, bool addInvalidOnFail = false)
        {
            if (choices.Contains(value))
            {
                currentIndex = choices.IndexOf(value);
            }
            else if (addInvalidOnFail)
            {
                choices.Add(value + " (Invalid)");
                currentIndex = choices.Count - 1;
                // Adds the same entry to the live dropdown so that its options stay aligned with
                // choices.
                if (dropdown != null)
                    dropdown.AddOptions(new List<string> { choices[currentIndex] });
            }

            if (dropdown != null)
            {
                // Setting value raises the dropdown's onValueChanged when the index changes, so
                // ValueChanged and the external callback also run for selections made in code.
                dropdown.value = currentIndex;
                // Redraws the caption so it shows the selected option.
                dropdown.RefreshShownValue();
            }
        }

        /// <summary>
        /// Replaces all options, which drops any invalid markers, and resets the selection to index
        /// 0.
        /// </summary>
        public void UpdateSelections(IEnumerable<string> choices)
        {
            this.choices = choices.ToList();
            currentIndex = 0;
            if (dropdown != null)
            {
                // Clearing the options before adding the new ones keeps dropdown option i equal to
                // choices[i].
                dropdown.ClearOptions();
                dropdown.AddOptions(this.choices);
                dropdown.value = currentIndex;
                dropdown.RefreshShownValue();
            }
        }

        /// <summary>
        /// Updates currentIndex to the user's pick before notifying the optional callback.
        /// </summary>
        void ValueChanged(int index)
        {
            currentIndex = index;

            if (onValueChanged != null)
                onValueChanged(currentIndex);
        }
    }
}
