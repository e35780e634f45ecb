/*
 * Adds snapping, animated scrolling to a chosen child and hotkey scrolling to a vertical
 * ScrollRect on the same object. Any scroll movement or hotkey step restarts a short countdown,
 * and when it runs out Update calls ScrollToClosest, which animates to the nearest whole row;
 * dragging the scrollbar holds off the countdown and ends in the same snap. ScrollToElement and
 * ScrollToClosest share one coroutine slot running ScrollRoutine. Init supplies the input that
 * decides focus, and hotkeys show only while the cursor is over this rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Base.Input;
using Base.UI;
using Base.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace PhoenixPoint.Common.View.ViewControllers
{
    public class VerticalScrollRectScroller : MonoBehaviour
    {
        /// <summary>
        /// Looked up lazily and cached, so it works even before Awake.
        /// </summary>
        public ScrollRect ScrollRect
        {
            get
            {
                return this._scrollRect ?? (this._scrollRect = base.GetComponent<ScrollRect>());
            }
        }

        public float WorldViewportHeight
        {
            get
            {
                return UnityUtil.GetRectBounds(this.ScrollRect.viewport).size.y;
            }
        }

        public float WorldContentHeight
        {
            get
            {
                return UnityUtil.GetRectBounds(this.ScrollRect.content).size.y;
            }
        }

        public void Awake()
        {
            // Value changes rearm the snap countdown; drag events are hooked only when the
            // scrollbar is a BaseScrollRectHandler, otherwise dragging never sets _isDragging.
            if (this.ScrollRect != null && this.ScrollRect.verticalScrollbar != null)
            {
                this.ScrollRect.onValueChanged.AddListener(new UnityAction<Vector2>(this.OnScrollValueChanged));
                BaseScrollRectHandler baseScrollRectHandler = this.ScrollRect.verticalScrollbar as BaseScrollRectHandler;
                if (baseScrollRectHandler != null)
                {
                    baseScrollRectHandler.OnEndDragEvent += this.ScrollToClosest;
                    baseScrollRectHandler.OnBeginDragEvent += this.OnBeginDrag;
                }
            }
            this._rectTransform = base.GetComponent<RectTransform>();
            // _focused is still false here, so both hotkeys start hidden.
            this.UpdateHotkeysVisibility();
        }

        /// <summary>
        /// Both hotkeys feed OnScroll; storing input turns on cursor-based focus in Update, and the
        /// view starts at the top, where normalized position is 1.
        /// </summary>
        public void Init(InputController input)
        {
            if (this.UpHotkey != null)
            {
                this.UpHotkey.Init(input);
                this.UpHotkey.SetCallback(new Action<InputEvent>(this.OnScroll));
            }
            if (this.DownHotkey != null)
            {
                this.DownHotkey.Init(input);
                this.DownHotkey.SetCallback(new Action<InputEvent>(this.OnScroll));
            }
            this._input = input;
            this.ScrollRect.verticalNormalizedPosition = 1f;
        }

        private void OnEnable()
        {
            this._scrollRoutine = null;
        }

        private void OnDisable()
        {
            this._scrollRoutine = null;
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, giving a default
        /// ease-in-out curve.
        /// </summary>
        private void Reset()
        {
            this._interpolationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        }

        private void Update()
        {
            // A negative _scrollDelay means no snap is pending, with -1 as the idle value.
            // Example: with _interpolationDelay 0.2, the snap fires about 0.2 seconds after the
            // last scroll change.
            if (this._scrollDelay >= 0f)
            {
                this._scrollDelay -= Time.deltaTime;
                if (this._scrollDelay < 0f)
                {
                    this.ScrollToClosest();
                }
            }
            bool wasFocused = this._focused;
            if (this._input != null)
            {
                // The cursor is moved into this rect's local space before the containment test;
                // without input the scroller counts as always focused.
                Vector2 localCursor = this._rectTransform.InverseTransformPoint(this._input.CursorPosition);
                this._focused = this._rectTransform.rect.Contains(localCursor);
            }
            else
            {
                this._focused = true;
            }
            if (wasFocused != this._focused)
            {
                this.UpdateHotkeysVisibility();
            }
        }

        private void UpdateHotkeysVisibility()
        {
            if (this.UpHotkey != null)
            {
                this.UpHotkey.SetHidden(!this._focused);
            }
            if (this.DownHotkey != null)
            {
                this.DownHotkey.SetHidden(!this._focused);
            }
        }

        /// <summary>
        /// Returns every direct child of content; each must be a RectTransform for the cast to
        /// succeed.
        /// </summary>
        public IEnumerable<RectTransform> GetElements()
        {
            List<RectTransform> elements = new List<RectTransform>();
            for (int i = 0; i < this.ScrollRect.content.childCount; i++)
            {
                elements.Add((RectTransform)this.ScrollRect.content.GetChild(i));
            }
            return elements;
        }

        public void ResetPosition()
        {
            this.ScrollRect.verticalNormalizedPosition = 1f;
        }

        public void ScrollToElement(RectTransform element)
        {
            bool topOutside;
            bool bottomOutside;
            if (this.IsElementInsideViewport(element, out topOutside, out bottomOutside))
            {
                return;
            }
            // firstBounds.max.y minus viewportBounds.max.y is how far the first child's top sits
            // above the viewport top, used as the current scroll distance.
            Bounds firstBounds = UnityUtil.GetRectBounds(this.GetElements().First<RectTransform>());
            Bounds elementBounds = UnityUtil.GetRectBounds(element);
            Bounds viewportBounds = UnityUtil.GetRectBounds(this.ScrollRect.viewport);
            float offset = 0f;
            // Top clipped: scroll back until the element's top meets the viewport top. Otherwise
            // scroll on until its bottom meets the viewport bottom; when both ends are clipped the
            // top case wins.
            if (topOutside)
            {
                offset = firstBounds.max.y - viewportBounds.max.y - (elementBounds.max.y - viewportBounds.max.y);
            }
            else
            {
                offset = firstBounds.max.y - viewportBounds.max.y + (viewportBounds.min.y - elementBounds.min.y);
            }
            float scrollRange = this.WorldContentHeight - this.WorldViewportHeight;
            // Normalized 1 is the top. Example: content 1000 and viewport 400 give range 600; if
            // the first child is 100 above the viewport and the element's bottom is 50 below it,
            // offset is 150 and target 0.75.
            float targetPosition = 1f - offset / scrollRange;
            // Coroutines need an active object, so when inactive the position is set at once;
            // otherwise a running scroll is stopped before the new one starts.
            if (base.gameObject.activeInHierarchy)
            {
                if (this._scrollRoutine != null)
                {
                    base.StopCoroutine(this._scrollRoutine);
                }
                this._scrollRoutine = this.ScrollRoutine(targetPosition, this._interpolationDuration, this._interpolationCurve);
                base.StartCoroutine(this._scrollRoutine);
                return;
            }
            this.ScrollRect.verticalNormalizedPosition = targetPosition;
        }

        /// <summary>
        /// Only vertical extent is checked; an element taller than the viewport reports both flags
        /// true.
        /// </summary>
        public bool IsElementInsideViewport(RectTransform element, out bool elementTopOutside, out bool elementBottomOutside)
        {
            Bounds elementBounds = UnityUtil.GetRectBounds(element);
            Bounds viewportBounds = UnityUtil.GetRectBounds(this.ScrollRect.viewport);
            elementTopOutside = (elementBounds.max.y > viewportBounds.max.y);
            elementBottomOutside = (elementBounds.min.y < viewportBounds.min.y);
            return !elementTopOutside && !elementBottomOutside;
        }

        /// <summary>
        /// Lerps from the starting position by the curve's value at elapsed over duration, one step
        /// per frame, then writes the exact target, clears the slot and raises ScrollRoutineFinish.
        /// With a duration of zero or less the loop is skipped and it jumps straight there.
        /// </summary>
        private IEnumerator ScrollRoutine(float targetVerticalNomalizedPos, float interpolationDuration, AnimationCurve interpolationCurve)
        {
            float startVerticalNormalizedPos = this.ScrollRect.verticalNormalizedPosition;
            float passedTime = 0f;
            while (passedTime < interpolationDuration)
            {
                float t = interpolationCurve.Evaluate(passedTime / interpolationDuration);
                this.ScrollRect.verticalNormalizedPosition = Mathf.Lerp(startVerticalNormalizedPos, targetVerticalNomalizedPos, t);
                passedTime += Time.deltaTime;
                yield return null;
            }
            this.ScrollRect.verticalNormalizedPosition = targetVerticalNomalizedPos;
            this._scrollRoutine = null;
            Action scrollRoutineFinish = this.ScrollRoutineFinish;
            if (scrollRoutineFinish != null)
            {
                scrollRoutineFinish();
            }
            yield break;
        }

        /// <summary>
        /// Ignored unless focused; every focused call rearms the snap countdown, even when nothing
        /// can scroll.
        /// </summary>
        public void OnScroll(InputEvent ev)
        {
            if (!this._focused)
            {
                return;
            }
            this._scrollDelay = this._interpolationDelay;
            // Uses this object's own rect height, not the viewport's; a negative value means the
            // content fits and nothing moves.
            float scrollableHeight = this.ScrollRect.content.rect.height - this._rectTransform.rect.height;
            if (scrollableHeight < 0f)
            {
                return;
            }
            // Speed is AxisValue times sensitivity times screen height per second. Example: axis
            // 1, sensitivity 1, height 1080 and a 0.016 frame give about 17.3; over a scrollable
            // 500 that adds about 0.035, a positive axis moving toward the top.
            float speed = ev.AxisValue * this.CursorScrollSensitivity * Screen.height;
            float delta = Time.deltaTime * speed;
            float newPosition = this.ScrollRect.verticalNormalizedPosition + delta / scrollableHeight;
            newPosition = Mathf.Clamp01(newPosition);
            this.ScrollRect.verticalNormalizedPosition = newPosition;
            LayoutRebuilder.ForceRebuildLayoutImmediate(this._rectTransform);
        }

        /// <summary>
        /// While dragging, value changes leave the countdown alone; the end-drag event snaps
        /// instead.
        /// </summary>
        public void OnScrollValueChanged(Vector2 value)
        {
            if (this._isDragging)
            {
                return;
            }
            this._scrollDelay = this._interpolationDelay;
        }

        public void OnBeginDrag()
        {
            this._isDragging = true;
            if (this.ScrollRect != null && this.ScrollRect.verticalScrollbar != null && this.ScrollRect.verticalScrollbar.handleRect != null)
            {
                UIColorController handleColor = this.ScrollRect.verticalScrollbar.handleRect.GetComponent<UIColorController>();
                if (handleColor != null)
                {
                    handleColor.UseSecondaryColor = true;
                    handleColor.UpdateColor();
                }
            }
        }

        /// <summary>
        /// Also serves as the end-drag handler, so it clears the drag flag and restores the
        /// handle's primary color before snapping.
        /// </summary>
        public void ScrollToClosest()
        {
            this._isDragging = false;
            if (this.ScrollRect != null && this.ScrollRect.verticalScrollbar != null && this.ScrollRect.verticalScrollbar.handleRect != null)
            {
                UIColorController handleColor = this.ScrollRect.verticalScrollbar.handleRect.GetComponent<UIColorController>();
                if (handleColor != null)
                {
                    handleColor.UseSecondaryColor = false;
                    handleColor.UpdateColor();
                }
            }
            // Both counts default to -1, so snapping stays off until a caller sets
            // VerticalElements above VisibleElements.
            if (this.VerticalElements <= this.VisibleElements)
            {
                return;
            }
            float rowSteps = (float)(this.VerticalElements - this.VisibleElements);
            // Positions are rounded to row steps. Example: 10 rows with 4 visible give 6 steps;
            // 0.4 becomes round(2.4)/6 = 0.333, and since the gap 0.067 exceeds 0.01/6 the view
            // animates there.
            float snappedPosition = Mathf.Round(this.ScrollRect.verticalNormalizedPosition * rowSteps) / rowSteps;
            if (Mathf.Abs(snappedPosition - this.ScrollRect.verticalNormalizedPosition) > 0.01f / rowSteps)
            {
                this._scrollRoutine = this.ScrollRoutine(snappedPosition, this._interpolationDuration, this._interpolationCurve);
                base.StartCoroutine(this._scrollRoutine);
            }
        }

        /// <summary>
        /// Raised each time a ScrollRoutine runs to its end, whether ScrollToElement or
        /// ScrollToClosest started it.
        /// </summary>
        public Action ScrollRoutineFinish;

        [SerializeField]
        private AnimationCurve _interpolationCurve;

        [SerializeField]
        private float _interpolationDuration = 0.2f;

        [SerializeField]
        private float _interpolationDelay = 0.2f;

        public float CursorScrollSensitivity = 1f;

        [HideInInspector]
        public int VerticalElements = -1;

        [HideInInspector]
        public int VisibleElements = -1;

        private ScrollRect _scrollRect;

        public HotkeyController UpHotkey;

        public HotkeyController DownHotkey;

        private IEnumerator _scrollRoutine;

        private bool _isDragging;

        private InputController _input;

        private float _scrollDelay = -1f;

        private bool _focused;

        private RectTransform _rectTransform;
    }
}
