// Stand-in of the Unity engine's UI ScrollRect: keeps its vertical scroll position between 0 (bottom) and 1 (top),
// moves its content to match, follows its vertical scrollbar, scrolls on a scroll event and calls its
// onValueChanged listeners whenever the position changes.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private float _verticalNormalizedPosition = 1f;

        public RectTransform content;

        public RectTransform viewport;

        public Scrollbar verticalScrollbar;

        public float scrollSensitivity = 1f;

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        public float verticalNormalizedPosition
        {
            get => _verticalNormalizedPosition;
            set
            {
                float clamped = Mathf.Clamp01(value);
                if (_verticalNormalizedPosition == clamped)
                {
                    return;
                }
                _verticalNormalizedPosition = clamped;
                if (content != null)
                {
                    Vector2 position = content.anchoredPosition;
                    position.y = (1f - clamped) * HiddenHeight;
                    content.anchoredPosition = position;
                }
                if (verticalScrollbar != null)
                {
                    verticalScrollbar.value = clamped;
                }
                onValueChanged.Invoke(new Vector2(0f, clamped));
            }
        }

        // How much of the content's height the view does not show.
        private float HiddenHeight
        {
            get
            {
                RectTransform view = viewport != null ? viewport : transform as RectTransform;
                if (content == null || view == null)
                {
                    return 0f;
                }
                return Mathf.Max(0f, content.rect.height - view.rect.height);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (verticalScrollbar != null)
            {
                verticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected override void OnDisable()
        {
            if (verticalScrollbar != null)
            {
                verticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            }
            base.OnDisable();
        }

        private void SetVerticalNormalizedPosition(float value)
        {
            verticalNormalizedPosition = value;
        }

        // Scrolling up moves the view toward the top of the content.
        public virtual void OnScroll(PointerEventData data)
        {
            float hidden = HiddenHeight;
            if (!IsActive() || hidden <= 0f)
            {
                return;
            }
            verticalNormalizedPosition += data.scrollDelta.y * scrollSensitivity / hidden;
        }
    }
}
