/*
 * Shows an error text and toggles an icon. Every frame it sets the text's alpha from BlinkCurve,
 * so the blink repeats each second.
 */
using Base.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewModules
{
    public class UIModuleErrorMessageDisplay : UIModuleBehavior
    {
        public Text ErrorMessage;
        public Image EnabledIcon;
        public AnimationCurve BlinkCurve;

        private void Awake()
        {
            ErrorMessage.text = string.Empty;
        }

        public void SetMessage(string errorMessage)
        {
            ErrorMessage.text = errorMessage;
        }

        public void SetEnabled(bool enabled)
        {
            EnabledIcon.gameObject.SetActive(enabled);
        }

        private void Update()
        {
            // Time.time % 1 stays in the range 0 to 1. At 3.25 seconds the curve is sampled at
            // 0.25.
            float alpha = BlinkCurve.Evaluate(Time.time % 1.0f);
            Color col = ErrorMessage.color;
            col.a = alpha;
            ErrorMessage.color = col;
        }
    }
}
