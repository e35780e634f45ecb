/*
 * Shows a slider's value in a Text, optionally remapped onto Min to Max and formatted with
 * TextFormat. Start subscribes once and shows the initial value, so nothing updates if Slider is
 * unset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Base.UI
{
    [ExecuteInEditMode]
    public class SliderTextFormatter : MonoBehaviour
    {
        public Slider Slider;
        public Text Text;
        public float Min;
        public float Max = 1f;
        public bool LerpValue = true;

        public string TextFormat;

        private void Start()
        {
            if (Slider != null)
            {
                Slider.onValueChanged.AddListener(UpdateValue);
                UpdateValue(Slider.value);
            }
        }

        private void UpdateValue(float sliderValue)
        {
            float valueToDisplay = sliderValue;
            if (LerpValue)
            {
                // Mathf.Lerp clamps its t, so with Min 0 and Max 100 a slider value of 0.25 shows
                // 25 and 1.5 shows 100.
                valueToDisplay = Mathf.Lerp(Min, Max, sliderValue);
            }

            if (string.IsNullOrEmpty(TextFormat))
            {
                Text.text = valueToDisplay.ToString();
            }
            else
            {
                Text.text = string.Format(TextFormat, valueToDisplay);
            }
        }
    }
}
