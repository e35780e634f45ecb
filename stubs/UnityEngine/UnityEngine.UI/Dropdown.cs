// Stand-in of the Unity engine's UI Dropdown: keeps its options and the chosen one, shows the chosen option in
// its caption, and calls its onValueChanged listeners whenever the choice changes.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public OptionData(Sprite image)
            {
                this.image = image;
            }

            public string text { get; set; }

            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private readonly List<OptionData> _options = new List<OptionData>();

        private int _value;

        public Text captionText;

        public Image captionImage;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public List<OptionData> options => _options;

        public int value
        {
            get => _value;
            set
            {
                int clamped = Mathf.Clamp(value, 0, Mathf.Max(0, _options.Count - 1));
                if (_value == clamped)
                {
                    return;
                }
                _value = clamped;
                RefreshShownValue();
                onValueChanged.Invoke(_value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options)
            {
                _options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            _options.Clear();
            _value = 0;
            RefreshShownValue();
        }

        // The caption shows the chosen option, or nothing when there is none.
        public void RefreshShownValue()
        {
            OptionData shown = _value < _options.Count ? _options[_value] : null;
            if (captionText != null)
            {
                captionText.text = shown?.text ?? string.Empty;
            }
            if (captionImage != null)
            {
                captionImage.sprite = shown?.image;
                captionImage.enabled = captionImage.sprite != null;
            }
        }
    }
}
