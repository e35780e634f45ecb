/*
 * Shows an integer resource and its signed income in a sibling Text. The number is shown either at
 * once or counted toward the new value over AnimationDuration seconds, advanced each frame by
 * Update.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    public class UIAnimatedResourceController : MonoBehaviour {
        [HideInInspector]
        public int Value;
        [HideInInspector]
        public int Income;
        [HideInInspector]
        public int DisplayedValue;
        public float AnimationDuration = 20;
        /// <summary>
        /// -1 means no count-up is running, and Update does nothing until RefreshResourceText sets
        /// a start time.
        /// </summary>
        private float _timeStart = -1;
        private int _startValue = -1;

        private Text _text;

        public void RefreshResourceText(
        float value,
        float incomeValue,
        bool useAnimation)
        {
            // Float inputs are truncated toward zero, so 12.7 becomes 12 and -3.9 becomes -3.
            Value = (int) value;
            Income = (int) incomeValue;
            if (useAnimation)
            {
                _timeStart = Time.time;
                _startValue = DisplayedValue;
            }
            else
            {
                DisplayedValue = Value;
                DisplayValue();
            }
        }

        public void Update() {
            if (_timeStart < 0 || DisplayedValue == Value) return;
            if (AnimationDuration - Time.time + _timeStart < 0) {
                DisplayedValue = Value;
                _timeStart = -1;
            } else {
                float valueDiff = Value - _startValue;
                // Progress is linear: counting from 100 to 200 with a 20-second duration, 5
                // seconds in gives 0.25 and shows 125.
                float animationPercentage = (Time.time - _timeStart) / AnimationDuration;
                DisplayedValue = _startValue + (int) (valueDiff * animationPercentage);
            }
            DisplayValue();
        }

        private void DisplayValue() {
            if (_text == null) _text = GetComponent<Text>();
            string signum = Income >= 0 ? "+" : "-";
            _text.text = $"{DisplayedValue.ToString()} [{signum}{Math.Abs(Income)}]";
        }
    }
}
