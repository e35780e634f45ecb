/*
 * Draws a horizontal bar gauge whose segment widths are proportions of a container width: a value
 * bar, a limit bar, an optional overcharge segment, a predicted-cost segment with optional pips,
 * and a trailing feedback bar. Callers set the public values and then call UpdateValue, which
 * resizes every segment in one pass. When the shown value changes, UpdateValue starts or retargets
 * a FeedbackAnim. Update then sizes the feedback bar from that animation each frame until it
 * finishes and is hidden.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Base;
using Base.Utils.Maths;

namespace PhoenixPoint.Tactical.View
{
    /// <summary>
    /// Display widget for bar graphs
    /// </summary>
    public class ValueBarElement : MonoBehaviour
    {
        public RectTransform BarContainer;  // the container for all the bars. Used to calculate max size
        public RectTransform BarValue;      // Bar indicating value
        public Image BarValueImage;
        public RectTransform BarOvercharge; // Segment indicating unused capacity
        public RectTransform BarMaximum;    // Bar indicating maximum value
        public RectTransform BarPrediction;
        public Image BarPredictionImage;
        public UIWeaponBurst BarPredictionPipsRoot;
        public RectTransform BarFeedback;

        /// <summary>
        /// Seconds the feedback bar stays at the old value before it starts moving.
        /// </summary>
        public float ValueChangeFeedbackDelay = 0f;
        /// <summary>
        /// Seconds the feedback bar takes to travel the whole of MaxValue; smaller changes finish
        /// proportionally sooner.
        /// </summary>
        public float ValueChangeFeedbackAnimTime;
        /// <summary>
        /// Maps the 0-to-1 progress of the feedback movement to the blend used for the lerp.
        /// </summary>
        public AnimationCurve ValueChangeFeedbackAnimCurve;

        /// <summary>
        /// Full scale of the bar: widths are value / MaxValue times the container width, and a zero
        /// MaxValue collapses them to 0.
        /// </summary>
        [NonSerialized]
        public float MaxValue;
        [NonSerialized]
        public float LimitValue;
        [NonSerialized]
        public float CurrentValue;
        [NonSerialized]
        public float OverchargeValue;

        /// <summary>
        /// Zero hides the prediction segment.
        /// </summary>
        [NonSerialized]
        public float PredictedValue;
        [NonSerialized]
        public int PredictedPipsCount;
        [NonSerialized]
        public float PredictedChance = 1;

        /// <summary>
        /// Set only while a change is animating; Update clears it once the animation is done.
        /// </summary>
        private FeedbackAnim _valueFeedbackAnim;
        /// <summary>
        /// Shown value at the last UpdateValue, compared against the next call to detect a change.
        /// </summary>
        private float _previousValue;
        private LayoutElement _layoutElement;

        /// <summary>
        /// Reads and writes only the alpha of the prediction image and keeps its RGB, so the
        /// segment can be flashed.
        /// </summary>
        public float FlashingValue {
            get { return BarPredictionImage.color.a; }
            set { Color color = BarPredictionImage.color; color.a = value; BarPredictionImage.color = color; }
        }

        /// <summary>
        /// Optional segments start hidden and UpdateValue enables them as needed; the LayoutElement
        /// may be absent.
        /// </summary>
        private void Awake()
        {
            BarPrediction.gameObject.SetActive(false);
            BarFeedback.gameObject.SetActive(false);
            BarOvercharge.gameObject.SetActive(false);

            _layoutElement = GetComponent<LayoutElement>();
        }

        public void SetMainColor(Color color)
        {
            BarValueImage.color = color;
        }

        public void UpdateValue(bool showChange)
        {
            // In overcharge mode the overcharge total is what the bar shows and what prediction
            // and feedback measure against.
            float currentValueChecked = OverchargeValue > 0.0 ? OverchargeValue : CurrentValue;
            // Without showChange the previous value is synced so no feedback animation starts, and
            // the feedback bar is hidden.
            if (!showChange)
            {
                _previousValue = currentValueChecked;
                BarFeedback.gameObject.SetActive(false);
            }

            float containerSize = this.BarContainer.sizeDelta.x;
            // A negative width means the container is stretched inside its parent, so its real
            // width is the parent width plus that offset, e.g. 200 + (-20) = 180.
            if (Utl.LesserThan(containerSize, 0))
            {
                containerSize = this.BarContainer.parent.GetComponent<RectTransform>().rect.width + containerSize;
            }
            else if (Utl.IsZero(containerSize) && _layoutElement != null)
            {
                // Container will have 0 size if it's under a layout group. In that case use preferred size from Layout Element
                containerSize = _layoutElement.minWidth;
            }

            // Overcharge fills the value bar, drops the limit bar, and sizes the overcharge
            // segment by the unused share: current 3 of overcharge 4 in a width of 200 gives (1 -
            // 0.75) * 200 = 50.
            if (this.OverchargeValue > 0.0)
            {
                BarOvercharge.gameObject.SetActive(true);
                BarValue.sizeDelta = Utl.SetX(BarValue.sizeDelta, containerSize);
                BarMaximum.sizeDelta = Utl.SetX(BarMaximum.sizeDelta, 0);

                float overchargeRemain = 1 - (CurrentValue / OverchargeValue);
                float overchargeSize = overchargeRemain * containerSize;
                BarOvercharge.sizeDelta = Utl.SetX(BarOvercharge.sizeDelta, overchargeSize);
            }
            else
            {
                BarOvercharge.gameObject.SetActive(false);

                // E.g. value 6 of max 10 in a 200-wide container gives a width of 120.
                float valueSize = Utl.IsZero(MaxValue) ? 0 : (currentValueChecked / MaxValue) * containerSize;
                this.BarValue.sizeDelta = Utl.SetX(BarValue.sizeDelta, valueSize);

                float maximumSize = Utl.IsZero(MaxValue) ? 0 : (LimitValue / MaxValue) * containerSize;
                this.BarMaximum.sizeDelta = Utl.SetX(BarMaximum.sizeDelta, maximumSize);
            }

            bool showPrediction = !Utl.IsZero(PredictedValue);
            // The active state is only toggled when it differs from the object's current active
            // flag.
            if (showPrediction != BarPrediction.gameObject.activeSelf)
            {
                BarPrediction.gameObject.SetActive(showPrediction);
            }

            if (showPrediction)
            {
                // The prediction is clamped into the shown value and drawn at its right end: value
                // 6, predicted 2, max 10 and width 200 give an offset of 80 and a width of 40.
                float usedPrediction = Global.Clamp(PredictedValue, 0, currentValueChecked);
                float freePrediction = currentValueChecked - usedPrediction;

                float offsetSize = Utl.IsZero(MaxValue) ? 0 : (freePrediction / MaxValue) * containerSize;
                float predictionSize = Utl.IsZero(MaxValue) ? 0 : (usedPrediction / MaxValue) * containerSize;
                this.BarPrediction.offsetMin = Utl.SetX(BarPrediction.offsetMin, offsetSize);
                this.BarPrediction.sizeDelta = Utl.SetX(BarPrediction.sizeDelta, predictionSize);

                if (this.BarPredictionPipsRoot)
                {
                    // Shows PredictedPipsCount pips and fades each one by PredictedChance.
                    this.BarPredictionPipsRoot.DisplayCharges(PredictedPipsCount, PredictedPipsCount, false);
                    foreach (Transform pip in this.BarPredictionPipsRoot.GetChargesPips())
                    {
                        MaskableGraphic image = pip.GetComponent<Image>();
                        Color color = image.color;
                        color.a = PredictedChance;

                        image.color = color;
                    }
                }
            }

            // A change either retargets the running animation from its current point, or starts a
            // new one from the old value. A new animation moves at MaxValue /
            // ValueChangeFeedbackAnimTime per second and shows the feedback bar at the old width.
            if (this._previousValue != currentValueChecked)
            {
                if (_valueFeedbackAnim != null)
                {
                    _valueFeedbackAnim.Reset(currentValueChecked);
                }
                else
                {
                    _valueFeedbackAnim = new FeedbackAnim(_previousValue, currentValueChecked, ValueChangeFeedbackDelay, MaxValue / ValueChangeFeedbackAnimTime, ValueChangeFeedbackAnimCurve);

                    BarFeedback.gameObject.SetActive(value: true);
                    float feedbackSize = Utl.IsZero(MaxValue) ? 0 : ((_previousValue / MaxValue) * containerSize);
                    this.BarFeedback.sizeDelta = new Vector2(x: feedbackSize, y: BarFeedback.sizeDelta.y);
                }
            }

            this._previousValue = currentValueChecked;
        }

        /// <summary>
        /// Each frame, moves the feedback bar to the animation's current value, then hides the bar
        /// and drops the animation once it is done. Width here comes straight from the container's
        /// sizeDelta.
        /// </summary>
        private void Update()
        {
            if (_valueFeedbackAnim != null)
            {
                if (_valueFeedbackAnim.IsDone)
                {
                    BarFeedback.gameObject.SetActive(false);
                    _valueFeedbackAnim = null;
                }
                else
                {
                    float containerSize = this.BarContainer.sizeDelta.x;
                    float feedbackSize = Utl.IsZero(MaxValue) ? 0 : (_valueFeedbackAnim.Value / MaxValue) * containerSize;
                    this.BarFeedback.sizeDelta = Utl.SetX(BarFeedback.sizeDelta, feedbackSize);
                }
            }
        }

        /// <summary>
        /// Time-based tween from a start value to an end value at a fixed speed after a delay,
        /// measured with Time.time.
        /// </summary>
        private class FeedbackAnim
        {
            private float _startValue;
            private float _endValue;
            private float _startTime;

            private readonly float _delay;
            private readonly float _animSpeed;
            private readonly AnimationCurve _animCurve;

            /// <summary>
            /// Returns the start value during the delay and the end value after start + delay +
            /// |start - end| / speed. In between it returns the curve-shaped lerp: start 8, end 4
            /// and speed 20 give 0.2 s, and 0.1 s in evaluates the curve at 0.5.
            /// </summary>
            public float Value {
                get {
                    float animStart = _startTime + _delay;
                    if (Time.time < animStart)
                    {
                        return _startValue;
                    }
                    else
                    {
                        float duration = Mathf.Abs(_startValue - _endValue) / _animSpeed;
                        float animEnd = animStart + duration;
                        if (Time.time > animEnd)
                        {
                            return _endValue;
                        }
                        else
                        {
                            float animTime = _animCurve.Evaluate(1f - ((animEnd - Time.time) / (duration)));
                            return Mathf.Lerp(_startValue, _endValue, animTime);
                        }
                    }
                }
            }

            /// <summary>
            /// Start minus end, so positive when the value drops.
            /// </summary>
            public float Delta {
                get {
                    return this._startValue - this._endValue;
                }
            }

            /// <summary>
            /// True once Time.time passes the same end time that Value uses.
            /// </summary>
            public bool IsDone {
                get {
                    return Time.time > _startTime + _delay + Mathf.Abs(_startValue - _endValue) / _animSpeed;
                }
            }

            public FeedbackAnim(float start, float end, float delay, float animSpeed, AnimationCurve animCurve)
            {
                _startValue = start;
                _endValue = end;
                _delay = delay;
                _animSpeed = animSpeed;
                _animCurve = animCurve;

                _startTime = Time.time;
            }

            /// <summary>
            /// Continues from the current animated value toward the new end and restarts the clock,
            /// so the delay applies again and the bar does not jump.
            /// </summary>
            public void Reset(float newEndValue)
            {
                _startValue = Value;
                _endValue = newEndValue;
                _startTime = Time.time;
            }
        }
    }
}
