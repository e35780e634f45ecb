/*
 * Drives one on-screen status popup. SetData fills in the icon, value and label, shows the popup
 * and schedules its destruction after Duration, fading it out over the last FadeDuration seconds.
 * Before calling SetData, the parent list calls StacksWith or AppendsWith on existing entries to
 * decide whether to reuse one. Those methods share _currentText, _appendedText and _currentVal
 * with SetData, which lets values be summed and labels be joined with commas. Each SetData call
 * restarts the lifetime.
 */
using System;
using Base;
using Base.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Tactical.View
{
    public class TacActorHealthbarStatusPopup : MonoBehaviour
    {
        public TacActorHealthbarPopupInfo PopupInfo { get; private set; }

        public void SetData(TacActorHealthbarPopupInfo info, Sprite icon, string text, int? val)
        {
            _currentPopupInfo = info;
            // With cumulative info, an existing 3 plus a new 2 shows 5. If either value is null,
            // the new value simply replaces the old one.
            if (info.CumulativeValue && _currentVal != null && val != null)
            {
                val = _currentVal + val;
            }

            PopupInfo = info;
            Image iconImage = UnityUtil.FindTransformInChildren(base.transform, "Icon").GetComponent<Image>();
            // The info's own icon takes precedence over the icon passed in.
            iconImage.sprite = ((info.Icon == null) ? icon : info.Icon);
            iconImage.color = info.Color;
            Text valueText = UnityUtil.FindTransformInChildren(base.transform, "Value").GetComponent<Text>();
            Text labelText = UnityUtil.FindTransformInChildren(base.transform, "Label").GetComponent<Text>();
            valueText.gameObject.SetActive(val != null);
            if (val != null)
            {
                valueText.color = info.Color;
                // Only positive values get a plus sign; 0 and -2 print unchanged.
                if (info.ShowPlusSign && val > 0)
                {
                    valueText.text = "+" + val;
                }
                else
                {
                    valueText.text = val.ToString();
                }
            }

            labelText.color = info.Color;
            if (info.AppendValue || info.AppendValueIfNotFound)
            {
                // An empty label means this is a fresh entry, so both texts are seeded with the
                // given text. A reused entry was already extended by AppendsWith.
                if (string.IsNullOrEmpty(_currentText))
                {
                    _currentText = text;
                    _appendedText = text;
                }

                string suffixKey = "";
                if (info.MessageId == "BodyPartDisabled")
                {
                    suffixKey = "KEY_DISABLED_BODYPART_SUFFIX";
                }
                else if (info.MessageId == "BodyPartEnabled")
                {
                    suffixKey = "KEY_ENABLED_BODYPART_SUFFIX";
                }

                // Only these two message ids get a suffix; other appending popups keep the plain
                // comma-joined list.
                if (!string.IsNullOrEmpty(suffixKey))
                {
                    // Wraps the joined part names in a localized suffix each time SetData runs,
                    // always starting from the unwrapped names.
                    _currentText = suffixKey.LocalizeWithParams(new string[] { _appendedText });
                }
            }
            else
            {
                // The localized key text is preferred, then the passed text, then an empty string.
                _currentText =
                    !string.IsNullOrEmpty(info.LocalizationKey.Localize() ) ? info.LocalizationKey.Localize() : (text ?? "");
            }

            labelText.text = _currentText;
            base.gameObject.SetActive(true);
            // Cancelling the pending destroy lets a reused popup live a full Duration again.
            base.CancelInvoke("DestroyGameObject");
            base.Invoke("DestroyGameObject", Duration);
            // This is the time fading begins. With Duration 3 and FadeDuration 1 set at t=10, the
            // fade starts at 12 and alpha reaches 0 at 13, when the destroy fires.
            _startTime = Time.time + Duration - FadeDuration;
            _currentVal = val;
        }

        private void OnEnable()
        {
            // The alpha read on enable is the full value that the fade scales down from.
            _initialAlpha = GetComponent<CanvasGroup>().alpha;
        }

        private void Update()
        {
            // Before _startTime the factor exceeds 1, and Clamp01 keeps the result within 0 to 1.
            float fadedAlpha = _initialAlpha * (1f - (Time.time - _startTime) / FadeDuration);
            GetComponent<CanvasGroup>().alpha = Mathf.Clamp01(fadedAlpha);
        }

        private void DestroyGameObject()
        {
            Destroy(base.gameObject);
        }

        public bool StacksWith(TacActorHealthbarPopupInfo info, Sprite icon, string text, int? val)
        {
            string resolvedText = !string.IsNullOrEmpty(info.LocalizationKey.Localize()) ? info.LocalizationKey.Localize() : (text ?? "");
            // Stacking requires the same info instance and a displayed label equal to the newly
            // resolved text.
            return _currentPopupInfo == info && _currentText == resolvedText;
        }

        public bool AppendsWith(TacActorHealthbarPopupInfo info, Sprite icon, string text, int? val)
        {
            // Popups with different message ids never merge.
            if (info.MessageId != PopupInfo.MessageId)
            {
                return false;
            }

            // If the text is already listed, the entry is reused without being extended.
            if (info.AppendValueIfNotFound && _currentText.Contains(text))
            {
                return true;
            }

            // The newest name goes first: "Left Arm" plus "Head" gives "Head, Left Arm". SetData
            // later wraps _appendedText for the suffix messages.
            _appendedText = text + ", " + (_appendedText ?? _currentText);
            _currentText = text + ", " + _currentText;
            return true;
        }

        public TacActorHealthbarStatusPopup()
        {
        }

        public float Duration;

        public float FadeDuration;

        private float _initialAlpha;

        private float _startTime;

        private TacActorHealthbarPopupInfo _currentPopupInfo;

        private string _currentText;

        private string _appendedText;

        /// <summary>
        /// Holds the last value shown, which the next cumulative SetData adds to.
        /// </summary>
        private int? _currentVal;
    }
}
