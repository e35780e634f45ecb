// Stand-in of the Unity engine's UI Slider: keeps its value within its range and calls its onValueChanged
// listeners whenever the value changes.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _minValue;

        private float _maxValue = 1f;

        private float _value;

        /// <summary>
        /// These are never moved here. Unity sizes the fill and places the handle to show the
        /// value.
        /// </summary>
        public RectTransform fillRect;

        public RectTransform handleRect;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue
        {
            get => _minValue;
            set
            {
                _minValue = value;
                Set(_value);
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                _maxValue = value;
                Set(_value);
            }
        }

        public virtual float value
        {
            get => _value;
            set => Set(value);
        }

        private void Set(float input)
        {
            float clamped = _minValue <= _maxValue ? Mathf.Clamp(input, _minValue, _maxValue) : Mathf.Clamp(input, _maxValue, _minValue);
            if (_value == clamped)
            {
                return;
            }
            _value = clamped;
            onValueChanged.Invoke(_value);
        }
    }
}
