// Stand-in of the Unity engine's UI Dropdown: keeps its options and the chosen one, shows the chosen option in
// its caption, and calls its onValueChanged listeners whenever the choice changes. A click shows the list of
// options, a toggle an option ("Item N: text"); a click on one chooses it and hides the list.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler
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

        private GameObject _list;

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

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
            {
                Show();
            }
        }

        /// <summary>
        /// Unlike Unity, Show itself checks neither interactable nor whether the object is active.
        /// Only OnPointerClick checks interactable.
        /// </summary>
        public void Show()
        {
            if (_list != null)
            {
                return;
            }
            _list = new GameObject("Dropdown List", typeof(RectTransform));
            _list.transform.SetParent(transform, false);
            for (int i = 0; i < _options.Count; i++)
            {
                int index = i;
                string text = _options[i].text;
                var item = new GameObject(text == null ? $"Item {i}" : $"Item {i}: {text}", typeof(RectTransform));
                item.transform.SetParent(_list.transform, false);
                var toggle = item.AddComponent<Toggle>();
                toggle.isOn = i == _value;
                toggle.onValueChanged.AddListener(on =>
                {
                    value = index;
                    Hide();
                });
                var label = new GameObject("Item Label", typeof(RectTransform));
                label.transform.SetParent(item.transform, false);
                label.AddComponent<Text>().text = text;
            }
        }

        /// <summary>
        /// The list goes without Unity's fade-out delay, and without the blocker Unity puts behind
        /// an open list.
        /// </summary>
        public void Hide()
        {
            if (_list != null)
            {
                Destroy(_list);
                _list = null;
            }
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
