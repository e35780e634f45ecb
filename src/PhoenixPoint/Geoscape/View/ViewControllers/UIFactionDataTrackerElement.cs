/*
 * Row that shows a tracked object's name, icon and remaining time. Init activates the row, stores
 * a callback that returns the time left and fills the name in one of three ways. UpdateData then
 * reads the callback, and SetTime formats the result as days and hours, or as the infinite text
 * for TimeUnit.Invalid and TimeUnit.Max. Cancel only hides the row; the callback and TrackedObject
 * stay set.
 */
using System;
using Base.Core;
using Base.UI;
using PhoenixPoint.Common.UI;
using UnityEngine;
using UnityEngine.UI;

namespace PhoenixPoint.Geoscape.View.ViewControllers
{
    public class UIFactionDataTrackerElement : MonoBehaviour
    {
        //Linking text fields
        [Header("Linkable objects")]
        [LinkableUIAsset]public Text TrackedTime;
        [LinkableUIAsset] public Text TrackedName;
        [LinkableUIAsset] public LocalizedTextBind InfiniteText;
        [LinkableUIAsset] public LocalizedTextBind DaysText;
        [LinkableUIAsset] public LocalizedTextBind HoursText;
        [LinkableUIAsset] public Image Icon;
        public Sprite DefaultIcon;

        public TimeUnit CurrentTimeLeft
        {
            get;
            private set;
        }

        public object TrackedObject
        {
            get;
            private set;
        }

        private LocalizedTextBind _name;

        private Func<TimeUnit> _getTimeFunc;
        private Func<LocalizedTextBind> _getTextFunc;

        public void SetTime(TimeUnit timeLeft)
        {
            if (timeLeft == TimeUnit.Invalid || timeLeft == TimeUnit.Max)
            {
                TrackedTime.text = InfiniteText.Localize();
            }
            else
            {
                // Days are floored and the hours part is rounded up. 29.5 hours gives 1 day and 6
                // hours; 23.2 hours gives 0 days and 24 hours, shown with the hours text alone.
                int days = Mathf.FloorToInt((float)timeLeft.TimeSpan.TotalDays);
                int hours = Mathf.CeilToInt((float)timeLeft.TimeSpan.TotalHours % 24);

                if (days < 1)
                {
                    TrackedTime.text = string.Format(HoursText.Localize(), hours);
                }
                else
                {
                    TrackedTime.text = string.Format(DaysText.Localize(), days) + string.Format(HoursText.Localize(), hours);
                }
            }
        }

        public void Cancel()
        {
            this.gameObject.SetActive(false);
        }
        public void Init(object objToTrack, Func<TimeUnit> getTimeCallback, string text, ViewElementDef def = null, bool localize = false)
        {
            this.gameObject.SetActive(true);
            _getTimeFunc = getTimeCallback;

            var normalText = TrackedName.GetComponent<I2.Loc.Localize>();

            if(def != null)
            {
                // The I2 Localize component on the name is disabled so the text written below is
                // kept as set.
                normalText.enabled = false;
                Icon.sprite = def.SmallIcon;
                Icon.color = def.Color;
                text = localize ? I2.Loc.LocalizationManager.GetTranslation(text) : text;
                // With a display-name pattern the text fills its {0} slot and is upper-cased;
                // otherwise the text is shown as is.
                if (!string.IsNullOrEmpty(def.DisplayName1.LocalizationKey))
                {
                    TrackedName.text = string.Format(def.DisplayName1.Localize(), text).ToUpper();
                }
                else
                {
                    TrackedName.text = text;
                }
            } 
            else
            {
                if (localize)
                {
                    // Here the name comes from the localization term and the icon is left
                    // unchanged.
                    normalText.SetTerm(text);
                } 
                else
                {
                    TrackedName.text = text;
                    Icon.sprite = DefaultIcon;
                }
            }
            TrackedObject = objToTrack;
            UpdateData();
        }

        public TimeUnit GetTimeLeft()
        {
            // Returns TimeUnit.Invalid when no callback is set. UpdateData calls the callback
            // without that check, so it needs Init to have run.
            return _getTimeFunc != null ? _getTimeFunc(): TimeUnit.Invalid;
        }

        public void UpdateData()
        {
            var timeLeft = _getTimeFunc.Invoke();
            CurrentTimeLeft = timeLeft;
            SetTime(timeLeft);
        }
    }
}
