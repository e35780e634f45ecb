/*
 * Runs the tactical tutorial's overlay. It slides a popup in from the left or right edge and
 * places a highlight, a raycast blocker and an arrow over the given elements. At most one slide
 * coroutine runs at a time, and it is kept in _slideRoutine. Starting a new slide stops the old
 * one, and a slide picks up from the popup's current position, so a slide that is cut short does
 * not jump. Opening while a popup is shown first closes it, then opens it again with the new
 * content. The overlay destroys itself if an instance already exists, or if no tutorial is running
 * by Start.
 */
using System;
using System.Collections;
using Base.Utils.PropertyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityTools.UI.QuasaTra;

namespace PhoenixPoint.Tactical.Tutorial
{
    public class TacticalTutorialUI : MonoBehaviour
    {
        public static TacticalTutorialUI Instance { get; private set; }

        private void Awake()
        {
            // A second copy destroys itself and adds no listener, so the first copy stays the
            // Instance.
            if (TacticalTutorialUI.Instance != null)
            {
                UnityEngine.Object.Destroy(base.gameObject);
                return;
            }
            TacticalTutorialUI.Instance = this;
            this._popupCloseButton.onClick.AddListener(new UnityAction(this.ClosePopup));
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static field and removes the close-button
            // listener, since duplicates never added one.
            if (TacticalTutorialUI.Instance == this)
            {
                TacticalTutorialUI.Instance = null;
                this._popupCloseButton.onClick.RemoveListener(new UnityAction(this.ClosePopup));
            }
        }

        private void Start()
        {
            // With no running tutorial, the overlay removes itself.
            if (TacticalTutorial.Instance == null)
            {
                UnityEngine.Object.Destroy(base.gameObject);
            }
        }

        /// <summary>
        /// Debug helpers that can be called from the editor to test both popup sides and closing.
        /// </summary>
        [ExposeMethodInEditor]
        public void OpenPopupLeftDebug()
        {
            this.OpenPopup("Left", "Left", null, false, PopupScreenPosition.Left, 0f);
        }

        [ExposeMethodInEditor]
        public void OpenPopupRightDebug()
        {
            this.OpenPopup("Right", "Right", null, false, PopupScreenPosition.Right, 0f);
        }

        [ExposeMethodInEditor]
        public void ClosePopupDebug()
        {
            this.ClosePopup();
        }

        public RectTransform GetCloseButtonRectTransform()
        {
            return this._popupCloseButton.transform as RectTransform;
        }

        /// <summary>
        /// The blocker is parented to the element and stretched over it with zero offsets, then
        /// moved back under the overlay. It keeps the element's on-screen rect but no longer
        /// follows the element.
        /// </summary>
        public void BlockRaycastsForElement(RectTransform element)
        {
            this._raycastBlocker.gameObject.SetActive(true);
            this._raycastBlocker.SetParent(element);
            this._raycastBlocker.anchorMin = Vector2.zero;
            this._raycastBlocker.anchorMax = Vector2.one;
            this._raycastBlocker.pivot = new Vector2(0.5f, 0.5f);
            this._raycastBlocker.offsetMin = Vector2.zero;
            this._raycastBlocker.offsetMax = Vector2.zero;
            this._raycastBlocker.SetParent(base.transform);
        }

        public void RemoveRaycastBlocker()
        {
            this._raycastBlocker.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike the raycast blocker, the highlight stays parented to the element, so it follows
        /// the element until RemoveHighlight moves it back.
        /// </summary>
        public void HighlightElement(RectTransform element)
        {
            this._highlight.gameObject.SetActive(true);
            this._highlight.SetParent(element);
            this._highlight.anchorMin = Vector2.zero;
            this._highlight.anchorMax = Vector2.one;
            this._highlight.pivot = new Vector2(0.5f, 0.5f);
            this._highlight.offsetMin = Vector2.zero;
            this._highlight.offsetMax = Vector2.zero;
        }

        public void RemoveHighlight()
        {
            this._highlight.gameObject.SetActive(false);
            this._highlight.SetParent(base.transform);
        }

        public void PlaceArrow(Vector3 worldPos, Vector2 direction)
        {
            this._arrow.gameObject.SetActive(true);
            this._arrow.position = worldPos;
            // Turns the arrow so its local left axis points along the given direction.
            this._arrow.localRotation = Quaternion.FromToRotation(Vector2.left, direction);
        }

        public void RemoveArrow()
        {
            this._arrow.gameObject.SetActive(false);
        }

        public bool IsPopupOpened()
        {
            // Also true while the popup is sliding in or out, because it is only deactivated once
            // the close slide ends.
            return this._popupRect.gameObject.activeInHierarchy;
        }

        public bool IsPopupFullyOpened()
        {
            // False during any slide, including the close slide.
            return this._popupRect.gameObject.activeInHierarchy && this._slideRoutine == null;
        }

        private void OpenPopup_Internal(string title, string text, Sprite image, bool hasCloseButton, PopupScreenPosition popupScreenPosition, float delay)
        {
            this._popupRect.gameObject.SetActive(true);
            this._popupTitle.text = title;
            this._popupText.Text = text;
            this._popupText.UpdateContent();
            this._popupCloseButton.gameObject.SetActive(hasCloseButton);
            // With no sprite, the image's parent container is hidden, not just the image.
            bool setActive = image != null;
            this._popupImage.transform.parent.gameObject.SetActive(setActive);
            this._popupImage.sprite = image;
            // Remembered so that a later close slides out on the same side.
            this._lastOpenedPosition = popupScreenPosition;
            // Slides from the closed position to the open one. If the popup is part way there, the
            // routine starts from its current distance.
            this.StartPopupSlideCoroutine(this.GetPopupClosedPosition(popupScreenPosition), this.GetPopupOpenedPosition(popupScreenPosition), null, delay);
        }

        public void OpenPopup(string title, string text, Sprite image, bool hasCloseButton, PopupScreenPosition popupScreenPosition, float delay = 0f)
        {
            if (this.IsPopupOpened())
            {
                // Reopening waits for the close slide to finish, then opens after a fixed 0.1 s.
                // The caller's delay is not used on this path.
                this.ClosePopup(delegate()
                {
                    this.OpenPopup_Internal(title, text, image, hasCloseButton, popupScreenPosition, 0.1f);
                }, 0f);
                return;
            }
            this.OpenPopup_Internal(title, text, image, hasCloseButton, popupScreenPosition, delay);
        }

        public void ClosePopup()
        {
            this.ClosePopup(null, 0f);
        }

        public void ClosePopup(Action callback, float delay)
        {
            // Starts from the current position, so a popup cut off while opening slides back out
            // from where it is. It is only deactivated once the slide ends.
            this.StartPopupSlideCoroutine(this.GetPopupCurrentPosition(), this.GetPopupClosedPosition(this._lastOpenedPosition), delegate()
            {
                this._popupRect.gameObject.SetActive(false);
                if (callback != null)
                {
                    callback();
                }
            }, delay);
        }

        public void ClosePopupInstant()
        {
            // Stopping the coroutine means its callback never runs, so callbacks from a pending
            // close are dropped.
            if (this._slideRoutine != null)
            {
                base.StopCoroutine(this._slideRoutine);
                this._slideRoutine = null;
            }
            // Always parks the popup on the right-hand closed position, whichever side it was
            // opened on.
            this._popupRect.anchoredPosition = this.GetPopupClosedPosition(PopupScreenPosition.Right);
            this._popupRect.gameObject.SetActive(false);
        }

        private Vector2 GetPopupCurrentPosition()
        {
            return this._popupRect.anchoredPosition;
        }

        /// <summary>
        /// Offset of the overlay's half width minus the popup's half width. For an overlay 1920
        /// wide and a popup 600 wide, the anchored x is -660 on the left or +660 on the right.
        /// </summary>
        private Vector2 GetPopupOpenedPosition(PopupScreenPosition popupScreenPosition)
        {
            Rect overlayRect = (base.transform as RectTransform).rect;
            Rect popupRect = this._popupRect.rect;
            if (popupScreenPosition == PopupScreenPosition.Left)
            {
                return 0.5f * (overlayRect.size.x - popupRect.size.x) * Vector2.left;
            }
            return 0.5f * (overlayRect.size.x - popupRect.size.x) * Vector2.right;
        }

        /// <summary>
        /// Uses the sum of the half widths, so the same example gives ±1260, which puts the popup
        /// one full popup width further out than when open.
        /// </summary>
        private Vector2 GetPopupClosedPosition(PopupScreenPosition popupScreenPosition)
        {
            Rect overlayRect = (base.transform as RectTransform).rect;
            Rect popupRect = this._popupRect.rect;
            if (popupScreenPosition == PopupScreenPosition.Left)
            {
                return 0.5f * (overlayRect.size.x + popupRect.size.x) * Vector2.left;
            }
            return 0.5f * (overlayRect.size.x + popupRect.size.x) * Vector2.right;
        }

        /// <summary>
        /// Stopping the previous slide keeps two routines from moving the popup at once.
        /// </summary>
        private void StartPopupSlideCoroutine(Vector2 startPos, Vector2 endPos, Action callback = null, float delay = 0f)
        {
            if (this._slideRoutine != null)
            {
                base.StopCoroutine(this._slideRoutine);
            }
            this._slideRoutine = this.PopupSlideRoutine(startPos, endPos, callback, delay);
            base.StartCoroutine(this._slideRoutine);
        }

        private IEnumerator PopupSlideRoutine(Vector2 startPos, Vector2 endPos, Action callback = null, float delay = 0f)
        {
            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }
            float totalDistance = Vector2.Distance(startPos, endPos);
            float dist = Vector2.Distance(this._popupRect.anchoredPosition, endPos);
            // Seeds the elapsed time from the distance still to go, so a resumed slide keeps its
            // pace. For example, with 150 of 600 units left and a duration of 0.25 s, it starts at
            // 0.1875 s.
            float passedTime = (1f - dist / totalDistance) * this._popupSlideDuration;
            while (passedTime < this._popupSlideDuration)
            {
                float time = passedTime / this._popupSlideDuration;
                // The curve remaps normalized time to set the slide's easing.
                time = this._popupSlideCurve.Evaluate(time);
                this._popupRect.anchoredPosition = Vector2.Lerp(startPos, endPos, time);
                passedTime += Time.deltaTime;
                yield return null;
            }
            // Snaps to the exact end, because the loop stops on the last frame's lerp value.
            this._popupRect.anchoredPosition = endPos;
            // Cleared before the callback, so a callback that starts a new slide (as OpenPopup's
            // reopen does) does not stop this routine.
            this._slideRoutine = null;
            if (callback != null)
            {
                callback();
            }
            yield break;
        }

        [SerializeField]
        private RectTransform _popupRect;

        [SerializeField]
        private Text _popupTitle;

        [SerializeField]
        private QuasaTra _popupText;

        [SerializeField]
        private Image _popupImage;

        [SerializeField]
        private Button _popupCloseButton;

        [SerializeField]
        private RectTransform _arrow;

        [SerializeField]
        private RectTransform _highlight;

        [SerializeField]
        private RectTransform _raycastBlocker;

        /// <summary>
        /// Full slide time in seconds.
        /// </summary>
        [SerializeField]
        private float _popupSlideDuration = 0.25f;

        [SerializeField]
        private AnimationCurve _popupSlideCurve;

        /// <summary>
        /// The running slide, or null when idle. IsPopupFullyOpened and the slide stopping depend
        /// on it.
        /// </summary>
        private IEnumerator _slideRoutine;

        /// <summary>
        /// The side the popup last opened on, used by ClosePopup to pick its closed position.
        /// </summary>
        private PopupScreenPosition _lastOpenedPosition;
    }
}
