// Stand-in of the Unity engine's UI InputField: keeps its text and caret, takes the focus when it is selected,
// and calls its onValueChanged listeners whenever the text changes. No keyboard exists, so nothing is typed.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string _text = string.Empty;

        private int _caretPosition;

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public OnValidateInput onValidateInput;

        public string text
        {
            get => _text;
            set
            {
                string newText = value ?? string.Empty;
                if (_text == newText)
                {
                    return;
                }
                _text = newText;
                _caretPosition = Mathf.Min(_caretPosition, _text.Length);
                onValueChanged.Invoke(_text);
            }
        }

        public int caretPosition
        {
            get => _caretPosition;
            set => _caretPosition = Mathf.Clamp(value, 0, _text.Length);
        }

        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        // Focus comes from being selected; the caret goes to the end of the text.
        public void ActivateInputField()
        {
            Select();
            _caretPosition = _text.Length;
        }
    }
}
